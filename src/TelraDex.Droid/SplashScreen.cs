/*
 * Launcher activity that shows the splash layout and registers the Iconify icon fonts. It then
 * prepares the window, the certificate check and the dialog service before MvvmCross moves on;
 * NoHistory keeps it off the back stack.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using TelraDex.Core.Enums;
using MvvmCross.Platforms.Android.Views;
using n2jSoft.Iconify.Droid;
using n2jSoft.Iconify.Fonts;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace TelraDex.Droid
{
    [Activity(
        Label = "TelraDex",
        MainLauncher = true,
        NoHistory = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
            Iconify
               .With<FontAwesomeIcons>("iconify/android-iconify-fontawesome.ttf")
               .With<MaterialIcons>("iconify/android-iconify-material.ttf")
               .With<TelraDexIcons>("iconify/telradex.ttf");
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // These flags apply only to this splash activity's window.
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            // Accepts a server certificate only when the SSL policy check reports no errors.
            ServicePointManager.ServerCertificateValidationCallback += (o, cert, chain, errors) => errors == SslPolicyErrors.None;

            UserDialogs.Init(this);
        }

    }
}
