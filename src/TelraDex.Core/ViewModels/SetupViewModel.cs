/*
 * Chooses the startup screen from which of three preference keys exist: langue, infoslegales and
 * login. It goes to the main view only when all three are present, else to the first missing step.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class SetupViewModel :  MvxViewModel
    {
        /// <summary>
        /// Only presence is checked; the stored values are not read here.
        /// </summary>
        public bool IsLanguageDefined
        {
            get
            {
                return Preferences.ContainsKey("langue");
            }
        }

        public bool IsLoginDefined
        {
            get
            {
                return Preferences.ContainsKey("login");
            }
        }

        public bool IsInfosLegalesDefined
        {
            get
            {
                return Preferences.ContainsKey("infoslegales");
            }
        }

        public bool ContinueToMainVM 
        {
            get 
            {
                return IsLanguageDefined && IsInfosLegalesDefined && IsLoginDefined;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: language, then legal text, then login. For example, with
        /// langue set but infoslegales and login missing, only TexteLegalViewModel opens. Each call
        /// navigates at most once.
        /// </summary>
        public async Task NavigateToRightView() {
            var navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            if(ContinueToMainVM) { 
                await navigationService.Navigate<MainViewModel>();
            }
            else if (! IsLanguageDefined) {
                await navigationService.Navigate<LangageViewModel>();
            }
            else if (! IsInfosLegalesDefined) {
                await navigationService.Navigate<TexteLegalViewModel>();
            }
            else if (! IsLoginDefined) {
                await navigationService.Navigate<LoginViewModel>();
            }
        }
    }
}
