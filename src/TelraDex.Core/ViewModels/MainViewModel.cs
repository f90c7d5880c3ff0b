/*
 * Restores session state when the main screen starts: the saved login, the light-version flag and
 * the public key stored at sign-in. It also exposes the count returned by NumberAIToSend, plus
 * navigation helpers.
 */
using TelraDex.Core.Services;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        #region Members

        private readonly IIAService iaService;
        private readonly ICheptelService cheptelService;

        #endregion

        #region Getters

        public MainViewModel(IIAService iaService, ICheptelService cheptelService) : base(typeof(MainViewModel))
        {
            this.iaService = iaService;
            this.cheptelService = cheptelService;
        }

        public async Task<int> getNombreIaToSend()
        {

            return await this.iaService.NumberAIToSend();
        }

        public override async Task Initialize()
        {
            ContextService.Login = Preferences.Get("login", null);

            var cheptels = await cheptelService.GetAllAsync();
            // Light mode is forced when there is no cheptel, or only one whose Numero equals that
            // fixed value. Otherwise, including a null list, the flag saved at login is used,
            // defaulting to true.
            if(cheptels != null && (cheptels.Count == 0 || (cheptels.Count == 1 && cheptels[0].Numero == "99999999")))
            {
                ContextService.isVersionLight = true;
            }  else
            {
                ContextService.isVersionLight = Preferences.Get("isVersionLight", true);
            }

            string key = await SecureStorage.GetAsync("public_key");
            // The stored key may be wrapped in double quotes, and Trim removes them from both
            // ends; a missing key stays null.
            ContextService.PublicKey = key?.Trim('"');
        }

        /// <summary>
        /// Being async void, the method returns before navigation completes.
        /// </summary>
        public async void ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            await NavigationService.Navigate<TViewModel>();
        }

        public async void ShowViewModel<TViewModel, TParameter>(TParameter parameters) where TViewModel : IMvxViewModel<TParameter>
        {
            await NavigationService.Navigate<TViewModel, TParameter>(parameters);
        }

        #endregion
    }
}
