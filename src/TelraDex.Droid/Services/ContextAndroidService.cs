/*
 * Gives the Android behaviour of the shared context service: it reports the platform, shows a
 * final dialog before closing the app's activities, relaunches the main activity with a flag, and
 * applies a culture both to the base service and to the current activity.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using TelraDex.Core.Enums;
using TelraDex.Core.Services;
using TelraDex.Droid.Helpers;
using TelraDex.Droid.Views.Activities;
using TelraDex.Droid.Views.Base;
using MvvmCross;

namespace TelraDex.Droid.Services
{
    public class ContextAndroidService : ContextService
    {
        public override OS OS => OS.Android;

        public override async Task CloseApp(string message = null, string title = null, string okTest = null)
        {
            var activity = CurrentActivityUtil.GetCurrentActivity();

            // Each null or empty argument falls back to a built-in text, so the dialog always has
            // a message, a title and a button label.
            if (string.IsNullOrEmpty(message))
                message = "Erreur inconnue, l'application va s'arrêter.";
            if (string.IsNullOrEmpty(title))
                title = "Erreur";
            if (string.IsNullOrEmpty(okTest))
                okTest = "Ok";

            await MessageBox.Show(activity, title, message, okTest, null);

            // This runs only after the awaited dialog completes, so the user sees the message
            // before this activity and those below it in the task are finished.
            activity.FinishAffinity();
        }

        public override void RestartApp()
        {
            var intent = new Intent(BaseMvxActivity.CurrentActivity, typeof(MainActivity));
            intent.PutExtra("gotoParameters", true);
            BaseMvxActivity.CurrentActivity.StartActivity(intent);
        }

        public override void SetLocale(string culture)
        {
            base.SetLocale(culture);
            var activity = BaseMvxActivity.CurrentActivity;
            activity.Localize(culture);
        }

    }
}
