/*
 * Drives a screen that lists the animals of a chosen cheptel, lets the user filter and sort them,
 * and either picks one as the shared current animal or, in search-only mode, returns it to the
 * caller. Choosing a cheptel loads its animals into a full sorted list, and the Filter setter
 * copies or trims that list into the displayed collection. The sort commands flip flags kept in
 * Preferences, so the chosen order survives between visits and is reapplied whenever the filter is
 * cleared. Initialize loads the cheptels, but while the database is busy it waits for a release
 * message and then runs again.
 */
using Acr.UserDialogs;
using TelraDex.Core.Enums;
using TelraDex.Dto;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Resources;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Collections.Specialized;
using TelraDex.Core.Extensions;

namespace TelraDex.Core.ViewModels
{
    public class AnimalSelectionViewModel : BaseViewModel<bool, AnimalDto>
    {
        private readonly IAnimalService animalService;
        private readonly ICheptelService cheptelService;

        private IMvxAsyncCommand addCommand;
        private IMvxAsyncCommand sortAlphaCommand;
        private IMvxAsyncCommand sortNumericCommand;
        private IMvxAsyncCommand<AnimalDto> animalHistoriqueCommand;
        private IMvxAsyncCommand<AnimalDto> animalSelectedCommand;
        /// <summary>
        /// Displayed, filtered view of the animals; it is rebuilt or trimmed by Filter and replaced
        /// outright by the sort methods.
        /// </summary>
        private ObservableRangeCollection<AnimalDto> animaux;
        /// <summary>
        /// Full list for the selected cheptel, ordered by Nom; Filter always takes its results from
        /// here, never from the service.
        /// </summary>
        private List<AnimalDto> animauxCollection;
        private IList<CheptelDto> cheptels;
        private CheptelDto cheptelSelected;
        private IMvxAsyncCommand<CheptelDto> cheptelSelectedCommand;
        private string filter;
        private string libelle;
        /// <summary>
        /// Handle for the DatabaseLibere subscription; it is disposed before any new subscription
        /// so Initialize is only re-run by one handler.
        /// </summary>
        private IDisposable eventSubscriptionSynchro;
        /// <summary>
        /// Remembers that Initialize is waiting on the database, so ViewAppeared can show the
        /// loading dialog again.
        /// </summary>
        private bool showLoading;
        private bool noAnimal;
        private bool noCheptel;
        private bool searchOnly;

        /// <summary>
        /// An absent key reads as true, so before any toggle both modes act as the "true" branch of
        /// their sort method.
        /// </summary>
        private bool modeSortAlpha => Preferences.Get("TriAlpha", true);
        private bool modeSortNumeric => Preferences.Get("TriNumeric", true);

        private string triIconeNumeric = "{fa-sort-numeric-asc}";
        public string TriIconeNumeric
        {
            get => triIconeNumeric;
            set => SetProperty(ref triIconeNumeric, value, nameof(TriIconeNumeric));
        }
        private string triIconeAlpha = "{fa-sort-alpha-asc}";
        public string TriIconeAlpha
        {
            get => triIconeAlpha;
            set => SetProperty(ref triIconeAlpha, value, nameof(TriIconeAlpha));
        }

        /// <summary>
        /// Each command is built on first access and the same instance is returned afterwards.
        /// </summary>
        public IMvxAsyncCommand AddCommand => addCommand ?? (addCommand = new MvxAsyncCommand(onAddCommand));
        public IMvxAsyncCommand SortAlphaCommand => sortAlphaCommand ?? (sortAlphaCommand = new MvxAsyncCommand(onSortAlphaCommand));
        public IMvxAsyncCommand SortNumericCommand => sortNumericCommand ?? (sortNumericCommand = new MvxAsyncCommand(onSortNumericCommand));
        public IMvxAsyncCommand<AnimalDto> AnimalHistoriqueCommand => animalHistoriqueCommand ?? (animalHistoriqueCommand = new MvxAsyncCommand<AnimalDto>(onAnimalHistoriqueCommand));
        public IMvxAsyncCommand<AnimalDto> AnimalSelectedCommand => animalSelectedCommand ?? (animalSelectedCommand = new MvxAsyncCommand<AnimalDto>(onAnimalSelectedCommand));

