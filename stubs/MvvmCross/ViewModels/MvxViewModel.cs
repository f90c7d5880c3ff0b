// Stand-in for MvvmCross (not served by any registry here): view-model interfaces, base class and navigation request.
using System;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Start();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
    }

    // What the navigation service hands to the presenter: the view-model type and the ready instance
    // (constructed, prepared and initialized).
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxViewModel viewModelInstance)
        {
            ViewModelType = viewModelType;
            ViewModelInstance = viewModelInstance;
        }

        public Type ViewModelType { get; }
        /// <summary>
        /// MvvmCross keeps ViewModelInstance on the derived MvxViewModelInstanceRequest, and its
        /// base request carries parameter and presentation values instead; this stub puts the
        /// instance on the base request and has no such values.
        /// </summary>
        public IMvxViewModel ViewModelInstance { get; }
    }
}
