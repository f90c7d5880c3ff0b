/*
 * Reads the phone's battery percentage from the sticky battery-changed broadcast, which
 * RegisterReceiver returns when given a null receiver without subscribing to anything.
 */
using Android.Content;
using Android.OS;
using TelraDex.Core.Services;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Services
{
    class BatteryAndroidService : BatteryService
    {
        public override decimal GetBatteryLevelPhone()
        {


            IntentFilter ifilter = new IntentFilter("android.intent.action.BATTERY_CHANGED");

            Intent batteryStatus = BaseMvxActivity.CurrentActivity.RegisterReceiver(null, ifilter);

            int level = batteryStatus.GetIntExtra("level", -1);
            int scale = batteryStatus.GetIntExtra("scale", -1);
            // The cast to decimal happens before the division, so the fraction is kept: level 45
            // with scale 50 gives 45/50*100 = 90.
            return (decimal)level / scale * 100;
        }
    }
}
