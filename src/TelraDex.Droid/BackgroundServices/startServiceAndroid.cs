/*
 * Starts SynchroBackgroundService with an intent on the application context: from Android 8.0
 * (BuildVersionCodes.O) it uses StartForegroundService, and older versions use StartService.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace TelraDex.Droid.BackgroundServices
{
    /// <summary>
    /// Démarre la synchronisation en tâche de fond.
    /// </summary>
    public class startServiceAndroid : IStartService
    {
        public void StartForegroundServiceCompat()
        {
            var intent = new Intent(Application.Context, typeof(SynchroBackgroundService));

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                Application.Context.StartForegroundService(intent);
            else
                Application.Context.StartService(intent);
        }
    }
}
