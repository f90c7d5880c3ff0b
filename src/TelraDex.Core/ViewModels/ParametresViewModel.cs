/*
 * Backs the settings page. It loads the available languages when the page is initialized and
 * stores the other options in Xamarin.Essentials Preferences. Choosing a different language saves
 * its code, sets the locale and restarts the app. The remaining members open the advanced
 * settings, Wi-Fi scan and synchronisation pages, or the account login page in the system browser.
 */
using System;
using MvvmCross.Commands;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TelraDex.Core.Services;
using TelraDex.Dto;
using TelraDex.Service.Langage;

using TelraDex.Service;

namespace TelraDex.Core.ViewModels
{
    public class ParametresViewModel : BaseViewModel
    {

        private readonly ILangageService langageService;

        public List<LangageDto> Langues { get; set; }

        public ParametresViewModel(ILangageService langageService) : base(typeof(ParametresViewModel))
        {
            this.langageService = langageService;
        }


        public override async Task Initialize()
        {
            Langues = await langageService.GetAllAsync();
            // La vue peut être liée avant la fin du chargement
            await RaisePropertyChanged(nameof(Langues));
            // SelectedLangue depends on Langues, so it has to be raised again after the list is
            // loaded, or the picker stays empty.
            await RaisePropertyChanged(nameof(SelectedLangue));
        }

        /// <summary>
        /// Read-only here, and false when the "Show_Param_Avance" preference has never been set.
        /// </summary>
        public bool ShowAdvancedParameters{
            get{
                return Preferences.Get("Show_Param_Avance",false);
            }
        }

        // La langue choisie est appliquée au redémarrage, qui ramène sur les paramètres
        public LangageDto SelectedLangue{
            // Matches the saved "langue" code, falling back to the device UI language, for example
            // "fr", against the loaded list; the result is null until Initialize has filled
            // Langues or when no entry matches.
            get{
                return Langues?.Find(o => o.Code == Preferences.Get("langue", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
            }
            set{
                // Choosing the entry that is already selected does nothing, so rebinding the
                // picker does not restart the app.
                if (value == null || value == SelectedLangue)
                    return;
                Preferences.Set("langue", value.Code);
                Context.SetLocale(value.Code);
                Context.RestartApp();
            }
        }

        /// <summary>
        /// Stored as the text "true" or "false" with "true" as the default, so a right-handed
        /// layout is used until the user changes it.
        /// </summary>
        public bool Droitier{
            get{
                return bool.Parse(Preferences.Get("droitier", "true"));
            }
            set{
                Preferences.Set("droitier", value ? "true" : "false");
                // Gaucher is the inverse of this value, so both properties are raised whichever
                // one was set.
                RaisePropertyChanged(nameof(Droitier));
                RaisePropertyChanged(nameof(Gaucher));
            }
        }

        public bool Gaucher{
            get => !Droitier;
            set => Droitier = !value;
        }

        /// <summary>
        /// These permission flags default to true when they have never been saved.
        /// </summary>
        public bool AuthSendNotifs{
            get => Preferences.Get("auth_send_notifs", true);
            set => Preferences.Set("auth_send_notifs", value);
        }

        public bool AuthSaveMedias{
            get => Preferences.Get("auth_save_medias", true);
            set => Preferences.Set("auth_save_medias", value);
        }

        public bool AuthRecupererIAExternes{
            get => Preferences.Get("auth_recuperer_IA_externes", true);
            set => Preferences.Set("auth_recuperer_IA_externes", value);
        }

        #region Commands

        public async Task MajInfosAsync() => await Browser.OpenAsync(Context.MyTelraDexLoginUrl, BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// Each read of these properties creates a new command.
        /// </summary>
        public IMvxAsyncCommand AdvancedCommand => new MvxAsyncCommand(onAdvancedCommand);
        private async Task onAdvancedCommand() => await NavigationService.Navigate<ParametresAvancesViewModel>();

        public IMvxAsyncCommand WifiScanCommand => new MvxAsyncCommand(onWifiScanCommand);
        private async Task onWifiScanCommand() => await NavigationService.Navigate<WifiScanViewModel>();

        public IMvxAsyncCommand SynchronisationCommand => new MvxAsyncCommand(onSynchronisationCommand);
        private async Task onSynchronisationCommand() => await NavigationService.Navigate<SynchronisationViewModel>();


        #endregion
    }
}
