/*
 * Base for the platform Wi-Fi link to the endoscope. It resolves the shared ContextService and
 * BatteryService from the MvvmCross container at construction, exposes bindable connection state
 * and the list of endoscope networks, and leaves each scan, connect and disconnect step to a
 * platform subclass. GetWpaKey reads the keys stored per SSID in a JSON preference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelraDex.Core.Models;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmHelpers;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TelraDex.Core.Services
{
    /// <summary>
    /// Connexion Wi-Fi à l'endoscope.
    /// </summary>
    public abstract class CommunicationService : MvxNotifyPropertyChanged
    {
        #region Champs

        /// <summary>
        /// Resolved once in the constructor, so both services must be registered in the IoC
        /// container before any subclass is built.
        /// </summary>
        protected readonly ContextService context;
        protected readonly BatteryService batteryService;

        private bool wifiConnected;
        private ObservableRangeCollection<EndoscopeWifiModel> endoscopeNetworks;

        #endregion

        #region Propriétés

        /// <summary>
        /// Plain auto-property: unlike WifiConnected, setting it raises no PropertyChanged.
        /// </summary>
        public bool hasCancelledConnection { get; set; }

        public bool WifiConnected
        {
            get => wifiConnected;
            set => SetProperty(ref wifiConnected, value);
        }

        /// <summary>
        /// Only replacing the whole collection notifies through SetProperty; edits inside it rely
        /// on the collection's own change events.
        /// </summary>
        public ObservableRangeCollection<EndoscopeWifiModel> EndoscopeNetworks
        {
            get => endoscopeNetworks;
            set => SetProperty(ref endoscopeNetworks, value);
        }

        #endregion

        #region Constructeurs

        protected CommunicationService()
        {
            context = Mvx.IoCProvider.Resolve<ContextService>();
            batteryService = Mvx.IoCProvider.Resolve<BatteryService>();
        }

        #endregion

        #region Méthodes

        public abstract void ConnectToEndoscope(EndoscopeWifiModel endoscopeNetwork);

        public abstract void ConnectWifiEndoscope();

        public abstract void DisconnectWifi();

        public abstract void DisconnectWifiEndoscope();

        public abstract void EnsureConnectedEndoscopeIsInList();

        public abstract void EnsureDisconnectEndoscope();

        public abstract void ForgetEndoscope();

        public abstract void GetEndoscopeNetworks();

        public abstract bool IsLocalizationActivated();

        public abstract Task ReconnectWifiEndoscope();

        public abstract void SetIsConnecting(bool isConnecting = false);

        public abstract Task tryNewConnection();

        public abstract void Unregister();

        /// <summary>
        /// Clef WPA saisie pour ce réseau (préférence "endoscopes" : ssid -> clef).
        /// </summary>
        protected string GetWpaKey(string ssid)
        {
            // A missing preference defaults to "{}", which deserializes to an empty map.
            var endoscopes = JsonConvert.DeserializeObject<Dictionary<string, string>>(Preferences.Get("endoscopes", "{}"));
            // An unknown SSID gives string.Empty, not null; e.g. stored {"Endo-1":"abc"} with ssid
            // "Endo-1" gives "abc".
            return endoscopes.TryGetValue(ssid, out string key) ? key : string.Empty;
        }

        #endregion
    }
}
