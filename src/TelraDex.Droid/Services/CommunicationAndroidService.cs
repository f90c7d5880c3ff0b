/*
 * Finds and joins the endoscope's Wi-Fi access point on Android. ConnectWifiEndoscope runs
 * tryConnect, which branches on API level. Below 29, it enables Wi-Fi, registers one WifiReceiver
 * and starts a scan; GetEndoscopeNetworks then syncs EndoscopeNetworks with scan results matching
 * the SSID mask, and ConnectToEndoscope joins the first match through WifiManager configurations.
 * From 29, it relies on the SSID saved in Preferences under "previousSsid" and requests that
 * network through a WifiNetworkSpecifier answered by AppNetworkCallback. Shared state is the
 * static IsConnecting flag, the receiver with its BroadCastActivity, and that saved SSID.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Android.Net.Wifi;
using TelraDex.Core.Services;
using TelraDex.Droid.Views.Base;
using MvvmCross.Logging;
using TelraDex.Core.Models;
using MvvmHelpers;
using System.Net.NetworkInformation;
using Android.OS;
using Acr.UserDialogs;
using TelraDex.Resources;
using Android.Net;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android;
using System.Diagnostics;
using Android.App;
using Android.Provider;
using Android.Locations;
using Xamarin.Essentials;
using Android.Content;

namespace TelraDex.Droid.Services
{
    public class CommunicationAndroidService : CommunicationService
    {
        /// <summary>
        /// Static, so the guard in ConnectToEndoscope holds across instances; within this class
        /// only SetIsConnecting resets it.
        /// </summary>
        public static bool IsConnecting;
        private readonly IMvxLog log;

        private readonly WifiManager wifiManager;
        private WifiReceiver wifiReceiver;
        private readonly LocationManager locationManager;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Remembers the activity that registered wifiReceiver, because the receiver must be
        /// unregistered through that same activity even after CurrentActivity has changed.
        /// </summary>
        public static BaseMvxActivity BroadCastActivity;
       
        /// <summary>
        /// Captured once, when the type is first initialised, from the application context;
        /// ForceWifiOverCellular and ForceCellularOverWifi use it.
        /// </summary>
        public static Android.Content.Context _context = Android.App.Application.Context;

        /// <summary>
        /// Needs BaseMvxActivity.CurrentActivity to be set when constructed, since both system
        /// services are fetched from it; the logger and messenger come from the MvvmCross IoC
        /// container.
        /// </summary>
        public CommunicationAndroidService()
        {
            wifiManager = (WifiManager)BaseMvxActivity.CurrentActivity.GetSystemService(Android.Content.Context.WifiService);
            locationManager = (LocationManager)BaseMvxActivity.CurrentActivity.GetSystemService(Android.Content.Context.LocationService);
            log = MvvmCross.Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<CommunicationAndroidService>();
            messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }

        /// <summary>
        /// Reports whether the GPS provider is on; any exception from the location manager counts
        /// as off.
        /// </summary>
        public override bool IsLocalizationActivated()
        {
            try
            {
                return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens Wi-Fi settings straight away (isChanging true skips the dialog), then reports not
        /// connected so listeners reset while the user picks a network.
        /// </summary>
        public override async Task tryNewConnection()
        {
            await InitialiserPremiereConnexion(true);
            messenger.Publish(new IsConnectedMessage(this, false, false));
        }

        /// <summary>
        /// Below API 29, this only prepares scanning and leaves the connection attempt to the scan
        /// results. From 29, it decides the outcome directly and publishes or requests a network.
        /// </summary>
        private async Task tryConnect()
        {
            var currentVersion = (int)Android.OS.Build.VERSION.SdkInt;
            if (currentVersion < 29)
            {
                if (!wifiManager.IsWifiEnabled)
                    wifiManager.SetWifiEnabled(true);

                // The receiver is registered only once; Unregister and EnsureDisconnectEndoscope
                // set it back to null, so the next call registers it again.
                if (wifiReceiver == null)
                {
                    // Recherche des SSIDs
                    wifiReceiver = new WifiReceiver(wifiManager);
                    var intentFilter = new IntentFilter();
                    intentFilter.AddAction(WifiManager.ScanResultsAvailableAction);
                    intentFilter.AddAction(WifiManager.NetworkStateChangedAction);
                    intentFilter.AddAction(WifiManager.SupplicantConnectionChangeAction);
                    BroadCastActivity = BaseMvxActivity.CurrentActivity;
                    BroadCastActivity.RegisterReceiver(wifiReceiver, intentFilter);
                    Console.WriteLine("ConnectWifiEndoscope() ======> RegisterReceiver");
                }

                wifiManager?.StartScan();
            }
            else
            {
                string previousSsid = null;

                // Wi-Fi is on but not associated (NetworkId -1) and no endoscope was ever saved,
                // so the user is offered the Wi-Fi settings.
                if (wifiManager.IsWifiEnabled && wifiManager.ConnectionInfo.NetworkId == -1 && Preferences.Get("previousSsid", null) == null)
                {
                    // pas de connexion
                    await InitialiserPremiereConnexion(false);
                    messenger.Publish(new IsConnectedMessage(this, false, false));
                    return;
                }

                // When SSID is null, previousSsid stays null, and the check below leads to the
                // settings prompt.
                var currentSSID = wifiManager.ConnectionInfo.SSID;
                if (currentSSID != null)
                {
                    // ConnectionInfo.SSID is usually wrapped in double quotes; Contains still
                    // matches the mask inside them.
                    if (currentSSID.ToString().Contains(context.Configuration.Endoscope.SSIDMask))
                    {
                        // Connecté au bon réseau
                        var ssid = extractSSID(currentSSID.ToString());
                        Console.WriteLine("On est connecté à un endoscope = " + currentSSID);

                        // Saving the bare SSID lets later calls ask for this endoscope again when
                        // the phone is on another network.
                        Preferences.Set("previousSsid", ssid);
                        messenger.Publish(new IsConnectedMessage(this, true, false));
                        return;
                    }
                    else
                    {
                        previousSsid = Preferences.Get("previousSsid", null);
                    }
                }

                // Si on a pas de ssid de l'endoscope enregistré dans les préférences je n'essai pas de connexion
                if (string.IsNullOrEmpty(previousSsid))
                {
                    // pas de connexion
                    await InitialiserPremiereConnexion(false);
                    messenger.Publish(new IsConnectedMessage(this, false, false));
                    return;
                }

                // Connection automatique à l'endoscope, remplace la connexion manuel
                var specifierBuilder = new WifiNetworkSpecifier.Builder();
                // The passphrase for the saved SSID comes from GetWpaKey, the same key source
                // ConnectToEndoscope uses on older versions.
                specifierBuilder.SetSsid(previousSsid).SetWpa2Passphrase(GetWpaKey(previousSsid));

                var wifiNetworkSpecifier = specifierBuilder.Build();
                var wifiNetworkRequestBuilder = new NetworkRequest.Builder();
                // Dropping the internet capability lets an access point without internet access
                // satisfy the request.
                wifiNetworkRequestBuilder.AddTransportType(TransportType.Wifi).RemoveCapability(NetCapability.Internet);
                wifiNetworkRequestBuilder.SetNetworkSpecifier(wifiNetworkSpecifier);
                NetworkRequest wifiNetworkRequest = wifiNetworkRequestBuilder.Build();

                var connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService("connectivity");
                var networkCallback = new AppNetworkCallback(connectivityManager, messenger, this);
                // Each call builds a new request and callback; AppNetworkCallback binds the
                // process and publishes the outcome.
                connectivityManager.RequestNetwork(wifiNetworkRequest, networkCallback);
            }
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes, e.g. "\"ABC\"" becomes "ABC"; a string
        /// without both quotes is returned unchanged.
        /// </summary>
        private string extractSSID(string original)
        {
            if (original.StartsWith("\"") && original.EndsWith("\""))
            {
                return original.Substring(1, original.Length - 2);
            }
            return original;
        }

        /// <summary>
        /// Works only below API 29; on newer versions it does nothing. The IsConnecting guard makes
        /// repeated calls no-ops until SetIsConnecting(false) is called, even when the attempt
        /// throws.
        /// </summary>
        public override void ConnectToEndoscope(EndoscopeWifiModel endoscopeNetwork)
        {
            var currentVersion = (int)Android.OS.Build.VERSION.SdkInt;
            if (currentVersion < 29)
            {


                try
                {
                    if (!IsConnecting)
                    {
                        IsConnecting = true;
                        log.Debug("** ConnectToEndoscope() **");
                        // Configured networks store their SSID in double quotes, so the bare SSID
                        // from the model is wrapped before comparing.
                        var network = wifiManager.ConfiguredNetworks.FirstOrDefault(o => o.Ssid == "\"" + endoscopeNetwork.Ssid + "\"");
                        // Every known endoscope is marked disconnected before switching, because
                        // the phone is about to leave the current network.
                        foreach (var reseau in EndoscopeNetworks)
                        {
                            reseau.IsConnected = false;
                        }

                        if (network != null)
                        {
                            wifiManager.Disconnect();                            
                            // Passing true asks WifiManager to connect to this network and disable
                            // the others, which forces association with the endoscope.
                            wifiManager.EnableNetwork(network.NetworkId, true);
                        }
                        else
                        {
                            var wifiConfiguration = new WifiConfiguration()
                            {
                                Ssid = "\"" + endoscopeNetwork.Ssid + "\"",
                                PreSharedKey = "\"" + GetWpaKey(endoscopeNetwork.Ssid) + "\"",
                                Priority = 99999,

                            };

                            var networkid = wifiManager.AddNetwork(wifiConfiguration);
                            wifiManager.Disconnect();
                            wifiManager.EnableNetwork(networkid, true);

                        }

                        // Reconnect starts association once the chosen network is enabled; it runs
                        // on both the known-configuration and new-configuration paths.
                        wifiManager.Reconnect();
                    }
                }
                catch
                {
                    log.Debug("** ERROR ConnectToEndoscope() **");
                }
            }
        }
        /// <summary>
        /// With isChanging false, asks the user first: OK opens Wi-Fi settings, and the cancel
        /// choice (starting without an endoscope) does nothing. With true, it opens the settings at
        /// once. NewTask is required because the intent is started from the application context,
        /// not from an activity.
        /// </summary>
        private async Task InitialiserPremiereConnexion(bool isChanging = false)
        {
                if (!isChanging)
                {
                bool confirm = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Message = AppResources.Endoscope_PremiereCo,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.Start_Without_Endo,

                    });
                    if (confirm)
                    {
                        var mvxAndroidGlobals = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Platforms.Android.IMvxAndroidGlobals>();
                        var wifiSettingsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionWifiSettings).AddFlags(Android.Content.ActivityFlags.NewTask);
                        mvxAndroidGlobals.ApplicationContext.StartActivity(wifiSettingsIntent);
                    }
                }
                else
                {
                    var mvxAndroidGlobals = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Platforms.Android.IMvxAndroidGlobals>();
                    var wifiSettingsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionWifiSettings).AddFlags(Android.Content.ActivityFlags.NewTask);
                    mvxAndroidGlobals.ApplicationContext.StartActivity(wifiSettingsIntent);
                }
        }

        /// <summary>
        /// Registers a callback for any Wi-Fi network; CustomNetworkAvailableCallBack binds the
        /// process to it when it appears. Each call adds another registration.
        /// </summary>
        public static void ForceWifiOverCellular()
        {
            ConnectivityManager connection_manager = (ConnectivityManager) _context.GetSystemService (Android.Content.Context.ConnectivityService);

            NetworkRequest.Builder request = new NetworkRequest.Builder ();
            request.AddTransportType (TransportType.Wifi);

            connection_manager.RegisterNetworkCallback (request.Build (), new CustomNetworkAvailableCallBack ());
        }

        /// <summary>
        /// Same as ForceWifiOverCellular but matches cellular networks, so the process binds to
        /// mobile data when it becomes available.
        /// </summary>
        public static void ForceCellularOverWifi()
        {
            ConnectivityManager connection_manager = (ConnectivityManager)_context.GetSystemService(Android.Content.Context.ConnectivityService);

            NetworkRequest.Builder request = new NetworkRequest.Builder();
            request.AddTransportType(TransportType.Cellular);

            connection_manager.RegisterNetworkCallback(request.Build(), new CustomNetworkAvailableCallBack());
        }

        /// <summary>
        /// Being async void, this cannot be awaited, and callers get control back at tryConnect's
        /// first await.
        /// </summary>
        public override async void ConnectWifiEndoscope()
        {
            await tryConnect();
        }

        public override void DisconnectWifi()
        {
        }

        public override void DisconnectWifiEndoscope()
        {
            // The battery client is disconnected before the Wi-Fi link is dropped.
            batteryService.DisconnectClient();
            EnsureDisconnectEndoscope();
        }

        public override void ForgetEndoscope()
        {
        }

        /// <summary>
        /// Scan results carry bare SSIDs, filtered by the configured mask. The saved endoscope is
        /// added only when the scan found none and a configuration for it still exists.
        /// EndoscopeNetworks is then trimmed to the available SSIDs, filled with the new ones, and
        /// its first entry is joined if not yet connected.
        /// </summary>
        public override void GetEndoscopeNetworks()
        {
            var configNetworks = wifiManager.ScanResults;
            if (configNetworks == null)
                return;


            var listNetWork = configNetworks
                    .Where(o => o.Ssid.Contains(context.Configuration.Endoscope.SSIDMask))
                    .Select(o => new EndoscopeWifiModel() { Ssid = o.Ssid })
                    .ToList();

            // On ajoute au réseau connu que l'endosccope s'il n'est pas déja dans les connus.
            var previousSsid = Preferences.Get("previousSsid", null);
            var configs = wifiManager.ConfiguredNetworks;
            // Here the saved SSID is wrapped in quotes to match the configured network form.
            var netConfig = configs.FirstOrDefault(o => o.Ssid == "\"" + previousSsid + "\"");
            if (!string.IsNullOrEmpty(previousSsid) && !listNetWork.Any() && netConfig!=null)
                listNetWork.Add(new EndoscopeWifiModel() { Ssid = previousSsid });

            var ssidsAvailable = listNetWork.Select(o => o.Ssid).ToList();

            var ssidsToRemove = EndoscopeNetworks?.Where(o => !ssidsAvailable.Contains(o.Ssid)).ToList();
            // Reset raises one collection-changed notification for the whole removal; when
            // EndoscopeNetworks is null, both this and the previous line are skipped.
            EndoscopeNetworks?.RemoveRange(ssidsToRemove, NotifyCollectionChangedAction.Reset);

           
              
                foreach (var reseau in listNetWork)
                {
                    // The collection is created lazily, only once there is at least one network to
                    // add.
                    if (EndoscopeNetworks == null)
                        EndoscopeNetworks = new ObservableRangeCollection<EndoscopeWifiModel>();

                    // Adds each SSID once, so a network already in the list keeps its existing
                    // model and IsConnected state.
                    if (EndoscopeNetworks.All(o => o.Ssid != reseau.Ssid))
                        EndoscopeNetworks.Add(new EndoscopeWifiModel() { Ssid = reseau.Ssid });
                }
       

            // Permet de lancer une recherche à chaque rafraichissement de la liste
            if (EndoscopeNetworks?.Count >= 1 && !EndoscopeNetworks[0].IsConnected)
            {
                // Example: a list of [A (not connected), B] triggers ConnectToEndoscope(A); once A
                // is marked connected, later refreshes skip this step.
                log.Debug("Try connect " + EndoscopeNetworks[0].Ssid);
                ConnectToEndoscope(EndoscopeNetworks[0]);
            }
        }

        /// <summary>
        /// If the list is empty and the phone is on an endoscope SSID, it creates a one-entry list
        /// marked connected. If the list has entries but the current SSID does not match the mask,
        /// it replaces the list with an empty one. Otherwise the list is left as it is.
        /// </summary>
        public override void EnsureConnectedEndoscopeIsInList()
        {
            var actualSSID = wifiManager.ConnectionInfo.SSID;

            if (EndoscopeNetworks == null || !EndoscopeNetworks.Any())
            {
                if (actualSSID.Contains(context.Configuration.Endoscope.SSIDMask))
                {
                    EndoscopeNetworks = new ObservableRangeCollection<EndoscopeWifiModel>();
                    EndoscopeNetworks.Add(new EndoscopeWifiModel() { Ssid = extractSSID(actualSSID), IsConnected = true });
                }
            }
            else
            {
                if (!actualSSID.Contains(context.Configuration.Endoscope.SSIDMask))
                    EndoscopeNetworks = new ObservableRangeCollection<EndoscopeWifiModel>();
            }
        }

        /// <summary>
        /// Acts only below API 29, the only path that registers the receiver. Any failure is logged
        /// and swallowed.
        /// </summary>
        public override void Unregister()
        {
            var currentVersion = (int)Android.OS.Build.VERSION.SdkInt;

            if (currentVersion < 29)
            {
                try
                {
                    if (wifiReceiver != null)
                    {
                        Console.WriteLine("Unregister() ======> UnregisterReceiver");

                        BroadCastActivity.UnregisterReceiver(wifiReceiver);
                        // Clearing the field lets tryConnect register a fresh receiver later.
                        wifiReceiver = null;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Unregister() // UnregisterReceiver(wifiReceiver) EXCEPTION");
                }

            }
        }

        /// <summary>
        /// Below API 29, it unregisters the receiver, disconnects and removes the configuration of
        /// a current endoscope network, and then clears the connection flags. On API 29 and above,
        /// nothing happens.
        /// </summary>
        public override void EnsureDisconnectEndoscope()
        {
            var currentVersion = (int)Android.OS.Build.VERSION.SdkInt;

            if (currentVersion < 29)
            {
                try
                {
                    if (wifiReceiver != null)
                    {
                        Console.WriteLine("EnsureDisconnectEndoscope() ======> UnregisterReceiver");

                        BroadCastActivity.UnregisterReceiver(wifiReceiver);
                        wifiReceiver = null;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "EnsureDisconnectEndoscope() // UnregisterReceiver(wifiReceiver) EXCEPTION");
                }

                try
                {
            

                    var actualSSID = wifiManager.ConnectionInfo.SSID;
                    if (actualSSID.Contains(context.Configuration.Endoscope.SSIDMask))
                    {
                        wifiManager.Disconnect();

                        // ConnectionInfo.SSID and configured SSIDs both carry quotes, so they are
                        // compared directly without wrapping.
                        var network = wifiManager.ConfiguredNetworks?.FirstOrDefault(o => o.Ssid == actualSSID);

                        if (network != null)
                        {
                            wifiManager.RemoveNetwork(network.NetworkId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "EnsureDisconnectEndoscope() // wifiManager.DisableNetwork(network.NetworkId) EXCEPTION");
                }

                if (EndoscopeNetworks != null)
                {
                    foreach (var reseau in EndoscopeNetworks)
                    {
                        reseau.IsConnected = false;
                    }
                }
                // Runs even when the steps above failed, because their exceptions are caught and
                // logged.
                WifiConnected = false;

            }
        }

        /// <summary>
        /// Drops the endoscope link and switches Wi-Fi back on; nothing here is awaited, so the
        /// returned task finishes synchronously.
        /// </summary>
        public override async Task ReconnectWifiEndoscope()
        {
            DisconnectWifiEndoscope();
            wifiManager.SetWifiEnabled(true);
          
        }

        /// <summary>
        /// Defaults to false, which clears the guard so ConnectToEndoscope can try again.
        /// </summary>
        public override void SetIsConnecting(bool isConnecting = false)
        {
            IsConnecting = isConnecting;
        }
    }
}
