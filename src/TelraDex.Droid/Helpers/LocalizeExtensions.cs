/*
 * Sets the activity's resource locale so Android strings follow the chosen language; the
 * Configuration is changed in place, then reapplied with the current display metrics.
 */
using Android.App;

namespace TelraDex.Droid.Helpers
{
    public static class LocalizeExtensions
    {
        /// <summary>
        /// Applique la langue aux ressources Android de l'activité.
        /// </summary>
        public static void Localize(this Activity activity, string culture)
        {
            var configuration = activity.Resources.Configuration;
            configuration.SetLocale(new Java.Util.Locale(culture));
            activity.Resources.UpdateConfiguration(configuration, activity.Resources.DisplayMetrics);
        }
    }
}
