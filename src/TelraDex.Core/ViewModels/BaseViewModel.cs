/*
 * Gives each screen's view model a logger and the ContextService and navigation service resolved
 * from the IoC container, and exposes the context's selected animal and herd as bindable
 * properties. The constructor subscribes to the context's PropertyChanged event, and the handler
 * re-raises the dependent properties so bindings refresh when the selection changes. The generic
 * variants add the MvvmCross Prepare contract for a navigation parameter and, optionally, a
 * result.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using TelraDex.Core.Services;
using TelraDex.Core.Validator;
using TelraDex.Dto;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace TelraDex.Core.ViewModels
{
    public abstract class BaseViewModel :
        MvxValidationViewModel
    {
        protected readonly IMvxLog Log;

        private bool loading;

        public AnimalDto Animal => Context.AnimalSelected;
        /// <summary>
        /// Reads Animal with no null check, so it expects Context.AnimalSelected to be set;
        /// TexteMenuHeader builds the same label but also handles the light version and a missing
        /// animal.
        /// </summary>
        public string AnimalSelected =>
            $"{Animal.NumeroTravail} - {Animal.Nom} / {Animal.NumeroOfficiel}";

        public CheptelDto Cheptel => Context.CheptelAnimalSelected;
        public ContextService Context { get; }
        public string TexteMenuHeader
        {
            get
            {
                // The light version takes precedence over any selection, so its label shows even
                // when an animal is set; an empty header appears only outside the light version
                // with no animal selected.
                if (ContextService.isVersionLight)
                {
                    return Resources.AppResources.VersionLight;
                }
                else if (Animal == null)
                {
                    return string.Empty;
                }
                else
                {
                    return $"{Animal.NumeroTravail} - {Animal.Nom} / {Animal.NumeroOfficiel}";
                }
            }
        }

        /// <summary>
        /// A new binder is created on every read, keyed by the concrete view model's type name, so
        /// each screen type looks up its own localized texts.
        /// </summary>
        public IMvxLanguageBinder TextSource => new MvxLanguageBinder("", GetType().Name);

        public bool Loading
        {
            get => loading;
            set => SetProperty(ref loading, value);
        }

        protected IMvxNavigationService NavigationService { get; }

        protected BaseViewModel(Type logFor)
        {
            var provider = Mvx.IoCProvider.Resolve<IMvxLogProvider>();
            Context = Mvx.IoCProvider.Resolve<ContextService>();
            NavigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            Log = provider.GetLogFor(logFor);
            Context.PropertyChanged += ContextService_PropertyChanged;          
        }

        public async Task CloseAsync()
        {
            await NavigationService.Close(this);
        }

        /// <summary>
        /// Animal, AnimalSelected and TexteMenuHeader all derive from the context's AnimalSelected,
        /// so all three are re-raised together, while Cheptel follows CheptelAnimalSelected; other
        /// context property names are ignored.
        /// </summary>
        private void ContextService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AnimalSelected")
            {
                RaisePropertyChanged("Animal");
                RaisePropertyChanged("AnimalSelected");
                RaisePropertyChanged("TexteMenuHeader");
            }
            else if (e.PropertyName == "CheptelAnimalSelected")
            {
                RaisePropertyChanged("Cheptel");
            }
        }
    }

    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);

        protected BaseViewModel(Type logFor) : base(logFor) { }
    }

    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModel, IMvxViewModel<TParameter, TResult>
    {
        protected BaseViewModel(Type logFor) : base(logFor) { }

        public abstract void Prepare(TParameter parameter);

        /// <summary>
        /// Required by IMvxViewModel&lt;TParameter, TResult&gt;; the navigation service uses it to
        /// hand back the result when this view model closes.
        /// </summary>
        public System.Threading.Tasks.TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }
}
