/*
 * Bindable wifi state of the endoscope: connection status and network name, both raising change
 * notifications.
 */
using MvvmCross.ViewModels;

namespace TelraDex.Core.Models
{
    public class EndoscopeWifiModel : MvxNotifyPropertyChanged
    {
        private bool isConnected;

        /// <summary>Statut connexion wifi</summary>
        public bool IsConnected
        {
            get => isConnected;
            // SetProperty notifies only when the new value differs.
            set => SetProperty(ref isConnected, value);
        }

        private string ssid;

        /// <summary>Nom wifi</summary>
        public string Ssid
        {
            get => ssid;
            set => SetProperty(ref ssid, value);
        }
    }
}
