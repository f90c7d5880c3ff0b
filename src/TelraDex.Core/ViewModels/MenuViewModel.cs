/*
 * Builds the side menu as a list of entries, each with an icon, a label and an async action, and
 * runs the action of the entry the view selects through one shared command. The entry set depends
 * on ContextService.isVersionLight: six entries normally, three in the light version. Each action
 * navigates to one view model through NavigationService. The constructor subscribes to
 * ActualisationMessage so that a message typed "Menu" makes the view re-read MenuItems and rebuild
 * the menu.
 */
using TelraDex.Core.Models;
using TelraDex.Core.Services;
using TelraDex.Resources;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace TelraDex.Core.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on first read of ItemMenuSelectedCommand and reused after that, so every binding
        /// shares one command instance.
        /// </summary>
        MvxAsyncCommand<ItemMenuModel> itemMenuSelectedCommand;

        public MvxAsyncCommand<ItemMenuModel> ItemMenuSelectedCommand
        {
            // The command parameter is the tapped entry, and the command awaits that entry's own
            // action, so adding a menu entry needs no new command here.
            get => itemMenuSelectedCommand ?? (itemMenuSelectedCommand =
                  new MvxAsyncCommand<ItemMenuModel>(async (ItemMenuModel i) =>
                  {
                      await i.Command();

                  }));
        }

        public List<ItemMenuModel> MenuItems
        {
            get
            {
                // The light version drops the cow list, the insemination list and the bull sync
                // entries, keeping only gallery, settings and about.
                if (!ContextService.isVersionLight)
                {
                    // A fresh list is built on every read, so raising PropertyChanged for
                    // MenuItems is enough to make the view show the entry set for the current
                    // isVersionLight value.
                    return new List<ItemMenuModel>
                    {
                        new ItemMenuModel
                        {
                            Icon = "eb-vache",
                            Label = AppResources.Selvache_Titre,
                            Command = onShowListeFemellesCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "md-photo-library",
                            Label = AppResources.Galerie_Titre,
                            Command = onShowBiblitohequeCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "eb-ia",
                            Label = AppResources.ListeIA_Titre,
                            Command = onShowDeclarationIaCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "eb-vache",
                            Label = AppResources.Synchro_Taureaux,
                            Command = onShowTaureauxCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "md-settings",
                            Label = AppResources.Parametres_Titre,
                            Command = onShowParametresCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "md-help",
                            Label = AppResources.About_Titre,
                            Command = onShowAboutCommand
                        }
                    };
                }
                else
                {
                    return new List<ItemMenuModel>
                    {
                        new ItemMenuModel
                        {
                            Icon = "md-photo-library",
                            Label = AppResources.Galerie_Titre,
                            Command = onShowBiblitohequeCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "md-settings",
                            Label = AppResources.Parametres_Titre,
                            Command = onShowParametresCommand
                        },
                        new ItemMenuModel
                        {
                            Icon = "md-help",
                            Label = AppResources.About_Titre,
                            Command = onShowAboutCommand
                        }
                    };
                }
            }
        }

        public MenuViewModel()
            : base(typeof(MenuViewModel))
        {
            // The returned token is kept in eventSubscription because the MvvmCross messenger
            // holds subscriptions weakly by default, and the handler only runs while the token is
            // referenced.
            eventSubscription = Mvx.IoCProvider.Resolve<IMvxMessenger>()
              .Subscribe<ActualisationMessage>
              (async (ActualisationMessage message) =>
              {
                  // Messages of other types are ignored, and ShouldRefresh is not read here, so
                  // only the type string decides whether the menu is refreshed.
                  if (message.TypeActualisation == "Menu")
                      RaisePropertyChanged(nameof(MenuItems));
              });
        }

        /// <summary>
        /// Keeps the messenger subscription token from the constructor alive for the lifetime of
        /// this view model.
        /// </summary>
        IDisposable eventSubscription;

        #region Commands

        /// <summary>
        /// Each of these methods is the action of one menu entry and opens a single page through
        /// NavigationService.
        /// </summary>
        private async Task onShowAboutCommand() => await NavigationService.Navigate<AboutViewModel>();
        private async Task onShowBiblitohequeCommand() => await NavigationService.Navigate<GalerieViewModel>();
        private async Task onShowDeclarationIaCommand() => await NavigationService.Navigate<ListeIAViewModel>();
        private async Task onShowListeFemellesCommand() => await NavigationService.Navigate<AnimalSelectionViewModel>();
        private async Task onShowParametresCommand() => await NavigationService.Navigate<ParametresViewModel>();
        private async Task onShowTaureauxCommand() => await NavigationService.Navigate<ListeTaureauxViewModel>();
        #endregion
    }
    /// <summary>
    /// Messenger payload that carries a sender, a refresh flag and a type string that subscribers
    /// compare to decide whether to react, for example "Menu" for this menu.
    /// </summary>
    public class ActualisationMessage : MvxMessage
    {
        public ActualisationMessage(object sender, bool ShouldRefresh, string typeActu) : base(sender)
        {
            this.ShouldRefresh = ShouldRefresh;
            this.TypeActualisation = typeActu;
        }

        public bool ShouldRefresh { get; }
        public String TypeActualisation { get; }
    }


}
