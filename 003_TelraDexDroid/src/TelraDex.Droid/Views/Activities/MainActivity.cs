using Android.App;
using Android.OS;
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

            Mvx.IoCProvider.Resolve<IStartService>().StartForegroundServiceCompat();

            // Les notifications (IA enregistrée, modifications à synchroniser) publiées par les écrans
            notifToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<MessageNotif>(message =>
            {
                ContextService.messages.Add(message);
                Mvx.IoCProvider.Resolve<NotificationService>().SendNotification(message.nombre, message.typeNotif);
            });

            // Le menu en tiroir, puis l'endoscope en accueil, sauf en version complète sans vache choisie (le menu y mène)
            bool gotoParameters = Intent.GetBooleanExtra("gotoParameters", false);
            ViewModel.ShowViewModel<MenuViewModel>();
            if (ViewModel.Animal != null || ContextService.isVersionLight || gotoParameters)
                ViewModel.ShowViewModel<EndoscopeViewModel, bool>(gotoParameters);
        }

        protected override void OnDestroy()
        {
            notifToken?.Dispose();
            base.OnDestroy();
        }

        #endregion
    }
}
