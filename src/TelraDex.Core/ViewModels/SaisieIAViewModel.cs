/*
 * Drives a form that creates or edits an IA record linking a Vache and a Taureau with a date, a
 * sexing choice, a note, a comment and a state. Prepare loads the sexing list, then either fills
 * defaults for a new record or loads the passed IA, resolving its animal, its Taureau and any
 * error label, and ends by registering required checks on TaureauSelected and Vache. Typing in
 * CurrentTaureauTextHint rebuilds TaureauxSuggestions, with entries from taureauCheptelService
 * first, flagged IsFromFavoris, and other matches after them. Picking a suggestion sets
 * TaureauSelected and the Taureau display text. Saving validates the form and skips the write for
 * an already validated or unchanged record. Otherwise it builds an IADto, saves it, publishes the
 * count still to send and closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraDex.Common.Exceptions;
using TelraDex.Core.Services;
using TelraDex.Core.Validator;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Animal;
using TelraDex.Service.IA;
using TelraDex.Service.RefEtatNotif;
using TelraDex.Service.RefLibelleErreurNotif;
using TelraDex.Service.RefSexage;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using TelraDex.Core.Validator.Rules;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class SaisieIAViewModel : BaseViewModel<SaisieIAViewModelParameters>
    {
        private readonly IRefEtatNotifService etatNotifService;
        private readonly IRefLibelleErreurNotifService refLibelleErreurNotifService;
        private readonly IIAService iaService;
        private readonly IMvxNavigationService navigationService;
        private readonly IRefSexageService sexageService;
        private readonly IAnimalService animalService;
        private readonly ITaureauService taureauService;
        private readonly ITaureauCheptelService taureauCheptelService;
        private readonly IMvxMessenger messenger;

        private string vacheLibelle;
        private CheptelDto cheptel;
        private string commentaire;
        private string currentTaureauTextHint;
        private DateTime date;
        private RefEtatNotifDto etat;
        private string id;
        private bool isModif;
        private float note;
        private MvxCommand saisieIASaveCommand;
        private List<RefSexageDto> sexages;
        private RefSexageDto sexageSelected;
        private MvxCommand showDatePicker;
        private bool showTaureauSearch;
        private MvxCommand showTaureauSearchCommand;
        private string taureau;
        private MvxAsyncCommand taureauAddCommand;
        private object taureauSelected;
        private AnimalDto vache;
        private MvxAsyncCommand vacheSearchCommand;
        private RefErreurNotifDto erreur;
        private RefLibelleErreurNotifDto erreurLibelle;
        private bool showErreur;
        /// <summary>
        /// Holds the taureauCheptelService matches for the last hint of three or more trimmed
        /// characters, and is overwritten on each such search.
        /// </summary>
        public List<TaureauCheptelDto> listFav;
        /// <summary>
        /// Starts non-null, and the getter recreates it if it was set to null, so readers never get
        /// null.
        /// </summary>
        private List<TaureauDto> taureauxSuggestions = new List<TaureauDto>();

        public bool ShowErreur
        {
            get => showErreur;
            set => SetProperty(ref showErreur, value);
        }

        public RefErreurNotifDto Erreur
        {
            get => erreur;
            set => SetProperty(ref erreur, value);
        }

        public RefLibelleErreurNotifDto ErreurLibelle
        {
            get => erreurLibelle;
            set => SetProperty(ref erreurLibelle, value);
        }

        public string Commentaire
        {
            get => commentaire;
            set => SetProperty(ref commentaire, value);
        }

        public string VacheLibelle
        {
            get => vacheLibelle;
            set => SetProperty(ref vacheLibelle, value);
        }

        /// <summary>
        /// The setter searches synchronously and raises no change for the hint itself. For example,
        /// "ab" or " ab " trims to two characters, so the list is emptied and no service is called;
        /// "abc" queries both services with the untrimmed text.
        /// </summary>
        public string CurrentTaureauTextHint
        {
            get => currentTaureauTextHint;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    currentTaureauTextHint = null;
                    setTaureauxSuggestionsEmpty();

                    return;
                }

                currentTaureauTextHint = value;
                if (currentTaureauTextHint.Trim().Length < 3)
                {
                    setTaureauxSuggestionsEmpty();
                    return;
                }

                listFav = taureauCheptelService.GetTaureaux(currentTaureauTextHint);

                var taureaux = taureauService.GetTaureaux(currentTaureauTextHint);
                if (listFav.Any())
                {
                    // Marks the Taureau objects held by the favourite entries, so any view showing
                    // the suggestions can tell them apart from plain matches.
                    listFav.ForEach(o => { o.Taureau.IsFromFavoris = true; });
                    TaureauxSuggestions = listFav.Select(o => o.Taureau).ToList();
                    // Favourites come first; the other matches are appended without the ones
                    // sharing an Id with a favourite, onto the list instance just assigned.
                    if (taureaux.Any()) //si il y a des taureaux
                    {
                        taureaux = deleteTaureauxFavsFromListTaureaux(TaureauxSuggestions, taureaux);
                        TaureauxSuggestions.AddRange(taureaux);
                    }
                }
                else
                {
                    // With no favourites, the plain matches become the suggestions, or the list is
                    // emptied when there are none.
                    if (taureaux.Any()) //si il y a des taureaux
                    {
                        TaureauxSuggestions = taureaux;
                        return;
                    }

                    setTaureauxSuggestionsEmpty();
                }
            }
        }

        /// <summary>
        /// Removes in place from taureaux, for each favourite, the first entry with the same Id,
        /// and returns that same list. For example, favourite Ids {1, 2} and taureaux Ids {2, 3}
        /// leave {3}.
        /// </summary>
        private List<TaureauDto> deleteTaureauxFavsFromListTaureaux(List<TaureauDto> favs, List<TaureauDto> taureaux)
        {
            //delete doublon
            var taureauxToRemove = new List<TaureauDto>();
            foreach (var fav in favs)
            {
                var o = taureaux.FirstOrDefault(t => t.Id == fav.Id);
                if (o != null)
                {
                    taureauxToRemove.Add(o);
                }
            }

            taureaux.RemoveAll(o => taureauxToRemove.Contains(o));
            return taureaux;
        }

        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        public RefEtatNotifDto Etat
        {
            get => etat;
            set => SetProperty(ref etat, value);
        }

        public bool IsModif
        {
            get => isModif;
            set => SetProperty(ref isModif, value);
        }

        public float Note
        {
            get => note;

            set => SetProperty(ref note, value);
        }

        /// <summary>
        /// Created once on first read; the command runs onSaisieIASaveCommand.
        /// </summary>
        public MvxCommand SaisieIASaveCommand =>
            saisieIASaveCommand ?? (saisieIASaveCommand = new MvxCommand(async () => await onSaisieIASaveCommand()));

        public List<RefSexageDto> Sexages
        {
            get => sexages;
            set => SetProperty(ref sexages, value);
        }

        public RefSexageDto SexageSelected
        {
            get => sexageSelected;
            set => SetProperty(ref sexageSelected, value);
        }

        public MvxCommand ShowDatePicker =>
            showDatePicker ?? (showDatePicker = new MvxCommand(onShowDatePicker));

        public bool ShowTaureauSearch
        {
            get => showTaureauSearch;
            set => SetProperty(ref showTaureauSearch, value);
        }

        /// <summary>
        /// ShowTaureauSearch is set back to false whenever TaureauSelected is assigned.
        /// </summary>
        public MvxCommand ShowTaureauSearchCommand
        {
            get
            {
                //appliquée sur le click du btn recherche car texte suggestion disparait si btn supp
                return showTaureauSearchCommand ?? (showTaureauSearchCommand = new MvxCommand(() =>
                {
                    ShowTaureauSearch = true;
                }));
            }
        }

        public string Taureau
        {
            get => taureau;

            set => SetProperty(ref taureau, value);
        }

        public MvxAsyncCommand TaureauAddCommand =>
            taureauAddCommand ?? (taureauAddCommand = new MvxAsyncCommand(onTaureauAddCommand));

        /// <summary>
        /// Receives the errors of the required check on TaureauSelected, wired through
        /// WithErrorProperty in Prepare.
        /// </summary>
        public IValidationErrors TaureauErrors { get; set; }

        /// <summary>
        /// The setter casts the value to TaureauDto, so it must be a TaureauDto or null, and it
        /// also hides the search. For example, Race "X", Nom "Y", NumeroOfficiel "12" gives "X - Y
        /// / 12"; null gives an empty string.
        /// </summary>
        public object TaureauSelected
        {
            get => taureauSelected;
            set
            {
                SetProperty(ref taureauSelected, value);
                var t = ((TaureauDto) taureauSelected);
                Taureau = t != null ? t.Race + " - " + t.Nom + " / " + t.NumeroOfficiel : string.Empty;
                ShowTaureauSearch = false;
            }
        }

        public List<TaureauDto> TaureauxSuggestions
        {
            get => taureauxSuggestions ?? (taureauxSuggestions = new List<TaureauDto>());
            set => SetProperty(ref taureauxSuggestions, value);
        }

        /// <summary>
        /// VacheLibelle is only rebuilt for a non-null value, so setting null keeps the previous
        /// label. With an empty Race the label is just "Nom / NumeroOfficiel".
        /// </summary>
        public AnimalDto Vache
        {
            get => vache;
            set
            {
                SetProperty(ref vache, value);
                if (vache != null)
                {
                    VacheLibelle = string.IsNullOrEmpty(vache.Race)
                        ? vache.Nom + " / " + vache.NumeroOfficiel
                        : vache.Race + " - " + vache.Nom + " / " + vache.NumeroOfficiel;
                }
            }
        }

        public MvxAsyncCommand VacheSearchCommand =>
            vacheSearchCommand ?? (vacheSearchCommand = new MvxAsyncCommand(onVacheSearchCommand));

        /// <summary>
        /// The messenger is resolved from the IoC container here, not passed in like the other
        /// services.
        /// </summary>
        public SaisieIAViewModel(IAnimalService animalService, ITaureauService taureauService,
            ITaureauCheptelService taureauCheptelService, IIAService iaService, IRefSexageService sexageService,
            IRefEtatNotifService etatNotifService, IRefLibelleErreurNotifService refLibelleErreurNotifService,
            IMvxNavigationService navigationService)
            : base(typeof(SaisieIAViewModel))
        {
            this.animalService = animalService;
            this.taureauService = taureauService;
            this.taureauCheptelService = taureauCheptelService;
            this.iaService = iaService;
            this.sexageService = sexageService;
            this.etatNotifService = etatNotifService;
            this.refLibelleErreurNotifService = refLibelleErreurNotifService;
            this.navigationService = navigationService;
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }

        /// <summary>
        /// Asks for confirmation first; cancelling does nothing. On Oui, it deletes by id, which
        /// only Prepare sets, and only for an existing record. It then shows a toast and waits 300
        /// ms before closing the view. Any exception from these steps shows the generic deletion
        /// error alert and leaves the view open.
        /// </summary>
        public void Delete()
        {
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = AppResources.SaisieIA_SuppressionQuestion,
                OkText = AppResources.Oui,
                CancelText = AppResources.Non,
                OnAction = async (result) =>
                {
                    if (result)
                    {
                        try
                        {
                            await iaService.DeleteAsync(id);

                            UserDialogs.Instance.Toast(new ToastConfig(AppResources.SaisieIA_Supprime)
                            {
                                Position = ToastPosition.Bottom
                            });
                            await Task.Delay(300);
                            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
                        }
                        catch
                        {
                            UserDialogs.Instance.Alert(AppResources.SaisieIA_SuppressionErreur);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Loads the EN_Ignore state from the service. On save, an edited record in this state
        /// keeps EN_Ignore instead of becoming EN_Renvoyer.
        /// </summary>
        public void IgnoreError()
        {
            Etat = etatNotifService.Get("EN_Ignore");
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await, and the rest of the
        /// setup, validation registration included, finishes later.
        /// </summary>
        public override async void Prepare(SaisieIAViewModelParameters parameters)
        {
            Sexages = await sexageService.GetSexagesAsync();

            cheptel = parameters?.Cheptel;

            if (parameters?.IA == null)
            {
                // New record: sexing defaults to NonSexe, the date to now and the Vache to the
                // context's selected animal. The state is built locally with only a Code, the one
                // field that save reads.
                SexageSelected = Sexages.Find(o => o.Code == "NonSexe");
                IsModif = false;
                Date = DateTime.Now;
                Vache = Context.AnimalSelected;
                Etat = new RefEtatNotifDto { Code = "EN_EnAttente" };
            }
            else
            {
                // Edit mode: keeps the id so that Delete and the save comparison can use it.
                IsModif = true;
                id = parameters.IA.Id;
                Date = parameters.IA.DateIA;

                // Vache retirée du téléphone depuis : l'IA garde la sienne
                Vache = await animalService.GetAsync(parameters.IA.CodePaysAnimal, parameters.IA.NumeroOfficielAnimal)
                    ?? new AnimalDto { Pays = new PaysDto { Code = parameters.IA.CodePaysAnimal }, NumeroOfficiel = parameters.IA.NumeroOfficielAnimal,
                        Nom = parameters.IA.NomAnimal, NumeroTravail = parameters.IA.NumeroTravailAnimal };

                // If no Taureau matches, this stays null, the text is empty and the required check
                // fails until one is chosen.
                TaureauSelected = await taureauService.GetTaureauByCodePaysAndNumeroAsync(
                    parameters.IA.CodePaysTaureau, parameters.IA.NumeroOfficielTaureau);
                var taureau = (TaureauDto) TaureauSelected;
                Taureau = taureau != null ? taureau.Race + " - " + taureau.Nom + " / " + taureau.NumeroOfficiel : string.Empty;

                // Find gives null when the stored sexing code is not in the loaded list.
                SexageSelected = Sexages.Find(o => o.Code == parameters.IA.CodeSexage);
                Commentaire = parameters.IA.Commentaire;
                Note = parameters.IA.Note;

                Etat = parameters.IA.Etat;
                Erreur = parameters.IA.Erreur;
                if (Erreur != null)
                {
                    // Uses the saved "langue" preference, falling back to the two-letter UI
                    // language, such as "fr".
                    var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    var langue = Preferences.Get("langue", lang);

                    ErreurLibelle = await refLibelleErreurNotifService.GetAsync(Erreur, langue);

                    // The error panel is shown only when a label was found for that language.
                    ShowErreur = ErreurLibelle != null;
                }
            }

            // Registered after the fields are filled, so the checks apply to the loaded values
            // once save calls EnableValidation and reads HasError.
            AddValidationFor(() => TaureauSelected).WithErrorProperty(() => TaureauErrors).Required();
            AddValidationFor(() => Vache).Required(); // aucune vache choisie avant la saisie

            SaveValidationState();
        }

        /// <summary>
        /// Flow: validate, decide whether a write is needed, then save and close, or just close.
        /// </summary>
        private async Task onSaisieIASaveCommand()
        {
            EnableValidation();

            if (!HasError)
            {
                var canContinue = true;

                if (IsModif)
                {
                    // Re-reads the stored record so the form is compared with what is persisted,
                    // not with the navigation parameter.
                    var ia = await iaService.GetAsync(id);

                    if (ia != null)
                    {
                        // A record already in EN_Valide is never rewritten; the view just closes.
                        if (ia.CodeEtat == "EN_Valide")
                        {
                            canContinue = false;
                        }
                        else
                        {
                            // si la valeur n'a pas été changée
                            if (TaureauSelected is TaureauDto taureauDto &&
                                ia.Note == Convert.ToInt32(Note) &&
                                ia.CodePaysTaureau == taureauDto.Pays.Code &&
                                ia.NumeroOfficielTaureau == taureauDto.NumeroOfficiel &&
                                ia.NomTaureau == taureauDto.Nom &&
                                ia.CodeSexage == SexageSelected.Code &&
                                ia.CodeEtat == Etat.Code &&
                                ia.DateIA.Date == Date.Date &&
                                ia.Commentaire == Commentaire &&
                                ia.CodePaysAnimal == Vache.Pays.Code &&
                                ia.NumeroOfficielAnimal == Vache.NumeroOfficiel)
                            {
                                canContinue = false;
                            }
                        }
                    }
                }

                // True for a new record, for changed edits and when the stored record is not
                // found. CodeEtat cases: EN_EnAttente stays EN_EnAttente; a new record keeps any
                // other state; an edit keeps EN_Ignore; an edit in any other state becomes
                // EN_Renvoyer. Convert.ToInt32 rounds the note half to even, so 2.5 gives 2 and
                // 3.5 gives 4.
                if (canContinue)
                {

                    // on crée l'ia à enregistrer
                    var ia = new IADto
                    {
                        Id = id,
                        CodePaysAnimal = Vache.Pays.Code,
                        NumeroOfficielAnimal = vache.NumeroOfficiel,
                        NomAnimal = vache.Nom,
                        NumeroTravailAnimal = vache.NumeroTravail,
                        CheptelId = cheptel.Id,
                        CodeEtat = Etat.Code != "EN_EnAttente" ? IsModif && Etat.Code != "EN_Ignore" ? "EN_Renvoyer" : Etat.Code : "EN_EnAttente",
                        CodeSexage = SexageSelected.Code,
                        DateIA = Date,
                        DateMaj = DateTime.Now,
                        Commentaire = Commentaire,
                        Note = Convert.ToInt32(Note)
                    };


                    // on essaye d'affecter les vraies valeurs de retour
                    if (TaureauSelected is TaureauDto taureau)
                    {
                        // The Taureau fields are filled only when a TaureauDto is selected;
                        // validation requires one before this point.
                        ia.CodePaysTaureau = taureau.Pays.Code;
                        ia.NumeroOfficielTaureau = taureau.NumeroOfficiel;
                        ia.NomTaureau = taureau.Nom;
                    }

                    try
                    {
                        await iaService.SaveAsync(ia);

                        // Tells messenger subscribers, under the "IA" tag, how many records are
                        // still to send after this save.
                        messenger.Publish(new MessageNotif(this, await iaService.NumberAIToSend(), "IA"));

                        // Closes only after a successful save; on either exception below the form
                        // stays open for correction.
                        await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);

                    }
                    catch (MetierException ex)
                    {
                        // Business errors show their message as is and log the IADto that was
                        // refused.
                        Log.Error(ex, "{0}", ia);
                        UserDialogs.Instance.Alert(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure shows the message together with its stack trace.
                        Log.Error(ex, AppResources.ErreurInterne);
                        UserDialogs.Instance.Alert(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else
                {
                    await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
                }
            }
            else
            {
                // Reached when a required field, the Taureau or the Vache, is missing.
                UserDialogs.Instance.Alert(AppResources.AnimalCreation_CorrigerErreurs);
            }
        }
        /// <summary>
        /// Opens on the current Date; cancelling leaves Date unchanged through SetDate.
        /// </summary>
        private void onShowDatePicker()
        {
            UserDialogs.Instance.DatePrompt(new DatePromptConfig
            {
                OnAction = SetDate,
                IsCancellable = true,
                CancelText = AppResources.Annuler,
                OkText = AppResources.Ok,
                SelectedDate = Date
            });
        }

        /// <summary>
        /// Opens the animal creation screen in Taureau mode for this cheptel; a returned animal is
        /// cast to TaureauDto and selected, and backing out returns null.
        /// </summary>
        private async Task onTaureauAddCommand()
        {
            var animalDto = await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
                .Navigate<AnimalCreationViewModel, AnimalCreationViewModelParameters, IAnimalDto>(
                    new AnimalCreationViewModelParameters {Cheptel = cheptel, IsTaureau = true});

            if (animalDto != null)
            {
                TaureauSelected = (TaureauDto) animalDto;
            }
        }

        /// <summary>
        /// Opens animal selection with true as its parameter; a null result, from backing out,
        /// keeps the current Vache.
        /// </summary>
        private async Task onVacheSearchCommand()
        {
            var result = await navigationService
                .Navigate<AnimalSelectionViewModel, bool, AnimalDto>(true);

            if (result != null)
            {
                Vache = result;
            }
        }

        private void SetDate(DatePromptResult result)
        {
            if (result.Ok)
            {
                Date = result.SelectedDate;
            }
        }

        /// <summary>
        /// Assigns a new list instead of clearing the current one, so SetProperty sees a different
        /// reference and raises the change.
        /// </summary>
        private void setTaureauxSuggestionsEmpty()
        {
            TaureauxSuggestions = new List<TaureauDto>();
        }
    }
}
