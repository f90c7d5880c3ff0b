/*
 * Handles the result of a Wi-Fi network request. When the requested network comes up, it binds the
 * whole process to that network and publishes a connected message. When the request cannot be met,
 * it publishes a not-connected message and flags the owning service's connection as cancelled.
 */
using Android.App;
using Android.Net;
using TelraDex.Core.Services;
using MvvmCross.Plugin.Messenger;

namespace TelraDex.Droid.Services
{
    class AppNetworkCallback : ConnectivityManager.NetworkCallback
    {
        public ConnectivityManager cm;
        private readonly IMvxMessenger messenger;
        private CommunicationAndroidService communicationAndroidService;
        public AppNetworkCallback(ConnectivityManager cm, IMvxMessenger messenger, CommunicationAndroidService cAS)
        {
            this.cm = cm;
            this.messenger = messenger;
            this.communicationAndroidService = cAS;
        }
        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            // Binding the process sends all later sockets from this app over the endoscope
            // network, even though that network offers no internet.
            cm.BindProcessToNetwork(network);
            messenger.Publish(new IsConnectedMessage(this, true));
        }


        public override void OnUnavailable()
        {
            messenger.Publish(new IsConnectedMessage(this, false, true));
            // The owning CommunicationAndroidService can read this flag to tell a refused or
            // failed request from a plain disconnect.
            communicationAndroidService.hasCancelledConnection = true;
            base.OnUnavailable();
        }
    }
}