        public ObservableRangeCollection<AnimalDto> Animaux { get => animaux; set => SetProperty(ref animaux, value, nameof(Animaux)); }
        public IList<CheptelDto> Cheptels { get => cheptels; set => SetProperty(ref cheptels, value, nameof(Cheptels)); }
        public CheptelDto CheptelSelected { get => cheptelSelected; set => SetProperty(ref cheptelSelected, value, nameof(CheptelSelected)); }
        public IMvxAsyncCommand<CheptelDto> CheptelSelectedCommand => cheptelSelectedCommand ?? (cheptelSelectedCommand = new MvxAsyncCommand<CheptelDto>(onCheptelSelectedCommand));
        public string Filter
        {
            get => filter;
            set
            {
                filter = value;
                // Fewer than two non-blank characters counts as no filter, so every animal in the
                // full list is shown again.
                if (string.IsNullOrEmpty(filter) || filter.Trim().Length < 2)
                {
                    if (Animaux == null)
                    {
                        // First call after a cheptel change, when Animaux was set to null: a fresh
                        // collection is built from the full list.
                        Animaux = new ObservableRangeCollection<AnimalDto>(animauxCollection);
                        SortFunctionCheck();
                    }
                    else
                    {
                        // Only animals not yet displayed are added back, so previously filtered
                        // items return without duplicates.
                        Animaux.AddRange(animauxCollection.Where(o => !Animaux.Contains(o)));
                        SortFunctionCheck();
                    }
                    return;
                }

                // Relies on Animaux already existing, which the null-filter call in
                // onCheptelSelectedCommand provides. Example: full list A, B, C with A and B
                // matching, display A, C: C is removed, one item remains while two match, so B is
                // added and the list is sorted.
                var nbAnimalsResult = animauxCollection.Count(o => matchFilter(o, false));
                var toRemove = Animaux.Where(o => matchFilter(o, true)).ToList();
                Animaux.RemoveRange(toRemove, NotifyCollectionChangedAction.Reset);
                // When the display already holds exactly the matching animals, nothing has to be
                // added.
                if (nbAnimalsResult == Animaux.Count) return;

                var toAdd = animauxCollection.Where(o => matchFilter(o, false)).Except(Animaux).ToList();
                Animaux.AddRange(toAdd, NotifyCollectionChangedAction.Add);
                // After a narrowing filter the order is always Nom ascending, whatever sort mode
                // is stored.
                Animaux.Sort((x, y) => x.Nom.CompareTo(y.Nom));
            }
        }

        /// <summary>
        /// Which key exists decides the order: each Switch method removes the other key, so after
        /// any toggle only the last used mode is reapplied. With neither key present, the list
        /// falls back to Nom ascending.
        /// </summary>
        public void SortFunctionCheck()
        {
            if (Preferences.ContainsKey("TriAlpha")) SortAlpha();
            else if (Preferences.ContainsKey("TriNumeric")) SortNumeric();
            else Animaux.Sort((x, y) => x.Nom.CompareTo(y.Nom));
        }

        public string Libelle { get => libelle; set => SetProperty(ref libelle, value, nameof(Libelle)); }
        public bool NoAnimal { get => noAnimal; set => SetProperty(ref noAnimal, value, nameof(NoAnimal)); }
        public bool NoCheptel { get => noCheptel; set => SetProperty(ref noCheptel, value, nameof(NoCheptel)); }
        public bool SearchOnly { get => searchOnly; set => SetProperty(ref searchOnly, value, nameof(SearchOnly)); }

        public string Title { get; set; }

