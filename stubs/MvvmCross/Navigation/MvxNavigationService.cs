// Stand-in for MvvmCross (not served by any registry here): view-model navigation.
// Navigate builds the view model (constructor injection), runs Start, Prepare, Prepare(param) and awaits Initialize,
// then hands it to the IMvxViewPresenter registered in the IoC container.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel) => ViewModel = viewModel;

        public IMvxViewModel ViewModel { get; }
    }
}

namespace MvvmCross.Navigation
{
    public delegate void AfterCloseEventHandler(object sender, IMvxNavigateEventArgs e);

    public interface IMvxNavigationService
    {
        event AfterCloseEventHandler AfterClose;

        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        // Result navigations still waiting for their view model to close.
        private readonly ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>> _pending =
            new ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>>();

        /// <summary>
        /// Only AfterClose exists here, whereas MvvmCross's navigation service also raises events
        /// before navigating, after navigating and before closing.
        /// </summary>
        public event AfterCloseEventHandler AfterClose;

        public async Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var viewModel = await Load(typeof(TViewModel), null);
            return await Show(new MvxViewModelRequest(typeof(TViewModel), viewModel));
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = await Load(typeof(TViewModel), vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));
            return await Show(new MvxViewModelRequest(typeof(TViewModel), viewModel));
        }

        // Completes when the child closes: with the value given to Close<TResult>, else default(TResult).
        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var tcs = new TaskCompletionSource<object>();
            var viewModel = await Load(typeof(TViewModel), vm =>
            {
                var resultViewModel = (IMvxViewModel<TParameter, TResult>)vm;
                resultViewModel.CloseCompletionSource = tcs;
                _pending.AddOrUpdate(vm, tcs);
                resultViewModel.Prepare(param);
            });
            if (!await Show(new MvxViewModelRequest(typeof(TViewModel), viewModel)))
            {
                _pending.Remove(viewModel);
                return default;
            }
            try
            {
                return await tcs.Task is TResult result ? result : default;
            }
            catch (Exception)
            {
                return default;
            }
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            var closed = await CloseView(viewModel);
            if (closed && _pending.TryGetValue(viewModel, out var tcs))
            {
                _pending.Remove(viewModel);
                tcs.TrySetResult(null);
            }
            return closed;
        }

        // The completion source is detached before the view goes away, so a TrySetResult(false) in
        // ViewDisappearing cannot win over the result.
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            _pending.TryGetValue(viewModel, out var pending);
            var tcs = viewModel.CloseCompletionSource ?? pending;
            viewModel.CloseCompletionSource = null;
            _pending.Remove(viewModel);

            var closed = await CloseView(viewModel);
            if (closed)
            {
                tcs?.TrySetResult(result);
            }
            else if (tcs != null)
            {
                viewModel.CloseCompletionSource = tcs;
                _pending.AddOrUpdate(viewModel, tcs);
            }
            return closed;
        }

        private static async Task<IMvxViewModel> Load(Type viewModelType, Action<IMvxViewModel> prepareWithParameter)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Start();
            viewModel.Prepare();
            prepareWithParameter?.Invoke(viewModel);
            try
            {
                // Navigate waits here for Initialize to finish before the presenter shows the
                // view, whereas MvvmCross shows the view without waiting for Initialize.
                await viewModel.Initialize();
            }
            catch (Exception e)
            {
                // MvvmCross runs Initialize in a notify task that swallows the failure; write it down instead.
                Report($"Initialize of {viewModelType.Name} failed", e);
            }
            return viewModel;
        }

        private static Task<bool> Show(MvxViewModelRequest request) => Presenter().Show(request);

        private async Task<bool> CloseView(IMvxViewModel viewModel)
        {
            var closed = await Presenter().Close(viewModel);
            if (closed) AfterClose?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            return closed;
        }

        private static IMvxViewPresenter Presenter() => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        private static void Report(string message, Exception e)
        {
            Console.Error.WriteLine($"[navigation] {message}: {e}");
            var ioc = Mvx.IoCProvider;
            if (ioc != null && ioc.CanResolve<IMvxLogProvider>())
            {
                try { ioc.Resolve<IMvxLogProvider>().GetLogFor<MvxNavigationService>().Log(MvxLogLevel.Error, () => message, e, null); }
                catch (Exception) { }
            }
        }
    }
}
