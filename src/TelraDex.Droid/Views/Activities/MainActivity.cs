using Android.App;
using Android.OS;
using System.ComponentModel;
using AndroidX.AppCompat.Widget;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Droid.BackgroundServices;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Views.Activities
{
    /// <summary>
    /// Activité principale : le menu en tiroir, les fragments du MainViewModel dans "contentFrame", l'endoscope en accueil.
    /// </summary>
    [Activity(Label = "TelraDex")]
    public class MainActivity : BaseMvxActivity<MainViewModel>
    {
        private MvxSubscriptionToken notifToken;

        #region Méthodes de cycle de vie

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_main);
            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.TopMenuToolbar));

            // The foreground service is started each time this activity is created.
            Mvx.IoCProvider.Resolve<IStartService>().StartForegroundServiceCompat();

            // Les notifications (IA enregistrée, modifications à synchroniser) publiées par les écrans
            notifToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<MessageNotif>(message =>
            {
                ContextService.messages.Add(message);
                Mvx.IoCProvider.Resolve<NotificationService>().SendNotification(message.nombre, message.typeNotif);
            });

            // Le menu en tiroir, puis l'endoscope en accueil ; en version complète sans vache choisie, on la choisit d'abord
            bool gotoParameters = Intent.GetBooleanExtra("gotoParameters", false);
            // The menu is shown before the home screen, whichever one that is.
            ViewModel.ShowViewModel<MenuViewModel>();
            if (ViewModel.Animal != null || ContextService.isVersionLight || gotoParameters)
                ViewModel.ShowViewModel<EndoscopeViewModel, bool>(gotoParameters);
            else
            {
                // The handler removes itself once an animal is set, so the endoscope is shown only
                // once.
                ViewModel.PropertyChanged += afficherEndoscope;
                ViewModel.ShowViewModel<AnimalSelectionViewModel>();
            }
        }

        protected override void OnDestroy()
        {
            notifToken?.Dispose();
            base.OnDestroy();
        }

        #endregion

        #region Méthodes privées

        // La vache choisie, l'endoscope devient l'accueil
        private void afficherEndoscope(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Animal) && ViewModel.Animal != null)
            {
                ViewModel.PropertyChanged -= afficherEndoscope;
                ViewModel.ShowViewModel<EndoscopeViewModel, bool>(false);
            }
        }

        #endregion
    }
}
