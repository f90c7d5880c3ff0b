/*
 * Shows a message as a short Android toast, posted to the UI thread of the activity
 * BaseMvxActivity records as current.
 */
using Android.App;
using Android.Widget;
using TelraDex.Core.Services;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Services
{
    public class DisplayAndroidService : DisplayService
    {
        public override void DisplayMessage(string message)
        {
            BaseMvxActivity.CurrentActivity.RunOnUiThread(() => Toast.MakeText(Application.Context, message, ToastLength.Short).Show());
        }
    }
}
