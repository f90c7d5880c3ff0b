/*
 * Shows the legal text screen and, once the user has ticked acceptance, records it in preferences
 * and navigates to login or to the main screen depending on whether a login is stored.
 */
using Acr.UserDialogs;
using TelraDex.Resources;
using MvvmCross.Commands;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class TexteLegalViewModel : BaseViewModel
    {
        public TexteLegalViewModel() : base(typeof(TexteLegalViewModel))
        {
        }

        bool accepted;
        public bool Accepted
        {
            get { return accepted; }
            set { SetProperty(ref accepted, value); }
        }

        public bool IsLoginDefined
        {
            get
            {
                return Preferences.ContainsKey("login");
            }
        }

        /// <summary>
        /// The expression body builds a new command on every read.
        /// </summary>
        public IMvxAsyncCommand OkCommand => new MvxAsyncCommand(navigate);

        private async Task navigate()
        {
            if (Accepted)
            {
                // Acceptance is recorded before navigation; without it, only a toast is shown and
                // nothing is stored.
                Preferences.Set("infoslegales", true);
                if (!IsLoginDefined)
                {
                    await NavigationService.Navigate<LoginViewModel>();
                }
                else
                {
                    await NavigationService.Navigate<MainViewModel>();
                }
            }
            else
            {
                UserDialogs.Instance.Toast(AppResources.Txtlg_Erreur);
            }
        }
    }
}