        public AnimalSelectionViewModel(ICheptelService cheptelService, IAnimalService animalService) : base(typeof(AnimalSelectionViewModel))
        {
            this.cheptelService = cheptelService;
            this.animalService = animalService;
            NavigationService.AfterClose += NavigationService_AfterClose;
            Context.PropertyChanged += ContextService_PropertyChanged;
        }

        public override async Task Initialize()
        {
            // While IsUsingDb is set the cheptels are not loaded; the else branch waits for the
            // database to be released.
            if (!Preferences.Get("IsUsingDb", false))
            {
                showLoading = false;
                Cheptels = await cheptelService.GetAllAsync();
                if (Cheptels != null && Cheptels.Any()) NoCheptel = false;
                else NoCheptel = true;

                NoAnimal = Context.AnimalSelected == null;

                // This also closes the dialog shown by the else branch once the DatabaseLibere
                // message has run Initialize again.
                UserDialogs.Instance.HideLoading();
                if (Preferences.ContainsKey("showErrorSynchro")) await NavigationService.Navigate<SynchronisationViewModel>();

            }
            else
            {
                showLoading = true;
                UserDialogs.Instance.ShowLoading(AppResources.Synchro_EnCours_Loading, MaskType.Black);
                eventSubscriptionSynchro?.Dispose();
                // When the message arrives, Initialize runs again; if IsUsingDb is still set, it
                // simply subscribes again.
                eventSubscriptionSynchro = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<DatabaseLibere>(async message => { await Initialize(); });
            }
        }

        /// <summary>
        /// True makes a tap on an animal close the screen and return that animal instead of opening
        /// the action sheet.
        /// </summary>
        public override void Prepare(bool searchOnly)
        {
            SearchOnly = searchOnly;
        }

        public override void ViewDisappearing()
        {
            // Stops listening for the database release while the screen is hidden.
            if (eventSubscriptionSynchro != null) eventSubscriptionSynchro.Dispose();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cleanup runs only when the view really finishes, so a view that is only being
            // recreated keeps its handlers.
            if (!viewFinishing) return;
            // Completes the navigation result with null when the screen goes away without an
            // explicit close; TrySetResult does not throw if a result was already set.
            CloseCompletionSource?.TrySetResult(null);
            NavigationService.AfterClose -= NavigationService_AfterClose;
            Context.PropertyChanged -= ContextService_PropertyChanged;
        }

        public async override void ViewAppeared()
        {
            if (showLoading)
                UserDialogs.Instance.ShowLoading(AppResources.Synchro_EnCours_Loading);
            // The flag is removed before navigating, so a notification tap opens the
            // synchronisation screen only once.
            if (Preferences.Get("ClicNotifIOS", false))
            {
                Preferences.Remove("ClicNotifIOS");
                await NavigationService.Navigate<SynchronisationViewModel>();
            }
        }

        private void ContextService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AnimalSelected")
            {
                // Keeps the empty-selection state in step when another screen changes the shared
                // selection.
                NoAnimal = Context.AnimalSelected == null;
            }
        }

