/*
 * Shows an animal's insemination history and media count. Prepare stores the animal, then
 * Initialize fetches its IAs and counts its media. The IAs after the last calving date feed a
 * one-line summary of the latest one. Selecting an IA opens the IA entry screen, and the media
 * command opens the gallery. A handler on the navigation service's AfterClose event reloads the
 * matching data when either screen closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TelraDex.Common;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.IA;
using TelraDex.Service.Media;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmHelpers;

namespace TelraDex.Core.ViewModels
{
    public class AnimalHistoriqueViewModel : BaseViewModel<AnimalDto>
    {
        private readonly IIAService iaService;

        private readonly IMediaService mediaService;

        private readonly IMvxNavigationService navigationService;

        private ObservableRangeCollection<IADto> ias;

        private MvxAsyncCommand<IADto> iaSelectedCommand;

        public string MediasConnus
        {
            get => mediasConnus;
            set
            {
                SetProperty(ref mediasConnus, value);
            }
        }

        private MvxAsyncCommand mediaCommand;

        private string mediasConnus;

        private IADto lastIa;

        private List<IADto> iaSinceVelage;

        private bool showLastIA;

        private string infoDerniereIA;

        public string InfoDerniereIA
        {
            get => infoDerniereIA;
            set
            {
                infoDerniereIA = value;
                RaisePropertyChanged(() => InfoDerniereIA);
            }
        }

        public List<IADto> IaSinceVelage
        {
            get => iaSinceVelage;
            set
            {
                iaSinceVelage = value;
                RaisePropertyChanged(() => IaSinceVelage);
            }
        }

        public bool ShowLastIA
        {
            get => showLastIA;
            set
            {
                showLastIA = value;
                RaisePropertyChanged(() => ShowLastIA);
            }
        }


        public AnimalDto AnimalHistorique { get; set; }

        public ObservableRangeCollection<IADto> IAs
        {
            get => ias;
            set => SetProperty(ref ias, value);
        }

        public IADto LastIa
        {
            get => lastIa;
            set
            {
                lastIa = value;
                RaisePropertyChanged(() => LastIa);
            }
        }

        public MvxAsyncCommand<IADto> IASelectedCommand => iaSelectedCommand ?? (iaSelectedCommand = new MvxAsyncCommand<IADto>(onIASelectedCommand));

        public MvxAsyncCommand MediaCommand => mediaCommand ?? (mediaCommand = new MvxAsyncCommand(onMediaCommand));
        

        public async Task Close()
        {
            await navigationService.Close(this);
        }

        private async Task onMediaCommand()
        {
            await navigationService.Navigate<GalerieViewModel, string>(AnimalHistorique.NumeroOfficiel);
        }

        public AnimalHistoriqueViewModel(IIAService iaService, IMediaService mediaService, IMvxNavigationService navigationService) : base(typeof(AnimalHistoriqueViewModel))
        {
            this.iaService = iaService;
            this.mediaService = mediaService;
            this.navigationService = navigationService;
            this.navigationService.AfterClose += NavigationService_AfterClose;
        }

        /// <summary>
        /// Relies on Prepare having set AnimalHistorique first; media are counted only after the
        /// IAs have loaded.
        /// </summary>
        public override async Task Initialize()
        {
            await loadIAs();
            loadMedias();
        }
        public override void Prepare(AnimalDto animal)
        {
            AnimalHistorique = animal;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // The handler stays subscribed when the view is only recreated, so refreshes still
            // arrive after screens close.
            if (viewFinishing)
                navigationService.AfterClose -= NavigationService_AfterClose;
        }

        private async Task loadIAs()
        {
            List<IADto> listIAs = await iaService.GetIAsVacheAsync(AnimalHistorique.Pays.Code, AnimalHistorique.NumeroOfficiel);
            IAs = new ObservableRangeCollection<IADto>(listIAs);
            // The since-calving data is rebuilt from the freshly fetched list on every reload.
            loadIaSinceVelage(listIAs);
        }

        private void loadIaSinceVelage(List<IADto> listIAs)
        {
            // La date est écrite avec le séparateur de la langue choisie : "/" ou "." (allemand)
            Regex regexDate = new Regex(@"(\d+)[\/.](\d+)[\/.](\d+)");
            // Group 0 is the whole first date-like match, so any surrounding text is dropped; if
            // none is found, the parse below fails.
            string stringDate = regexDate.Match(AnimalHistorique.DateDernierVelage).Groups[0].Value;
            DateTime dateVelage;
            try
            {
                // With a null provider, the '/' in the format stands for the current culture's
                // date separator, and the day is read before the month.
                dateVelage = DateTime.ParseExact(stringDate, "dd/MM/yyyy", null);
            }
            catch (Exception)
            {
                // Falling back to the minimum date keeps every IA in the filter below but prevents
                // the summary from being filled.
                dateVelage = default(DateTime);
            }

            // Only IAs strictly after calving are kept, sorted oldest first, so the last element
            // is the latest.
            IaSinceVelage = listIAs.Where(ia => ia.DateIA > dateVelage).OrderBy(o => o.DateIA).ToList();

            if (IaSinceVelage.Count > 0 && dateVelage != default(DateTime))
            {
                ShowLastIA = true;
                LastIa = IaSinceVelage[IaSinceVelage.Count - 1];
                // Example: with two IAs since calving, the latest 45 days after it, this gives its
                // short date, "IA 2", "45" with the day abbreviation, and the bull's name, joined
                // by double spaces.
                InfoDerniereIA = LastIa.DateIA.ToShortDateString() + "  IA " + IaSinceVelage.Count + "  " + calculNombreJours(dateVelage, LastIa.DateIA) + "  " + LastIa.NomTaureau;
            }
        }
        private string calculNombreJours(DateTime velage, DateTime ia)
        {
            // Rounds the day difference to a whole number (44.6 gives 45; Math.Round rounds halves
            // to even, so 44.5 gives 44) and appends the localized abbreviation.
            return Math.Round((ia - velage).TotalDays).ToString() + AppResources.Nb_jours_abrev;
        }

        private void loadMedias()
        {
            // Media are counted by the animal's Id, while the gallery is opened with its official
            // number.
            int nbMedias = mediaService.GetNbMedias(AnimalHistorique.Id);
            MediasConnus = string.Format(AppResources.FicVache_Media, nbMedias);
            if (Context.OS == TelraDex.Core.Enums.OS.Android)
            {
                // Adds an icon token to the text on Android only.
                MediasConnus += " {md-search}";
            }
        }

        /// <summary>
        /// Refreshes only what the closed screen could have changed: the IA list after the entry
        /// screen, the media count after the gallery.
        /// </summary>
        private async void NavigationService_AfterClose(object sender, IMvxNavigateEventArgs e)
        {
            if (e.ViewModel is SaisieIAViewModel)
            {
                await loadIAs();
            }
            if (e.ViewModel is GalerieViewModel)
            {
                loadMedias();
            }
        }

        private async Task onIASelectedCommand(IADto ia)
        {
            // Passes both the herd and the IA so the entry screen opens on the selected
            // insemination.
            await navigationService.Navigate<SaisieIAViewModel, SaisieIAViewModelParameters>(new SaisieIAViewModelParameters { Cheptel = ia.Cheptel, IA = ia });
        }
    }
}
