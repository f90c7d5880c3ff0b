using System;
using MvvmCross.Commands;
using Xamarin.Essentials;
using System.Collections.Generic;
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
        }

        public bool ShowAdvancedParameters{
            get{
                return Preferences.Get("Show_Param_Avance",false);
            }
        }

        #region Commands

        public async Task MajInfosAsync() => await Browser.OpenAsync(Context.MyTelraDexLoginUrl, BrowserLaunchMode.SystemPreferred);

        public IMvxAsyncCommand AdvancedCommand => new MvxAsyncCommand(onAdvancedCommand);
        private async Task onAdvancedCommand() => await NavigationService.Navigate<ParametresAvancesViewModel>();


        #endregion
    }
}
