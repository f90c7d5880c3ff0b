/*
 * Shows the favourite taureau entries of the selected cheptel, with a text filter and two sort
 * orders. The full favourites list for the cheptel is loaded from the service and kept apart from
 * the observable collection the view binds to. The Filter setter trims that collection down or
 * refills it from the full list. Selecting a cheptel resets both the visible collection and the
 * filter, so the setter rebuilds the view from scratch. When the IsUsingDb preference is on,
 * loading waits for a DatabaseLibere message; otherwise Initialize loads the cheptels directly,
 * and the chosen sort order is kept in the TriNumericTaureau preference.
 */
using Acr.UserDialogs;
using TelraDex.Core.Extensions;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Cheptel;
using TelraDex.Service.TaureauCheptel;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class ListeTaureauxViewModel : BaseViewModel
    {
        #region Members

        private readonly ITaureauCheptelService taureauCheptelService;

        private readonly ICheptelService cheptelService;
        #endregion

        #region Properties

        private IMvxAsyncCommand addCommand;


        private IMvxAsyncCommand sortNumericCommand;

        private IMvxAsyncCommand<TaureauCheptelDto> taureauFavoriCommand;


        /// <summary>
        /// Visible, filtered subset bound to the view. It is set to null on a cheptel change so the
        /// Filter setter builds a new instance, and SortNumeric replaces it outright.
        /// </summary>
        private ObservableRangeCollection<TaureauCheptelDto> taureauFavoris;


        /// <summary>
        /// Unfiltered favourites of the selected cheptel, ordered by Taureau.Nom. The Filter setter
        /// draws from it, and onTaureauFavoriCommand removes from it so a removed entry does not
        /// come back when the filter changes.
        /// </summary>
        private List<TaureauCheptelDto> taureauxFavorisCollection;


        private IList<CheptelDto> cheptels;

        private CheptelDto cheptelSelected;

        private IMvxAsyncCommand<CheptelDto> cheptelSelectedCommand;

        private IDisposable syncSubscription;
        private IDisposable eventSubscriptionSynchro;
        #endregion

        #region Getters

        public IMvxAsyncCommand AddCommand
        {
            get { return addCommand = addCommand ?? new MvxAsyncCommand(onAddCommand); }
        }

        /// <summary>
        /// Defaults to true while the TriNumericTaureau preference has never been written.
        /// </summary>
        private bool modeSortNumeric { get
            {
                return Preferences.Get("TriNumericTaureau", true);
            } 
        }

        public IMvxAsyncCommand SortNumericCommand
        {
            get { return sortNumericCommand = sortNumericCommand ?? new MvxAsyncCommand(onSortNumericCommand); }
        }

        public IMvxAsyncCommand<TaureauCheptelDto> TaureauFavoriCommand
        {
            get { return taureauFavoriCommand = taureauFavoriCommand ?? new MvxAsyncCommand<TaureauCheptelDto>(onTaureauFavoriCommand); }
        }
        public ObservableRangeCollection<TaureauCheptelDto> TaureauxFavoris
        {
            get { return taureauFavoris; }
            set { SetProperty(ref taureauFavoris, value, nameof(TaureauxFavoris)); }
        }

        public IList<CheptelDto> Cheptels
        {
            get { return cheptels; }
            set { SetProperty(ref cheptels, value, nameof(Cheptels)); }
        }

        public CheptelDto CheptelSelected
        {
            get { return cheptelSelected; }
            set { SetProperty(ref cheptelSelected, value, nameof(CheptelSelected)); }
        }


        

        /// <summary>
        /// Starts on the ascending icon, which is also the icon SortNumeric sets when
        /// modeSortNumeric is true.
        /// </summary>
        private string triIcone = "{fa-sort-numeric-asc}";
        public string TriIcone
        {
            get { return triIcone; }
            set { SetProperty(ref triIcone, value, nameof(TriIcone)); }
        }

        public IMvxAsyncCommand<CheptelDto> CheptelSelectedCommand
        {
            get
            {
                return cheptelSelectedCommand = cheptelSelectedCommand ?? new MvxAsyncCommand<CheptelDto>(onCheptelSelectedCommand);
            }
        }

        /// <summary>
        /// Under three non-blank characters the filter counts as off and every favourite is shown.
        /// From three characters on, only entries whose Nom or NumeroOfficiel contains the text,
        /// ignoring case, are kept. Example: "ab " trims to two characters, so the full list is
        /// restored, while "abc" keeps an entry named "Fabco" and drops the others.
        /// </summary>
        public string Filter
        {
            get => filter; set
            {
                filter = value;
                if (string.IsNullOrEmpty(filter) || filter.Trim().Length < 3)
                {
                    // A null collection is the state onCheptelSelectedCommand leaves behind. The
                    // collection is rebuilt from the full list, which is already in Nom order, and
                    // SortFunctionCheck then applies the chosen order.
                    if (TaureauxFavoris == null)
                    {
                        if (TaureauxFavoris == null)
                        {
                            TaureauxFavoris = new ObservableRangeCollection<TaureauCheptelDto>(taureauxFavorisCollection);
                        }

                        SortFunctionCheck();
                        return;
                    }

                    // Widening the filter only adds the entries missing from the visible
                    // collection, so entries already shown are kept as they are.
                    TaureauxFavoris.AddRange(taureauxFavorisCollection.Where(o => !TaureauxFavoris.Contains(o)), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                    SortFunctionCheck();
                }
                else
                {
                    // Matches are counted on the full list first, so that after the removal below
                    // the code can tell whether any are still missing. Example: 5 matches in the
                    // full list and 3 visible after removal means 2 are added back.
                    var nbTaureauxResult = taureauxFavorisCollection.Count(o => matchFilter(o));
                    // ToList takes a snapshot, so RemoveRange does not enumerate the collection it
                    // is changing.
                    IEnumerable<TaureauCheptelDto> resultFavorisToRemove = TaureauxFavoris.Where(o => !matchFilter(o)).ToList();
                    TaureauxFavoris.RemoveRange(resultFavorisToRemove, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

                    // Equal counts mean every match is already visible, so the current order is
                    // kept.
                    if (nbTaureauxResult == TaureauxFavoris.Count)
                    {
                        return;
                    }
                    else
                    {
                        IEnumerable<TaureauCheptelDto> resultFavoris = taureauxFavorisCollection.Where(o => matchFilter(o)).Except(TaureauxFavoris).ToList();
                        TaureauxFavoris.AddRange(resultFavoris, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        // After matches are added back, the list is ordered by Nom whatever the
                        // sort preference says.
                        TaureauxFavoris.Sort((x, y) => x.Taureau.Nom.CompareTo(y.Taureau.Nom));
                    }

                   

                }


            }
        }

        /// <summary>
        /// The test is on whether the key exists, not on its value. Until SwitchNumeric has written
        /// the key once, entries are sorted by Nom; afterwards SortNumeric orders them by Race in
        /// the stored direction.
        /// </summary>
        public void SortFunctionCheck()
        {

            if (Preferences.ContainsKey("TriNumericTaureau"))
            {
                SortNumeric();
            }
            else
            {
                TaureauxFavoris.Sort((x, y) => x.Taureau.Nom.CompareTo(y.Taureau.Nom));
            }

        }

        public string Libelle { get => libelle; set => SetProperty(ref libelle, value, nameof(Libelle)); }

        public bool NoCheptel { get => noCheptel; set => SetProperty(ref noCheptel, value, nameof(NoCheptel)); }

        #endregion

        public string Title { get; set; }
        #region Constructor
        private string filter;
        private string libelle;
        private bool noCheptel;
        public ListeTaureauxViewModel(ICheptelService cheptelService, ITaureauCheptelService taureauCheptelService) : base(typeof(ListeTaureauxViewModel))
        {
            this.cheptelService = cheptelService;
            this.taureauCheptelService = taureauCheptelService;
        }


        #endregion

        #region Command

        /// <summary>
        /// Runs each time the view appears, so both parts handle the first display and a return
        /// from another screen.
        /// </summary>
        async public override void ViewAppeared()
        {

            // In database mode the loading indicator stays up until a DatabaseLibere message
            // arrives. The handler then loads the cheptels, restores the selection, sorts and
            // hides the indicator.
            if (Preferences.Get("IsUsingDb", false)) 
            {

                UserDialogs.Instance.ShowLoading(AppResources.Synchro_EnCours_Loading);
                // The subscription is kept in a field so ViewDisappearing can dispose it; each
                // appearance takes a new one.
                eventSubscriptionSynchro = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<DatabaseLibere>(async (message) =>
                {

                    Cheptels = await cheptelService.GetAllAsync();
                    if (Cheptels != null && Cheptels.Any())
                    {
                        NoCheptel = false;
                    }
                    else
                    {
                        NoCheptel = true;
                    }

                    // Falls back to the cheptel stored in Context, so the selection carries across
                    // screens.
                    if (cheptelSelected == null)
                    {
                        cheptelSelected = Context.CheptelAnimalSelected;
                    }

                    // The selection is looked up by Id in the freshly loaded list. If no cheptel
                    // matches, null is passed and the favourites list ends up empty.
                    var cheptelNext = Cheptels?.FirstOrDefault(o => o.Id == cheptelSelected?.Id);
                    await onCheptelSelectedCommand(cheptelNext);

                    SortFunctionCheck();


                    UserDialogs.Instance.HideLoading();


                });

            }

            // The collection is non-null only after a first load, so this part refreshes the list
            // on a return to the view. Cheptels must already be loaded for the lookup below.
            if (this.taureauFavoris != null)
            {
                if (cheptelSelected == null)
                {
                    cheptelSelected = Context.CheptelAnimalSelected;
                }
                var isThereTaureauToShow = cheptelSelected != null ? await taureauCheptelService.GetNombreTaureauxFav(cheptelSelected.Id) : 0;
                // Reloads only when the service reports more favourites than are shown. Example: 5
                // reported and 4 shown triggers a reload, while 4 and 4, or fewer reported, leaves
                // the list as it is. With no selected cheptel the count is 0 and nothing reloads.
                if (isThereTaureauToShow>this.taureauFavoris.Count)
                {
                    var cheptelNext = Cheptels.FirstOrDefault(o => o.Id == cheptelSelected.Id);
                    await onCheptelSelectedCommand(cheptelNext);
                    SortFunctionCheck();
                }
               
            }
        }





        /// <summary>
        /// Loads only outside database mode; in that mode the DatabaseLibere handler in
        /// ViewAppeared loads the cheptels instead.
        /// </summary>
        async public override Task Initialize()
        {

            if (!Preferences.Get("IsUsingDb", false)) {
                Cheptels = await cheptelService.GetAllAsync();
                if (Cheptels != null && Cheptels.Any())
                {
                    NoCheptel = false;
                }
                else
                {
                    NoCheptel = true;
                }

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Disposing the subscriptions stops a later message from reloading this view after it has
        /// left the screen.
        /// </summary>
        public override void ViewDisappearing()
        {
            if (syncSubscription != null)
            {
                syncSubscription.Dispose();
            }

            if (eventSubscriptionSynchro != null)
            {
                eventSubscriptionSynchro.Dispose();
            }
        }

        async private Task onAddCommand()
        {
            await NavigationService.Navigate<ListeTaureauxExternesViewModel>();
        }

        /// <summary>
        /// Flips the stored direction, then resorts. Example: with the preference unset, Get
        /// returns true, SwitchNumeric stores false, and the list is resorted by Race ascending
        /// with the descending icon.
        /// </summary>
        async private Task onSortNumericCommand()
        {
            SwitchNumeric();

            SortNumeric();
        }

        private void SwitchNumeric()
        {
            if (Preferences.Get("TriNumericTaureau", true) == true)
            {
                Preferences.Set("TriNumericTaureau", false);
            }
            else
            {
                Preferences.Set("TriNumericTaureau", true);
            }
        }

        /// <summary>
        /// Builds a new collection instead of sorting in place, so TaureauxFavoris must be non-null
        /// here. True orders by Race descending and sets the ascending icon; false does the
        /// reverse.
        /// </summary>
        private void SortNumeric()
        {
            if (modeSortNumeric)
            {
                this.TaureauxFavoris = new ObservableRangeCollection<TaureauCheptelDto>(TaureauxFavoris.OrderByDescending(a => a.Taureau.Race));
               

                TriIcone = "{fa-sort-numeric-asc}";
                RaisePropertyChanged(() => TaureauxFavoris);
            }
            else
            {
                this.TaureauxFavoris = new ObservableRangeCollection<TaureauCheptelDto>(TaureauxFavoris.OrderBy(a => a.Taureau.Race));

               
                TriIcone = "{fa-sort-numeric-desc}";
                RaisePropertyChanged(() => TaureauxFavoris);

            }
        }



        /// <summary>
        /// The order of steps matters. The full list is filled first; then nulling TaureauxFavoris
        /// and clearing Filter sends the Filter setter down its rebuild branch, so the view shows
        /// the new cheptel's full list in the chosen order.
        /// </summary>
        async private Task onCheptelSelectedCommand(CheptelDto cheptel)
        {
            CheptelSelected = cheptel;
            Context.CheptelAnimalSelected = cheptel;
            // A null selection or a null service result gives an empty list rather than null, so
            // the Filter setter can always enumerate it.
            var taurs = CheptelSelected != null ? await taureauCheptelService.GetTaureauxFavToShow(CheptelSelected.Id) : null;
            this.taureauxFavorisCollection = CheptelSelected != null && taurs != null ? new List<TaureauCheptelDto>(taurs.OrderBy(o => o.Taureau.Nom)) : new List<TaureauCheptelDto>();
            TaureauxFavoris = null;
            Filter = null;
        }

        /// <summary>
        /// Asks for confirmation first, and declining changes nothing. On confirm, the negated
        /// IsFavori value is stored and the entry is dropped from both the visible and the full
        /// lists.
        /// </summary>
        async private Task onTaureauFavoriCommand(TaureauCheptelDto taureau)
        {
            if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Message = AppResources.Taureau_SupprimerFav, OkText = AppResources.Ok, CancelText = AppResources.Non }))
            {
                await taureauCheptelService.UpdateTaureauExistantFavori(taureau.IdTaureau, taureau.IdCheptel, !taureau.IsFavori);
                TaureauxFavoris.Remove(taureau);
                // Removing the entry from the full list as well keeps a later filter change from
                // adding it back.
                taureauxFavorisCollection.Remove(taureau);
                await RaisePropertyChanged("TaureauxFavoris");

            }
        }






        

        /// <summary>
        /// Called only when the filter has at least three non-blank characters, so filter is
        /// non-null here; the untrimmed text is what gets matched.
        /// </summary>
        bool matchFilter(TaureauCheptelDto animal) => animal.Taureau.Nom.ToUpper().Contains(filter.ToUpper()) || animal.Taureau.NumeroOfficiel.ToUpper().Contains(filter.ToUpper());
        #endregion
    }

    /// <summary>
    /// Treats two TaureauDto as equal when Nom, NumeroTravail and NumeroOfficiel all match; no
    /// other member is compared.
    /// </summary>
    class ComparerEquality : IEqualityComparer<TaureauDto>
    {
        public bool Equals(TaureauDto x, TaureauDto y)
        {
            return x.Nom == y.Nom && x.NumeroTravail == y.NumeroTravail && x.NumeroOfficiel == y.NumeroOfficiel;
        }

        public int GetHashCode(TaureauDto obj)
        {
            if (obj == null)
                return 0;

            int hashName = obj.Nom.GetHashCode();
            int hashOfficiel = obj.NumeroOfficiel.GetHashCode();
            int hashNumeroTravail = obj.NumeroTravail.GetHashCode();

            // Combines the three field hashes with a 17/23 multiply-and-add scheme, so objects
            // that Equals calls equal get equal hashes. All three fields must be non-null for this
            // to run.
            return (((17 * 23) + hashName) * 23 + hashOfficiel) * 23 + hashNumeroTravail;
        }
    }

    /// <summary>
    /// Messenger payload that carries one animal, exposed through the taureau property.
    /// </summary>
    public class TaureauMessage : MvxMessage
    {
        public IAnimalDto taureau { get; }

        public TaureauMessage(object sender, IAnimalDto taureau) : base(sender)
        {
            this.taureau = taureau;
        }
    }

}
