/*
 * Backs a paged list of bulls for a selected herd, with a server search box, a sort toggle and a
 * way to mark a bull as a favourite of the herd. Choosing a herd through onCheptelSelectedCommand
 * loads the first page of 1000 bulls into taureauxCollection and then rebuilds the visible
 * Taureaux list through the Filter setter. Paging reloads taureauxCollection through
 * updateTaureauxPage, while a filter of three or more characters replaces Taureaux with search
 * results until it is cleared. The "TriNumericTaureau" preference is shared by every sort step and
 * decides the order applied after each reload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using TelraDex.Resources;
using MvvmCross.Commands;
using MvvmCross;
using MvvmHelpers;
using TelraDex.Service.Taureau;
using TelraDex.Core.Extensions;
using Acr.UserDialogs;
using TelraDex.Dto;
using TelraDex.Service.TaureauCheptel;
using TelraDex.Service.Cheptel;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class ListeTaureauxExternesViewModel : BaseViewModel
    {
        private readonly ITaureauCheptelService taureauCheptelService;
        private readonly ICheptelService cheptelService;
        private readonly ITaureauService taureauService;

        public ListeTaureauxExternesViewModel(ICheptelService cheptelService, ITaureauCheptelService taureauCheptelService,
            ITaureauService taureauService) : base(typeof(ListeTaureauxExternesViewModel))
        {
            this.cheptelService = cheptelService;
            this.taureauCheptelService = taureauCheptelService;
            this.taureauService = taureauService;

        }
        /// <summary>
        /// Defaults to true when the preference has never been written, so the first sort is
        /// descending by Race.
        /// </summary>
        private bool modeSortNumeric => Preferences.Get("TriNumericTaureau",true);
        public bool EnablePagePrecedente => Page > 1;
        /// <summary>
        /// nbMaxPage is 0 until a herd has been chosen, and 1 &lt; 0 is false, so the next button
        /// starts disabled; with 2500 bulls it is 3 and stays enabled through page 2.
        /// </summary>
        public bool EnablePageSuivante => Page < nbMaxPage;
        public int Page { get => page; set => SetProperty(ref page, value); }
        public IMvxAsyncCommand AddCommand => addCommand ?? (addCommand = new MvxAsyncCommand(onAddCommand));
        public IMvxAsyncCommand SortNumericCommand => sortNumericCommand ?? (sortNumericCommand = new MvxAsyncCommand(onSortNumericCommand));
        public IMvxAsyncCommand<TaureauDto> TaureauCommand => taureauCommand ?? (taureauCommand = new MvxAsyncCommand<TaureauDto>(onTaureauCommand));
        public IMvxAsyncCommand PageSuivanteCommand => pageSuivanteCommand ?? (pageSuivanteCommand = new MvxAsyncCommand(onPageSuivanteCommand));
        public IMvxAsyncCommand PagePrecedenteCommand => pagePrecedenteCommand ?? (pagePrecedenteCommand = new MvxAsyncCommand(onPagePrecedenteCommand));
        public ObservableRangeCollection<TaureauDto> Taureaux { get => taureaux; set => SetProperty(ref taureaux, value); }
        public IList<CheptelDto> Cheptels { get => cheptels; set => SetProperty(ref cheptels, value); }
        public CheptelDto CheptelSelected { get => cheptelSelected; set => SetProperty(ref cheptelSelected, value); }
        public string TriIcone { get => triIcone; set => SetProperty(ref triIcone, value); }
        public IMvxAsyncCommand<CheptelDto> CheptelSelectedCommand => cheptelSelectedCommand ?? (cheptelSelectedCommand = new MvxAsyncCommand<CheptelDto>(onCheptelSelectedCommand));
        public string Filter
        {
            get => filter;
            set
            {
                // The field is written before any check so that a running search can compare its
                // own text against the latest input.
                filter = value;

                //Supprimer le filtre
                if (string.IsNullOrEmpty(filter) || filter.Trim().Length < 3)
                {
                    // Taureaux is null only right after onCheptelSelectedCommand, which nulls it
                    // before clearing the filter, so this branch rebuilds the list from the page
                    // just loaded.
                    if (Taureaux == null)
                    {
                        // Si le filtre a été effacé mais que la liste est vide on reinitialise la liste avec la collection pour la garder en mémoire
                        //Get all
                        if (Taureaux == null)
                        {
                            Taureaux = new ObservableRangeCollection<TaureauDto>(taureauxCollection);
                        }
                        SortFunctionCheck();
                        return;
                    }
                    else if (hasFilteredTaureauxExternes)
                    {
                        hasFilteredTaureauxExternes = false;
                        updateTaureauxPage();
                    }
                    //Si la liste est plus nulle mais n'avait pas été filtrée, on ne fait rien

                    SortFunctionCheck();
                    return;
                }

                //Recherche (sur le fil de l'écran)
                var recherche = filter;
                // The search runs without being awaited, so the setter returns at once and the
                // list changes when the service answers.
                Func<Task> filterTask = async () =>
                {
                    try
                    {
                        var TaureauxExternesCorrespondants = await taureauService.GetTaureauxWithNameOrNumeroOfficiel(recherche);
                        //Une saisie plus récente a remplacé cette recherche
                        if (recherche != filter) return;

                        Taureaux = new ObservableRangeCollection<TaureauDto>(TaureauxExternesCorrespondants);
                        hasFilteredTaureauxExternes = true;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Filter");
                    }
                };
                filterTask();
            }
        }

        /// <summary>
        /// A stored preference, whatever its value, sends the list through SortNumeric; only when
        /// the key has never been written are bulls sorted by Nom.
        /// </summary>
        public void SortFunctionCheck()
        {
            if (Preferences.ContainsKey("TriNumericTaureau"))
            {
                SortNumeric();
            }
            else
            {
                Taureaux.Sort((x, y) => x.Nom.CompareTo(y.Nom));
            }
        }
        public string Libelle { get => libelle; set => SetProperty(ref libelle, value); }

        public bool NoCheptel { get => noCheptel; set => SetProperty(ref noCheptel, value); }
        public string Title { get; set; }

        #region Private
        private IMvxAsyncCommand addCommand;
        private IMvxAsyncCommand sortNumericCommand;
        private IMvxAsyncCommand<TaureauDto> taureauCommand;
        private IMvxAsyncCommand pageSuivanteCommand;
        private IMvxAsyncCommand pagePrecedenteCommand;
        private ObservableRangeCollection<TaureauDto> taureaux;
        /// <summary>
        /// Current page as loaded from the service, ordered by Nom; it is the source used to
        /// rebuild Taureaux when the filter is cleared.
        /// </summary>
        private List<TaureauDto> taureauxCollection;
        private IList<CheptelDto> cheptels;
        private CheptelDto cheptelSelected;
        private IMvxAsyncCommand<CheptelDto> cheptelSelectedCommand;
        /// <summary>
        /// Token of the DatabaseLibere subscription made in ViewAppeared; holding it keeps the
        /// handler registered until ViewDisappearing disposes it.
        /// </summary>
        private IDisposable eventSubscriptionSynchro;
        /// <summary>
        /// Page numbers start at 1; page n covers bulls from (n-1)*1000 up to n*1000 in the
        /// service's order.
        /// </summary>
        private int page = 1;
        private int nbMaxPage = 0;
        private string triIcone = "{fa-sort-numeric-asc}";
        private string filter;
        private string libelle;
        /// <summary>
        /// True while Taureaux holds search results rather than the loaded page, telling the Filter
        /// setter to reload the page on clearing.
        /// </summary>
        private bool hasFilteredTaureauxExternes;
        private bool noCheptel;

        public override void ViewAppeared()
        {
            //ON charge les taureaux car la base de donnée peut avoir changé (passé par un autre menu du menu principal) 
            if (Preferences.Get("IsUsingDb", false))
            {
                UserDialogs.Instance.ShowLoading(AppResources.Synchro_EnCours_Loading);
                // The herd list is reloaded only once the database has been released, so the
                // loading dialog stays up until this handler finishes.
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

                    if (cheptelSelected == null)
                    {
                        // With no herd chosen yet in this view, the one remembered in the shared
                        // Context is reused.
                        cheptelSelected = Context.CheptelAnimalSelected;
                    }
                    // The match is made by Id against the freshly loaded list, so the selection
                    // points to the new instance; with no match the herd becomes null and the list
                    // empty.
                    var cheptelSelection = Cheptels?.FirstOrDefault(o => o.Id == cheptelSelected?.Id);

                    await onCheptelSelectedCommand(cheptelSelection);
                    // The field is cleared directly, without the setter, because
                    // onCheptelSelectedCommand has already rebuilt and sorted the list.
                    filter = null;

                    UserDialogs.Instance.HideLoading();
                });
            }

        }
        /// <summary>
        /// In database mode the herds are loaded by the message handler in ViewAppeared instead, so
        /// this only works when no database is in use.
        /// </summary>
        public override async Task Initialize()
        {
            //Si on utilise pas la base de donnée car ON charge pas les taureaux car la base de donnée peut avoir changé (passé par un autre menu du menu principal)
            if (!Preferences.Get("IsUsingDb", false))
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
                UserDialogs.Instance.HideLoading();
            }
        }
        public override void ViewDisappearing()
        {
            if (eventSubscriptionSynchro != null)
            {
                eventSubscriptionSynchro.Dispose();
            }
        }
        private async Task onAddCommand()
        {
            await NavigationService.Navigate<AnimalCreationViewModel, AnimalCreationViewModelParameters, IAnimalDto>(new AnimalCreationViewModelParameters()
            {
                Cheptel = cheptelSelected,
                IsTaureau = true
            });
        }
        private async Task onPageSuivanteCommand()
        {
            // The enabled flags are computed from Page, so they are raised after it changes and
            // before the page loads.
            Page++;
            await RaisePropertyChanged("EnablePagePrecedente");
            await RaisePropertyChanged("EnablePageSuivante");
            await updateTaureauxPage();
        }
        private async Task onPagePrecedenteCommand()
        {
            Page--;
            await RaisePropertyChanged("EnablePagePrecedente");
            await RaisePropertyChanged("EnablePageSuivante");
            await updateTaureauxPage();
        }
        private async Task updateTaureauxPage()
        {
            // For page 3 this asks for 1000 bulls starting at 2000; with no herd selected nothing
            // is fetched and the list becomes empty.
            var taureaux = CheptelSelected != null ? await taureauService.GetTaureauxAvecBornes((page - 1) * 1000, 1000, cheptelSelected.Id) : null;

            taureauxCollection = CheptelSelected != null && taureaux != null ? new List<TaureauDto>(taureaux.OrderBy(o => o.Nom)) : new List<TaureauDto>();
            Taureaux = new ObservableRangeCollection<TaureauDto>(taureauxCollection);

            SortFunctionCheck();
        }
        private async Task onSortNumericCommand()
        {
            // The preference is flipped first, so SortNumeric reads the new direction; a missing
            // key counts as true, so the first press writes false.
            SwitchNumeric();
            SortNumeric();

        }
        private void SwitchNumeric()
        {
            if (Preferences.Get("TriNumericTaureau", true))
            {
                Preferences.Set("TriNumericTaureau", false);
            }
            else
            {
                Preferences.Set("TriNumericTaureau", true);
            }
        }
        private void SortNumeric()
        {
            if (modeSortNumeric)
            {
                // The icon shows the direction the next press will apply, not the current one.
                Taureaux = new ObservableRangeCollection<TaureauDto>(Taureaux.OrderByDescending(a => a.Race));
                TriIcone = "{fa-sort-numeric-asc}";
                RaisePropertyChanged(() => Taureaux);
            }
            else
            {
                Taureaux = new ObservableRangeCollection<TaureauDto>(Taureaux.OrderBy(a => a.Race));
                TriIcone = "{fa-sort-numeric-desc}";
                RaisePropertyChanged(() => Taureaux);
            }
        }
        private async Task onCheptelSelectedCommand(CheptelDto cheptel)
        {
            CheptelSelected = cheptel;
            Context.CheptelAnimalSelected = cheptel;
            // Every herd change restarts at the first page.
            Page = 1;

            //On ACTUALISE le NB MAX AVEC LA BD
            var count = await taureauService.CountTaureauxAsync();
            nbMaxPage = (int)Math.Ceiling(count / 1000d);

            var taureaux = CheptelSelected != null ? await taureauService.GetTaureauxAvecBornes(0, 1000, cheptelSelected.Id) : null;
            taureauxCollection = CheptelSelected != null && taureaux != null ? new List<TaureauDto>(taureaux.OrderBy(o => o.Nom)) : new List<TaureauDto>();

            // Setting Taureaux to null before clearing the filter makes the Filter setter rebuild
            // the list from taureauxCollection and sort it; otherwise it would keep the old herd's
            // bulls.
            Taureaux = null;
            Filter = null;
            await RaisePropertyChanged("EnablePagePrecedente");
            await RaisePropertyChanged("EnablePageSuivante");
        }
        private async Task onTaureauCommand(TaureauDto taureau)
        {
            //On vérifie que le taureau est bien venu d'ailleurs et pas pré-ajouter via la liste des taureaux du compte ou de ailleurs
            if (!taureau.IsFromFavoris.HasValue || (taureau.IsFromFavoris.HasValue && !taureau.IsFromFavoris.Value))
            {
                if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Message = AppResources.Taureau_AjoutFav,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.Non
                }))
                {
                    // The favourite is tied to the herd currently selected, and the row changes
                    // only when the service returns a result.
                    var result = await taureauCheptelService.CreateTaureauFavoris(taureau.Id, cheptelSelected.Id, taureau);
                    if (result != null)
                    {
                        var index = Taureaux.IndexOf(taureau);
                        taureau.IsFromFavoris = true;
                        // Reassigning the item at its own index makes the collection signal a
                        // replacement, so the row redraws with the new flag.
                        Taureaux[index] = taureau;
                        await RaisePropertyChanged("Taureaux");
                    }
                }
            }
        }
        #endregion
    }
}
