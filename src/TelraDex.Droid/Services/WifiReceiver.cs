using System.Linq;
using Android.Content;
using Android.Net.Wifi;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using TelraDex.Core.Services;

namespace TelraDex.Droid.Services
{
    /// <summary>
    /// Suit le Wi-Fi (Android &lt; 10) : résultats de recherche des réseaux, connexion à un endoscope.
    /// </summary>
    public class WifiReceiver : BroadcastReceiver
    {
        private readonly WifiManager wifiManager;

        public WifiReceiver(WifiManager wifiManager)
        {
            this.wifiManager = wifiManager;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Resolved on each broadcast, so the receiver holds no reference to the service.
            var communicationService = Mvx.IoCProvider.Resolve<CommunicationService>();

            if (intent.Action == WifiManager.ScanResultsAvailableAction)
            {
                communicationService.GetEndoscopeNetworks();
                // Une recherche (relance de l'écran de l'endoscope) alors que le téléphone est déjà sur son Wi-Fi : la connexion est annoncée
                if (communicationService.WifiConnected)
                    Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IsConnectedMessage(this, true));
                return;
            }

            // Android reports the SSID wrapped in double quotes, so they are trimmed before
            // comparing with Ssid. The value is null when there is no connection info.
            string ssid = wifiManager.ConnectionInfo?.SSID?.Trim('"');
            var endoscope = communicationService.EndoscopeNetworks?.FirstOrDefault(o => o.Ssid == ssid);

            if (communicationService.EndoscopeNetworks != null)
            {
                foreach (var reseau in communicationService.EndoscopeNetworks)
                {
                    // Only the matched network is marked connected. All others are cleared,
                    // including when nothing matches.
                    reseau.IsConnected = reseau == endoscope;
                }
            }

            // The previous state is kept so the connected message is published only on the change
            // from disconnected to connected.
            bool etaitConnecte = communicationService.WifiConnected;
            communicationService.WifiConnected = endoscope != null;
            // La tentative de connexion est terminée (réussie ou non)
            CommunicationAndroidService.IsConnecting = false;

            if (endoscope != null && !etaitConnecte)
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IsConnectedMessage(this, true));
            }
        }
    }
}