        private void NavigationService_AfterClose(object sender, MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is AnimalHistoriqueViewModel)
            {
                // After the history screen closes, the IsSelected flags are matched to
                // Context.AnimalSelected again.
                setSelected();
            }
        }

        private async Task onAddCommand()
        {
            // Navigation returns null when no animal was created, in which case nothing is
            // reloaded.
            var createdAnimal = await NavigationService.Navigate<AnimalCreationViewModel, AnimalCreationViewModelParameters, IAnimalDto>(new AnimalCreationViewModelParameters() { Cheptel = cheptelSelected, IsTaureau = false });
            if (createdAnimal != null)
            {
                //Le cheptel peut mettre a jour
                await Initialize();
                // The returned IAnimalDto is cast, so this needs the creation screen to return an
                // AnimalDto.
                Context.AnimalSelected = (AnimalDto)createdAnimal;
                // The cheptel is looked up again by Id in the refreshed list, and its animals are
                // reloaded so the new one appears.
                var cheptel = Cheptels.FirstOrDefault(o => o.Id == cheptelSelected.Id);
                await onCheptelSelectedCommand(cheptel);
            }
        }

        private async Task onAnimalHistoriqueCommand(AnimalDto animal)
        {
            // A null argument keeps the current selection and opens the history of that animal.
            if (animal != null) Context.AnimalSelected = animal;
            await NavigationService.Navigate<AnimalHistoriqueViewModel, AnimalDto>(Context.AnimalSelected);
        }

        private async Task onSortAlphaCommand()
        {
            // The flag is flipped first, so SortAlpha reads the new value. Example: key absent
            // reads true, is stored as false, and the list is then ordered by Nom ascending with
            // the desc icon.
            SwitchAlpha();
            SortAlpha();
        }
        
        private void SwitchAlpha()
        {
            // Either branch also removes TriNumeric, so SortFunctionCheck later prefers the
            // alphabetical order.
            if (Preferences.Get("TriAlpha", true))
            {
                Preferences.Set("TriAlpha", false);
                Preferences.Remove("TriNumeric");
            }
            else
            {
                Preferences.Set("TriAlpha", true);
                Preferences.Remove("TriNumeric");
            }
        }

        private void SortAlpha()
        {
            
            // Stored true orders by Nom descending and shows the asc glyph; false orders ascending
            // and shows the desc glyph.
            if (modeSortAlpha)
            {
                TriIconeAlpha = "{fa-sort-alpha-asc}";
                // A new collection replaces the current one instead of being sorted in place, and
                // the extra RaisePropertyChanged notifies the bound list.
                Animaux = new ObservableRangeCollection<AnimalDto>(Animaux.OrderByDescending(a => a.Nom));
                RaisePropertyChanged(() => Animaux);
            }
            else
            {
                TriIconeAlpha = "{fa-sort-alpha-desc}";
                Animaux = new ObservableRangeCollection<AnimalDto>(Animaux.OrderBy(a => a.Nom));
                RaisePropertyChanged(() => Animaux);
            }
        }

        private async Task onSortNumericCommand()
        {
            SwitchNumeric();
            SortNumeric();
        }

        private void SwitchNumeric()
        {
            // Mirrors SwitchAlpha: it flips TriNumeric and removes TriAlpha.
            if (Preferences.Get("TriNumeric", true))
            {
                Preferences.Set("TriNumeric", false);
                Preferences.Remove("TriAlpha");
            }
            else
            {
                Preferences.Set("TriNumeric", true);
                Preferences.Remove("TriAlpha");
            }
        }

        private void SortNumeric()
        {
            if (modeSortNumeric)
            {
                TriIconeNumeric = "{fa-sort-numeric-asc}";
                // NumeroTravail is compared as a string, so the order is by characters and not by
                // number value.
                Animaux = new ObservableRangeCollection<AnimalDto>(Animaux.OrderByDescending(a => a.NumeroTravail));
                RaisePropertyChanged(() => Animaux);
            }
            else
            {
                TriIconeNumeric = "{fa-sort-numeric-desc}";
                Animaux = new ObservableRangeCollection<AnimalDto>(Animaux.OrderBy(a => a.NumeroTravail));
                RaisePropertyChanged(() => Animaux);
            }
        }

        private async Task onAnimalSelectedCommand(AnimalDto animal)
        {
            if (!SearchOnly)
            {
                // On Android the sheet items get icons and cancel is shown as the destructive
                // entry; other platforms use a plain cancel.
                var android = Context.OS == OS.Android;

                var config = new ActionSheetConfig();
                config.Add(AppResources.Selectionner, async () =>
                {
                    Context.AnimalSelected = animal;
                    // Marks the flags before closing, so the list is already right if the screen
                    // is shown again.
                    setSelected();
                    await CloseAsync();
                }, android ? "checkbox_marked_outline.png" : null);
                
                config.Add(AppResources.Historique, async () => await onAnimalHistoriqueCommand(animal), android ? "baseline_history_black_24.png" : null);
                config.Add(AppResources.Supprimer, () => supprimerAnimal(animal), android ? "baseline_delete_forever_black_24.png" : null);
                
                if (android) config.SetDestructive(AppResources.Annuler);
                else config.SetCancel(AppResources.Annuler);
                
                UserDialogs.Instance.ActionSheet(config);
            }
            else
            {
                await NavigationService.Close(this, animal);
            }
        }

        private async Task onCheptelSelectedCommand(CheptelDto cheptel)
        {
            CheptelSelected = cheptel;
            Context.CheptelAnimalSelected = cheptel;
            // Clearing Animaux makes the null-filter path below build a fresh collection from the
            // new full list.
            Animaux = null;
            // A null cheptel gives an empty list rather than a service call.
            var animals = CheptelSelected != null ? await animalService.GetAllForCheptelAsync(CheptelSelected.Id) : null;
            // The full list is ordered by Nom ascending once here; later sorts only reorder
            // Animaux.
            animauxCollection = animals != null ? new List<AnimalDto>(animals.OrderBy(o => o.Nom)) : new List<AnimalDto>();
            Filter = null;
            setSelected();
        }

        /// <summary>
        /// Sets IsSelected on each animal of the full list and on any displayed animal with the
        /// same Id. Only the one whose Id equals Context.AnimalSelected is true; all others, or
        /// every animal when nothing is selected, are false.
        /// </summary>
        private void setSelected()
        {
            if (animauxCollection != null)
            {
                foreach (var o in animauxCollection)
                {
                    if (Context.AnimalSelected != null && o.Id == Context.AnimalSelected.Id) o.IsSelected = true;
                    else o.IsSelected = false;

                    // Matched by Id, so the flag is also correct when the displayed collection
                    // holds a different instance of the same animal.
                    var animal = Animaux?.FirstOrDefault(a => a.Id == o.Id);
                    if (animal != null)
                    {
                        if (Context.AnimalSelected != null && animal.Id == Context.AnimalSelected.Id) animal.IsSelected = true;
                        else animal.IsSelected = false;
                    }
                }
            }
        }

        private void supprimerAnimal(AnimalDto animal)
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = AppResources.Animal_Suppression,
                Message = string.Format(AppResources.Animal_SuppressionConfirm, animal.Nom, animal.NumeroTravail),
                CancelText = AppResources.Annuler,
                OkText = AppResources.Supprimer,
                OnAction = async result =>
                {
                    // Runs only when the user confirms; cancelling leaves the list and the
                    // selection unchanged.
                    if (result)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.SuppressionEnCours);
                        // The shared selection is cleared before the delete, so no screen keeps
                        // pointing at the removed animal.
                        if(Context.AnimalSelected != null && Context.AnimalSelected.Id == animal.Id)
                        {
                            Context.AnimalSelected = null;
                        }
                        await animalService.DeleteAsync(animal.Id);
                        // The cheptels are reloaded and the same cheptel is found again by Id, so
                        // its animal list no longer shows the deleted one.
                        await Initialize();
                        var cheptel = Cheptels.FirstOrDefault(o => o.Id == cheptelSelected.Id);
                        await onCheptelSelectedCommand(cheptel);

                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(AppResources.Animal_SuppressionOK);
                    }
                }
            });
        }

        /// <summary>
        /// Case-insensitive substring test on NumeroTravail, Nom and NumeroOfficiel, with a missing
        /// field treated as empty. The filter is used untrimmed, so spaces count. Negate gives the
        /// non-matching animals, which Filter removes.
        /// </summary>
        private bool matchFilter(AnimalDto animal, bool negate)
        {
            var matches = (animal.NumeroTravail ?? "").ToUpper().Contains(filter.ToUpper())
                || (animal.Nom ?? "").ToUpper().Contains(filter.ToUpper())
                || (animal.NumeroOfficiel ?? "").ToUpper().Contains(filter.ToUpper());
            return negate ? !matches : matches;
        }
    }
}
