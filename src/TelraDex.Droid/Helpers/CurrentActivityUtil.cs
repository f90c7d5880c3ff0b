/*
 * Static access to the activity that BaseMvxActivity records as current, for code that has no
 * Activity of its own.
 */
using Android.App;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Helpers
{
    public static class CurrentActivityUtil
    {
        /// <summary>
        /// Activité au premier plan.
        /// </summary>
        public static Activity GetCurrentActivity()
        {
            return BaseMvxActivity.CurrentActivity;
        }
    }
}
