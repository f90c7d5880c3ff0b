/*
 * Lists the endoscope Wi-Fi networks held by CommunicationService and forwards its WifiConnected
 * and EndoscopeNetworks notifications to the view. Selecting a network that is not connected
 * prompts for its key, prefilled from an SSID-to-key dictionary stored as JSON in Preferences,
 * then saves the key and connects. While scanning, a loop calls ConnectWifiEndoscope every five
 * seconds. The scanning flag and the scanCourant counter stop that loop when the view disappears,
 * when the user disconnects, or when a newer loop starts.
 */
using Acr.UserDialogs;
using TelraDex.Core.Models;
using TelraDex.Core.Services;
using TelraDex.Resources;
using MvvmCross.Commands;
using MvvmHelpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TelraDex.Core.ViewModels
{
    public class WifiScanViewModel : BaseViewModel
    {
        private readonly CommunicationService communicationService;
        private MvxCommand connectWifiCommand;
        private bool scanning;
        /// <summary>
        /// Incremented by each scan() call. A loop keeps running only while its own number is still
        /// the latest.
        /// </summary>
        private int scanCourant;
        private MvxCommand<EndoscopeWifiModel> wifiSelectedCommand;

        public MvxCommand ConnectWifiCommand
        {
            get
            {
                // Created once and cached. The same command disconnects when connected and starts
                // the periodic loop otherwise.
                return connectWifiCommand = connectWifiCommand ?? new MvxCommand(() =>
                {
                    if (communicationService.WifiConnected)
                    {
                        communicationService.DisconnectWifiEndoscope();
                        // Clearing the flag ends the running loop at its next check, after its
                        // current five-second wait.
                        scanning = false;
                    }
                    else
                    {
                        scan();
                    }
                });
            }
        }

        public ObservableRangeCollection<EndoscopeWifiModel> EndoscopeNetworks
        {
            get { return communicationService.EndoscopeNetworks; }
        }

        public bool WifiConnected
        {
            get
            {
                return communicationService.WifiConnected;
            }
        }

        public MvxCommand<EndoscopeWifiModel> WifiSelectedCommand
        {
            get { return wifiSelectedCommand = wifiSelectedCommand ?? new MvxCommand<EndoscopeWifiModel>(onWifiSelectedCommand); }
        }

        public WifiScanViewModel(CommunicationService communicationService) : base(typeof(WifiScanViewModel))
        {
            this.communicationService = communicationService;
            communicationService.PropertyChanged += CommunicationService_PropertyChanged;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The loop is restarted on return only when a connection already exists.
            if (communicationService.WifiConnected)
            {
                scan();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            scanning = false;
        }

        private void CommunicationService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps the service's property names to this view model's own properties so bindings
            // refresh.
            if (e.PropertyName == nameof(communicationService.WifiConnected))
            {
                RaisePropertyChanged(nameof(WifiConnected));
            }
            if (e.PropertyName == nameof(communicationService.EndoscopeNetworks))
            {
                RaisePropertyChanged(nameof(EndoscopeNetworks));
            }
        }

        private void onWifiSelectedCommand(EndoscopeWifiModel wifi)
        {
            if (!wifi.IsConnected)
            {
                // The default is a serialised empty dictionary, so the first read deserialises to
                // an empty map instead of null.
                String endoscopesData = Preferences.Get("endoscopes", JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<String, String>()));
                var endoscopes = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<String, String>>(endoscopesData);
                // The prompt is prefilled with the key saved for this SSID, or left empty if none
                // is saved.
                PromptConfig config = new PromptConfig()
                {
                    Title = wifi.Ssid,
                    Text = endoscopes.ContainsKey(wifi.Ssid) ? endoscopes[wifi.Ssid] : "",
                    Message = AppResources.CleWifi,
                    CancelText = AppResources.Annuler,
                    OkText = "Se connecter",
                    OnAction = (result =>
                    {
                        if (result.Ok)
                        {
                            if (endoscopes.ContainsKey(wifi.Ssid))
                            {
                                // An existing key is overwritten, so the last key entered for an
                                // SSID is the one kept.
                                endoscopes[wifi.Ssid] = result.Text;
                            }
                            else
                            {
                                endoscopes.Add(wifi.Ssid, result.Text);
                            }
                            Preferences.Set("endoscopes", JsonConvert.SerializeObject(endoscopes));
                            // The current loop is stopped before connecting. A new loop starts
                            // only if the service then reports a connection.
                            scanning = false;
                            communicationService.ConnectToEndoscope(wifi);
                            if (communicationService.WifiConnected)
                            {
                                scan();
                            }
                        }

                    })
                };
                UserDialogs.Instance.Prompt(config);
            }
            else
            {
                ConfirmConfig config = new ConfirmConfig()
                {
                    Title = wifi.Ssid,
                    CancelText = AppResources.Annuler,
                    OkText = "",
                    OnAction = (r) =>
                    {

                    }
                };
                UserDialogs.Instance.Confirm(config);
            }
        }

        private async void scan()
        {
            scanning = true;
            // Une recherche relancée remplace la précédente, encore en attente
            var scanNumero = ++scanCourant;
            // Example: scan() runs twice, so the first loop holds number 1 and the second holds 2.
            // After its delay, the first loop sees 1 != 2 and exits without calling the service.
            while (scanning && scanNumero == scanCourant)
            {
                await Task.Delay(5000);
                // The state is checked again after the wait because it may have changed during the
                // five seconds. The first call therefore comes five seconds after the loop starts.
                if (scanning && scanNumero == scanCourant)
                    communicationService.ConnectWifiEndoscope();
            }
        }
    }
}
