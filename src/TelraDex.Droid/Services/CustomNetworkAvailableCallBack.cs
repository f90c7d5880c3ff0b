/*
 * Binds the whole process to a network once it becomes available, for callbacks registered by
 * ForceWifiOverCellular and ForceCellularOverWifi.
 */
using Android.Net;
using Android.App;
using Android.Content;

namespace TelraDex.Droid.Services
{
    public class CustomNetworkAvailableCallBack : ConnectivityManager.NetworkCallback
    {
        public static Android.Content.Context _context = Android.App.Application.Context;
        /// <summary>
        /// Fetched once per callback instance, from the application context.
        /// </summary>
        ConnectivityManager connection_manager = (ConnectivityManager)_context.GetSystemService(Android.Content.Context.ConnectivityService);

        public override void OnAvailable(Network network)
        {
            connection_manager.BindProcessToNetwork(network);
        }
    }
}
