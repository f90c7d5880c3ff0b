/*
 * Posts a single status notification for the app, with its text chosen by a type string. The
 * constructor captures the system notification manager, one builder on the channel id used below,
 * and a pending intent that opens the splash screen. SendNotification registers the channel on
 * Android 8 and later, fills that same builder for the given type and posts it under a fixed id.
 * Each call therefore replaces the notification that is already shown.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using TelraDex.Core.Services;
using TelraDex.Droid.Helpers;
using TelraDex.Droid.Views.Base;
using TelraDex.Resources;
using MvvmCross;
using static Xamarin.Essentials.Permissions;
using Application = Android.App.Application;

namespace TelraDex.Droid.Services
{
    public class NotificationAndroidService : NotificationService
    {
        public NotificationAndroidService()
        {
            notificationManager = (NotificationManager)BaseMvxActivity.CurrentActivity.GetSystemService(Context.NotificationService);
            mBuilder = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context, "notif_telradex");
            notificationIntent = new Intent(Application.Context, typeof(SplashScreen));
            intent = PendingIntent.GetActivity(Application.Context, 0, notificationIntent, 0);
        }

        NotificationManager notificationManager;
        AndroidX.Core.App.NotificationCompat.Builder mBuilder;
        Intent notificationIntent;
        PendingIntent intent;

        public override void SendNotification(int number, string typeNotif)
        {
            // Notification channels exist only from API 26 (Android O). Creating a channel again
            // with an existing id does not add a second channel, so this can run on every call.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string CHANNEL_ID = "notif_telradex";

                var channel = new NotificationChannel(CHANNEL_ID,
                                                      AppResources.Endoscope_Titre,
                                                      NotificationImportance.High);

                notificationManager.CreateNotificationChannel(channel);

                mBuilder.SetChannelId(CHANNEL_ID);
            }

            // A typeNotif other than "IA" or "Synchro" sets no fields, so the posted notification
            // keeps whatever the shared builder already holds.
            switch (typeNotif)
            {
                case "IA":
                    mBuilder.SetContentTitle(AppResources.Notif_IA_Titre)
                        .SetContentText(AppResources.Notif_IA_Texte+" ("+number+")")
                        .SetSmallIcon(Resource.Mipmap.icon)
                        .SetContentIntent(intent)
                        .SetNumber(number)
                        .SetAutoCancel(true)
                        .SetShowWhen(true);
                    break;
                case "Synchro":
                    mBuilder.SetContentTitle(AppResources.Notif_Synchro_Titre)
                        .SetSmallIcon(Resource.Mipmap.icon)
                        .SetContentIntent(intent)
                        .SetAutoCancel(true)
                        .SetShowWhen(true);
                    // Counts above 100 are left out of the text. For example, 150 uses the text
                    // without a number, while 42 is formatted into Notif_Synchro_Texte.
                    if (number > 100)
                    {
                        mBuilder.SetContentText(AppResources.Notif_Synchro_Texte_SansNombre);
                    }
                    else
                        mBuilder.SetContentText(string.Format(AppResources.Notif_Synchro_Texte,number));
                    break;
            }

            // Because the id is fixed at 1, a new notification replaces the one already shown
            // rather than stacking beside it.
            notificationManager.Notify(1, mBuilder.Build());
        }
    }
}
