/*
 * Lets the user choose the app language. The list comes from ILangageService, and the saved or
 * device language is preselected. Confirming stores the code in preferences and applies it to
 * Context. It then opens the first step that is still missing: legal text, then login, otherwise
 * the main screen.
 */
using TelraDex.Common.Consts;
using TelraDex.Dto;
using TelraDex.Service.Langage;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TelraDex.Core.Services;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class LangageViewModel
        : BaseViewModel
    {
        #region Fields

        private readonly ILangageService langageService;
        private LangageDto selectedLangue;

        #endregion Fields

        #region Constructeurs

        public LangageViewModel(ILangageService langageService)
            : base(typeof(LangageViewModel))
        {
            this.langageService = langageService;
        }

        #endregion Constructeurs

        #region Proprietes

        /// <summary>
        /// Only the presence of the preference key is checked, not its value.
        /// </summary>
        public bool IsInfosLegalesDefined => Preferences.ContainsKey("infoslegales");

        public bool IsLoginDefined => Preferences.ContainsKey("login");

        public List<LangageDto> Langues { get; set; }

        /// <summary>
        /// A new command is built on every read of the property.
        /// </summary>
        public IMvxCommand OkCommand => new MvxCommand(async () => await setLangue());

        public LangageDto SelectedLangue
        {
            get => selectedLangue;
            set => SetProperty(ref selectedLangue, value);
        }

        #endregion Proprietes

        #region Methodes

        public async override Task Initialize()
        {
            this.Langues = await langageService.GetAllAsync();
            await RaisePropertyChanged(nameof(Langues));
            var currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // When no language has been saved, the device's two-letter UI language code is used,
            // for example "fr".
            var actualLanguage = Preferences.Get("langue", currentLanguage);
            // Langue enregistrée ou de l'appareil absente de la liste : la première, celle que la liste montre
            this.SelectedLangue = this.Langues.Find(o => o.Code == actualLanguage) ?? this.Langues.FirstOrDefault();
        }

        private async Task setLangue()
        {
            // The code is saved before the locale is applied, so later launches start from this
            // choice.
            Preferences.Set("langue", SelectedLangue.Code);
            Context.SetLocale(SelectedLangue.Code);

            // The checks run in order: legal text first, then login, and the main screen only when
            // both keys exist.
            if (!IsInfosLegalesDefined)
                await NavigationService.Navigate<TexteLegalViewModel>();
            else if (!IsLoginDefined)
                await NavigationService.Navigate<LoginViewModel>();
            else
                await NavigationService.Navigate<MainViewModel>();
        }

        #endregion Methodes
    }
}
