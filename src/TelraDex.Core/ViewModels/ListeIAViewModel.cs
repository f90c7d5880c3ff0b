/*
 * Shows the IA records of a selected Cheptel, with a text filter and a date sort. Initialize loads
 * the Cheptel list and the IAs. If the "IsUsingDb" preference is set, it waits for a
 * DatabaseLibere message and then runs again. iasCollection keeps the full result from IIAService,
 * while IAs is the filtered and sorted list shown. The Filter setter is the only code that moves
 * items between the two. The IAs are reloaded when the Filter command runs, and again after a
 * SaisieIA or Synchronisation screen closes.
 */
using TelraDex.Common.Consts;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Taureau;
using MvvmCross.Commands;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Messenger;
using MvvmHelpers;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraDex.Common.Enums;
using TelraDex.Core.Extensions;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Linq;
using MvvmCross;

namespace TelraDex.Core.ViewModels
{
    public class ListeIAViewModel
        : BaseViewModel
    {
        #region FIELDS

        private readonly ICheptelService cheptelService;
        private readonly IIAService iaService;
        private readonly ITaureauService taureauService;
        private MvxCommand addCommand;
        private IMvxAsyncCommand sortDateCommand;
        private IList<CheptelDto> cheptels;
        private CheptelDto cheptelSelected;
        private MvxCommand<CheptelDto> cheptelSelectedCommand;
        /// <summary>
        /// Full, unfiltered result of the last load; IAs is always derived from it through the
        /// Filter setter.
        /// </summary>
        private List<IADto> iasCollection;
        private MvxAsyncCommand filterCommand;
        private ObservableRangeCollection<IADto> ias;
        private MvxAsyncCommand<IADto> iaSelectedCommand;
        private bool inError;
        private bool lastMonth;
        private string libelle;
        private string filter;
        private bool noCheptel;
        private bool noTransfered;
        private IDisposable eventSubscription;
        private IDisposable eventSubscriptionSynchro;

        #endregion FIELDS

        #region CONSTRUCTEURS

        public ListeIAViewModel(
            ICheptelService cheptelService,
            ITaureauService taureauService,
            IIAService iaService)
            : base(typeof(ListeIAViewModel))
        {
            this.cheptelService = cheptelService;
            this.taureauService = taureauService;
            this.iaService = iaService;
            // The handler is detached in ViewDestroy when the view is finishing.
            NavigationService.AfterClose += NavigationService_AfterClose;
        }

        #endregion CONSTRUCTEURS

        #region PROPRIETES
        public MvxCommand AddCommand =>
                addCommand ?? (addCommand = new MvxCommand(async () => await onAddCommand()));

        public IMvxAsyncCommand SortDateCommand =>
            sortDateCommand ?? (sortDateCommand = new MvxAsyncCommand(onSortDateCommand));

        /// <summary>
        /// Each call flips triDateAsc and rebuilds IAs in the new order. From the initial true, the
        /// first call sets false, sorts by DateIA ascending and shows the up arrow; the second call
        /// sorts descending.
        /// </summary>
        private async Task onSortDateCommand()
        {
            triDateAsc = !triDateAsc;

            if (!triDateAsc)
            {
                this.TriIcone = "{fa-arrow-up}";
                this.IAs = new ObservableRangeCollection<IADto>(this.IAs.OrderBy(o => o.DateIA));
                await RaisePropertyChanged(() => IAs);
            }
            else
            {
                this.TriIcone = "{fa-arrow-down}";
                IAs = new ObservableRangeCollection<IADto>(IAs.OrderByDescending(o => o.DateIA));
                await RaisePropertyChanged(() => IAs);
            }
        }

        public IList<CheptelDto> Cheptels
        {
            get => cheptels;
            set => SetProperty(ref cheptels, value);
        }

        private bool triDateAsc = true;

        private string triIcone = "{fa-arrow-down}";

        public string TriIcone
        {
            get => triIcone;
            set => SetProperty(ref triIcone, value);
        }

        public CheptelDto CheptelSelected
        {
            get => cheptelSelected;
            set => SetProperty(ref cheptelSelected, value);
        }

        public MvxCommand<CheptelDto> CheptelSelectedCommand =>
            cheptelSelectedCommand ?? (cheptelSelectedCommand = new MvxCommand<CheptelDto>(onCheptelSelectedCommand));

        public MvxAsyncCommand FilterCommand =>
            filterCommand ?? (filterCommand = new MvxAsyncCommand(loadIAs));

        public ObservableRangeCollection<IADto> IAs
        {
            get => ias;
            set => SetProperty(ref ias, value);
        }

        public MvxAsyncCommand<IADto> IASelectedCommand =>
            iaSelectedCommand ?? (iaSelectedCommand = new MvxAsyncCommand<IADto>(onIASelectedCommand));

        public bool InError
        {
            get => inError;
            set => SetProperty(ref inError, value);
        }

        public bool LastMonth
        {
            get => lastMonth;
            set => SetProperty(ref lastMonth, value);
        }

        public string Libelle
        {
            get => libelle;
            set => SetProperty(ref libelle, value);
        }

        public bool NoCheptel
        {
            get => noCheptel;
            set => SetProperty(ref noCheptel, value);
        }

        public bool NoTransfered
        {
            get => noTransfered;
            set => SetProperty(ref noTransfered, value);
        }

        #endregion PROPRIETES

        #region METHODES

        public async override Task Initialize()
        {
            // While "IsUsingDb" is true, loading is deferred. A loading dialog stays up until
            // DatabaseLibere arrives and the rerun of Initialize hides it.
            if (!Preferences.Get("IsUsingDb", false))
            {
                Cheptels = await cheptelService.GetAllAsync();
                if (Cheptels != null && Cheptels.Any())
                    NoCheptel = false;
                else
                    NoCheptel = true;
                this.CheptelSelected = this.Cheptel;
                await loadIAs();
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.Synchro_EnCours_Loading);
                // Any earlier subscription is disposed first, so repeated deferrals leave only one
                // listener that reruns Initialize.
                eventSubscriptionSynchro?.Dispose();
                eventSubscriptionSynchro = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<DatabaseLibere>(async message => {
                    await Initialize();
                });
            }
        }

