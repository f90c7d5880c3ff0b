// Stand-in for MvvmCross (not served by any registry here): the platform-neutral setup sequence that a
// platform setup (MvxAndroidSetup<TApp>) derives from.
using System;
using System.Threading.Tasks;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        // Builds everything, then starts the app; blocks until the first navigation is done and rethrows its failure.
        public virtual void Initialize(object hint = null) => InitializeAsync(hint).GetAwaiter().GetResult();

        public virtual async Task InitializeAsync(object hint = null)
        {
            InitializePrimary();
            await StartApp(hint);
        }

        // Fresh container, default dependencies, log provider, views/presenter, binding registry, then the app.
        public virtual void InitializePrimary()
        {
            var ioc = MvxIoCProvider.Initialize();
            RegisterDefaultSetupDependencies(ioc);
            ioc.RegisterSingleton(CreateLogProvider());
            InitializeViewsContainer();
            var registry = CreateBindingRegistry();
            ioc.RegisterSingleton(registry);
            FillTargetFactories(registry);
            var app = CreateApp();
            ioc.RegisterSingleton(app);
            app.Initialize();
        }

        // Starts the IMvxAppStart the app registered (or a default one that navigates nowhere).
        protected virtual Task StartApp(object hint = null)
        {
            var ioc = Mvx.IoCProvider;
            var appStart = ioc.CanResolve<IMvxAppStart>()
                ? ioc.Resolve<IMvxAppStart>()
                : new MvxEmptyAppStart(ioc.Resolve<IMvxApplication>(), ioc.Resolve<IMvxNavigationService>());
            return appStart.StartAsync(hint);
        }

        protected virtual void RegisterDefaultSetupDependencies(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            // Placeholder until CreateLogProvider's result is registered.
            iocProvider.RegisterSingleton<IMvxLogProvider>(new MvxConsoleLogProvider());
        }

        protected virtual IMvxLogProvider CreateLogProvider() => new MvxConsoleLogProvider();

        // Platform hook: create the views container and register the presenter as
        // MvvmCross.Presenters.IMvxViewPresenter. Default: no presenter (navigation only writes to the console).
        protected virtual void InitializeViewsContainer() { }

        protected virtual IMvxTargetBindingFactoryRegistry CreateBindingRegistry() => new MvxTargetBindingFactoryRegistry();

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry) { }

        protected virtual IMvxApplication CreateApp()
            => throw new InvalidOperationException($"{GetType().Name} must override CreateApp()");

        private sealed class MvxEmptyAppStart : MvxAppStart
        {
            public MvxEmptyAppStart(IMvxApplication application, IMvxNavigationService navigationService)
                : base(application, navigationService) { }

            protected override Task NavigateToFirstViewModel(object hint = null) => Task.CompletedTask;
        }
    }
}
