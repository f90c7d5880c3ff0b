/*
 * Declares one parameterless method, StartForegroundServiceCompat, for implementers to provide.
 */
using Android.Content;
using Android.OS;

namespace TelraDex.Droid.BackgroundServices
{
    public interface IStartService
    {
        void StartForegroundServiceCompat();
    }
}
