/*
 * Handles the phone's own Wi-Fi for synchronisation, apart from the endoscope. It lists
 * non-endoscope configured networks, switches to one, toggles Wi-Fi, and reports what is
 * connected. Configured networks and ConnectionInfo hold SSIDs in double quotes, so the methods
 * add or strip quotes when they compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Net.Wifi;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Droid.Views.Base;

namespace TelraDex.Droid.Services
{
    public class SynchronisationAndroidService : SynchronisationService
    {
        private readonly WifiManager wifiManager;
        private const String UNKNOWNSSID = "<unknown ssid>";

        /// <summary>
        /// Requires BaseMvxActivity.CurrentActivity to be set, since the Wi-Fi service is fetched
        /// from it.
        /// </summary>
        public SynchronisationAndroidService()
        {
            wifiManager = (WifiManager)BaseMvxActivity.CurrentActivity.GetSystemService(Android.Content.Context.WifiService);
        }

        /// <summary>
        /// Returns null when no configured networks are available. Otherwise, it excludes SSIDs
        /// matching the endoscope mask, strips the quotes and removes duplicates.
        /// </summary>
        public override List<string> GetWifiSsidList()
        {
            var configNetworks = wifiManager.ConfiguredNetworks;
            if (configNetworks == null)
                return null;

            return configNetworks
                    .Where(o => !o.Ssid.Contains(context.Configuration.Endoscope.SSIDMask))
                    .Select(o => o.Ssid.Replace("\"",""))
                    .Distinct()
                    .ToList();
        }

        /// <summary>
        /// Always disconnects and reconnects; the network is enabled only when a configuration with
        /// that SSID exists, otherwise the phone rejoins whatever the system picks.
        /// </summary>
        public override void ConnectTo(string ssid)
        {
            var configNetworks = wifiManager.ConfiguredNetworks;
            var network = configNetworks?.FirstOrDefault(o => o.Ssid == "\"" + ssid + "\"");
            wifiManager.Disconnect();

            if (network != null)
                wifiManager.EnableNetwork(network.NetworkId, true);

            wifiManager.Reconnect();
        }

        /// <summary>
        /// From API 29, the internet connectivity settings panel is opened for the user instead of
        /// calling SetWifiEnabled.
        /// </summary>
        public override void ConnectWifi()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                var mvxAndroidGlobals = MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Platforms.Android.IMvxAndroidGlobals>();
                var internetPanelIntent = new Android.Content.Intent(Android.Provider.Settings.Panel.ActionInternetConnectivity).AddFlags(Android.Content.ActivityFlags.NewTask);
                mvxAndroidGlobals.ApplicationContext.StartActivity(internetPanelIntent);
            }
            else
            {
                wifiManager.SetWifiEnabled(true);
            }
        }

        public override void DisconnectWifi()
        {
            wifiManager.SetWifiEnabled(false);
        }

        /// <summary>
        /// Matches the mask against the quoted current SSID.
        /// </summary>
        public override bool IsEndoscopeConnected()
        {
            var ssid = wifiManager.ConnectionInfo.SSID;
            if (ssid.Contains(context.Configuration.Endoscope.SSIDMask))
                return true;
            else
                return false;
        }

        /// <summary>
        /// All three must hold. For example, ssid "Lab" counts as connected only if Wi-Fi is on,
        /// NetworkId is not -1 and ConnectionInfo.SSID equals "\"Lab\"".
        /// </summary>
        public override bool IsWifiConnected(string ssid)
        {
            if (wifiManager != null)
            {
                Console.WriteLine("wifiManager.IsWifiEnabled = " + wifiManager.IsWifiEnabled);
                Console.WriteLine("wifiManager.ConnectionInfo.NetworkId = " + wifiManager.ConnectionInfo.NetworkId);
                Console.WriteLine("wifiManager.ConnectionInfo.SSID = " + wifiManager.ConnectionInfo.SSID);

                var bWifiEnable = wifiManager.IsWifiEnabled;
                var bSsidValide = wifiManager.ConnectionInfo.NetworkId != -1;
                var bSsidEquals = wifiManager.ConnectionInfo.SSID == "\"" + ssid + "\"";
                return bWifiEnable && bSsidValide && bSsidEquals;
            }
            return false;
        }

        /// <summary>
        /// Returns the unquoted current SSID, or an empty string when Wi-Fi is off or not
        /// associated (NetworkId -1).
        /// </summary>
        public override string IsAnyWifiConnected()
        {
            var bWifiEnable = wifiManager.IsWifiEnabled;
            var bSsidValide = wifiManager.ConnectionInfo.NetworkId != -1;
            if (bWifiEnable && bSsidValide)
            {
                return wifiManager.ConnectionInfo.SSID.Replace("\"", "");
            }
            return "";
        }
    }
}