        public async override void ViewAppeared()
        {
            base.ViewAppeared();

            // With no Taureau stored and no synchronisation running, the user is offered a
            // synchronisation; answering no leaves the list as is.
            if (await taureauService.CountTaureauxAsync() == 0 && !Preferences.Get("Synchronizing", false))
                UserDialogs.Instance.Confirm(new ConfirmConfig() {Message = AppResources.SaisieIA_SynchroQuestion,
                    OkText = AppResources.Oui, CancelText = AppResources.Non, OnAction = new Action<bool>(async result => {
                        if (result)
                            await NavigationService.Navigate<SynchronisationViewModel>();
                    })                    
                });
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            if (this.eventSubscription != null)
                this.eventSubscription.Dispose();

            // Dropping the synchro subscription here means a DatabaseLibere message sent while the
            // view is hidden no longer triggers Initialize.
            if (this.eventSubscriptionSynchro != null)
                this.eventSubscriptionSynchro.Dispose();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            if (viewFinishing)
                NavigationService.AfterClose -= NavigationService_AfterClose;
        }

        private async Task loadIAs()
        {
            // The query uses the selected Cheptel's Id and the three checkbox flags LastMonth,
            // InError and NoTransfered.
            this.iasCollection = await iaService.GetIAsAsync(this.CheptelSelected.Id, LastMonth, InError, NoTransfered);
            // IAs is cleared before Filter is reset, so the Filter setter builds a new list from
            // the fresh result. Otherwise it would add to the old list, and items absent from the
            // new result would stay.
            this.IAs = null;
            this.Filter = null;
        }
        /// <summary>
        /// Reloads after returning from the screens that can add, edit or synchronise IAs.
        /// </summary>
        private async void NavigationService_AfterClose(object sender, IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is SaisieIAViewModel || e.ViewModel is SynchronisationViewModel)
                await loadIAs();
        }

        private async Task onAddCommand()
        {
            await NavigationService.Navigate<SaisieIAViewModel, SaisieIAViewModelParameters>(new SaisieIAViewModelParameters { Cheptel = this.CheptelSelected });
        }
        private void onCheptelSelectedCommand(CheptelDto cheptel)
        {
            this.CheptelSelected = cheptel;
        }

        private async Task onIASelectedCommand(IADto ia)
        {
            await NavigationService.Navigate<SaisieIAViewModel, SaisieIAViewModelParameters>(new SaisieIAViewModelParameters { Cheptel = this.CheptelSelected, IA = ia });
        }
        #endregion METHODES

        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
                // A filter shorter than two non-blank characters shows everything. It creates IAs
                // when it is null, or otherwise adds back only the items it lacks, without
                // re-sorting.
                if (string.IsNullOrEmpty(filter) || filter.Trim().Length < 2)
                {
                    if (IAs is null)
                        this.IAs = new ObservableRangeCollection<IADto>(this.iasCollection);
                    else
                        this.IAs.AddRange(this.iasCollection.Where(o => !this.IAs.Contains(o)), NotifyCollectionChangedAction.Add);
                    return;
                }

                // Example: 5 loaded IAs and a filter matching 3 of them. If IAs holds all 5, the 2
                // non-matching items are removed, 3 equals 3, and the method returns. If IAs holds
                // 1 from a longer filter, nothing is removed, the 2 missing matches are added, and
                // the list is sorted by NomAnimal.
                var totalReachable = iasCollection.Count(o => matchFilter(o, false));
                var remove = this.IAs.Where(o => matchFilter( o, true)).ToList();
                // The removal is notified as a Reset, while the additions below are notified as
                // Add.
                this.IAs.RemoveRange(remove, NotifyCollectionChangedAction.Reset);

                if (totalReachable == IAs.Count)
                    return;

                var add = this.iasCollection.Where(o => matchFilter(o, false)).Except(this.IAs).ToList();
                this.IAs.AddRange(add, NotifyCollectionChangedAction.Add);
                IAs.Sort((x, y) => string.Compare(x.NomAnimal, y.NomAnimal));

            }
        }

        /// <summary>
        /// Compares case-insensitively through ToUpper, against the untrimmed filter text, and
        /// treats null fields as empty. With negate true it returns true only when none of the
        /// three fields contains the filter.
        /// </summary>
        private bool matchFilter(IADto ia, bool negate)
        {
            if(negate)
                return !(ia.NumeroTravailAnimal?? "").ToUpper().Contains(filter.ToUpper()) && !(ia.NomAnimal?? "").ToUpper().Contains(filter.ToUpper()) &&
                    !(ia.NumeroOfficielAnimal?? "").ToUpper().Contains(filter.ToUpper());
            else
                return (ia.NumeroTravailAnimal?? "").ToUpper().Contains(filter.ToUpper()) || (ia.NomAnimal?? "").ToUpper().Contains(filter.ToUpper()) ||
                    (ia.NumeroOfficielAnimal?? "").ToUpper().Contains(filter.ToUpper());
        }
    }
}
