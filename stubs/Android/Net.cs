// Stand-in for Android networking, location and Play Services (the .NET Android workload can't be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public abstract string Path { get; }

        // "scheme://..." is split as a URI; anything else (a file path) is a path with no scheme.
        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        private sealed class StringUri : Uri
        {
            private readonly string _text;
            private readonly System.Uri _parsed;

            internal StringUri(string text)
            {
                _text = text;
                if (text.Contains("://") && System.Uri.TryCreate(text, UriKind.Absolute, out var parsed)) _parsed = parsed;
            }

            /// <summary>
            /// A string with a scheme but no "//", such as "mailto:x", gives its whole text as Path
            /// here, whereas Android parses it as an opaque URI whose path is null.
            /// </summary>
            public override string Path => _parsed == null ? _text : System.Uri.UnescapeDataString(_parsed.AbsolutePath);
            public override string ToString() => _text;
        }
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1
    }

    public enum NetCapability
    {
        Internet = 12
    }

    public abstract class NetworkSpecifier : Java.Lang.Object
    {
    }

    public sealed class Network : Java.Lang.Object
    {
        internal Network(TransportType transport) => Transport = transport;

        internal TransportType Transport { get; }
    }

    public class NetworkRequest : Java.Lang.Object
    {
        private NetworkRequest(IReadOnlyList<TransportType> transports, NetworkSpecifier specifier)
        {
            Transports = transports;
            Specifier = specifier;
        }

        internal IReadOnlyList<TransportType> Transports { get; }
        internal NetworkSpecifier Specifier { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly List<TransportType> _transports = new List<TransportType>();
            private NetworkSpecifier _specifier;

            public Builder AddTransportType(TransportType transportType)
            {
                _transports.Add(transportType);
                return this;
            }

            /// <summary>
            /// The capability is ignored here, unlike Android, which takes it off the capabilities
            /// the request demands.
            /// </summary>
            public Builder RemoveCapability(NetCapability capability) => this;

            public Builder SetNetworkSpecifier(NetworkSpecifier networkSpecifier)
            {
                _specifier = networkSpecifier;
                return this;
            }

            public NetworkRequest Build() => new NetworkRequest(_transports.ToList(), _specifier);
        }
    }

    // Over AndroidDevice's Wi-Fi state. RequestNetwork (with a WifiNetworkSpecifier, the only request made) connects
    // when an access point with that SSID is in range and the passphrase is its key (OnAvailable), else calls
    // OnUnavailable. Callbacks registered with RegisterNetworkCallback hear OnAvailable as Wi-Fi connects.
    public class ConnectivityManager : Java.Lang.Object
    {
        private static readonly object Gate = new object();
        private static readonly List<(NetworkRequest Request, NetworkCallback Callback)> Registered = new List<(NetworkRequest, NetworkCallback)>();

        static ConnectivityManager()
        {
            Instrumentation.Resetting += () =>
            {
                lock (Gate) Registered.Clear();
            };
        }

        internal ConnectivityManager() { }

        // Wi-Fi when connected, else the mobile network.
        public Network ActiveNetwork => new Network(AndroidDevice.CurrentSsid != null ? TransportType.Wifi : TransportType.Cellular);

        /// <summary>
        /// Returns true without binding anything, unlike Android, which routes the process's
        /// traffic over the given network.
        /// </summary>
        public bool BindProcessToNetwork(Network network) => true;

        public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback networkCallback)
        {
            lock (Gate) Registered.Add((request, networkCallback));
            var current = ActiveNetwork;
            if (Matches(request, current))
                Instrumentation.Post(() => networkCallback.OnAvailable(current));
        }

        /// <summary>
        /// A request without a WifiNetworkSpecifier fails at the cast in the posted action here,
        /// whereas Android would look for any network matching the request. No connect dialog is
        /// shown, and OnUnavailable comes at once.
        /// </summary>
        public void RequestNetwork(NetworkRequest request, NetworkCallback networkCallback) => Instrumentation.Post(() =>
        {
            var wifi = (WifiNetworkSpecifier)request.Specifier;
            if (AndroidDevice.WifiEnabled && AndroidDevice.KeyMatches(wifi.Ssid, wifi.Passphrase))
            {
                AndroidDevice.SetConnected(wifi.Ssid);
                networkCallback.OnAvailable(new Network(TransportType.Wifi));
            }
            else networkCallback.OnUnavailable();
        });

        /// <summary>
        /// Only the transport is compared, and capabilities and specifier are ignored. A request
        /// with no transport type matches nothing here, while on Android it matches a network of
        /// any transport.
        /// </summary>
        private static bool Matches(NetworkRequest request, Network network) => request.Transports.Contains(network.Transport);

        internal static void OnWifiConnected()
        {
            var wifi = new Network(TransportType.Wifi);
            List<NetworkCallback> callbacks;
            lock (Gate) callbacks = Registered.Where(r => Matches(r.Request, wifi)).Select(r => r.Callback).ToList();
            if (callbacks.Count == 0) return;
            Instrumentation.Post(() =>
            {
                foreach (var callback in callbacks) callback.OnAvailable(wifi);
            });
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }
            public virtual void OnUnavailable() { }
        }
    }
}

namespace Android.Net.Wifi
{
    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(string ssid) => Ssid = ssid;

        public string Ssid { get; }
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        // Quoted, as on Android: "\"name\"".
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public int Priority { get; set; }
        public int NetworkId { get; set; } = -1;
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal const string UnknownSsid = "<unknown ssid>";

        internal WifiInfo(string ssid, int networkId)
        {
            SSID = ssid;
            NetworkId = networkId;
        }

        // Quoted ("\"name\""), or "<unknown ssid>" when not connected.
        public string SSID { get; }
        // -1 when not connected.
        public int NetworkId { get; }
    }

    public class WifiNetworkSpecifier : NetworkSpecifier
    {
        private WifiNetworkSpecifier(string ssid, string passphrase)
        {
            Ssid = ssid;
            Passphrase = passphrase;
        }

        internal string Ssid { get; }
        internal string Passphrase { get; }

        public class Builder : Java.Lang.Object
        {
            private string _ssid;
            private string _passphrase;

            public Builder SetSsid(string ssid)
            {
                _ssid = ssid;
                return this;
            }

            public Builder SetWpa2Passphrase(string passphrase)
            {
                _passphrase = passphrase;
                return this;
            }

            public WifiNetworkSpecifier Build() => new WifiNetworkSpecifier(_ssid, _passphrase);
        }
    }

    // Over AndroidDevice's Wi-Fi state; every call works whatever the SDK level (as for an app targeting API < 29).
    // StartScan broadcasts SCAN_RESULTS to the registered receivers; ScanResults are the access points in range.
    public class WifiManager : Java.Lang.Object
    {
        public const string NetworkStateChangedAction = "android.net.wifi.STATE_CHANGE";
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string SupplicantConnectionChangeAction = "android.net.wifi.supplicant.CONNECTION_CHANGE";

        internal WifiManager() { }

        public bool IsWifiEnabled => AndroidDevice.WifiEnabled;

        public IList<ScanResult> ScanResults
            => AndroidDevice.WifiEnabled ? AndroidDevice.AccessPoints.Select(a => new ScanResult(a.Ssid)).ToList() : new List<ScanResult>();

        public IList<WifiConfiguration> ConfiguredNetworks => AndroidDevice.SavedNetworks.ToList();

        public WifiInfo ConnectionInfo => AndroidDevice.ConnectionInfo();

        public bool SetWifiEnabled(bool enabled)
        {
            AndroidDevice.WifiEnabled = enabled;
            return true;
        }

        public bool StartScan()
        {
            if (!AndroidDevice.WifiEnabled) return false;
            Application.Context.SendBroadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }

        public int AddNetwork(WifiConfiguration config) => AndroidDevice.AddNetwork(config);
        public bool RemoveNetwork(int netId) => AndroidDevice.RemoveNetwork(netId);
        public bool EnableNetwork(int netId, bool attemptConnect) => AndroidDevice.EnableNetwork(netId, attemptConnect);
        public bool Disconnect() => AndroidDevice.Disconnect();
        public bool Reconnect() => AndroidDevice.Reconnect();
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal LocationManager() { }

        /// <summary>
        /// The provider argument is ignored, so every provider reports the GPS state, unlike
        /// Android, where each provider (such as "network") has its own enabled state.
        /// </summary>
        public bool IsProviderEnabled(string provider) => AndroidDevice.GpsEnabled;
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int ServiceInvalid = 9;
        public const int ServiceUpdating = 18;
    }

    // Play Services are there (ConnectionResult.Success).
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode)
            => errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceUpdateRequired
               || errorCode == ConnectionResult.ServiceDisabled || errorCode == ConnectionResult.ServiceInvalid
               || errorCode == ConnectionResult.ServiceUpdating;

        public string GetErrorString(int errorCode) => errorCode switch
        {
            ConnectionResult.Success => "SUCCESS",
            ConnectionResult.ServiceMissing => "SERVICE_MISSING",
            ConnectionResult.ServiceUpdateRequired => "SERVICE_VERSION_UPDATE_REQUIRED",
            ConnectionResult.ServiceDisabled => "SERVICE_DISABLED",
            ConnectionResult.ServiceInvalid => "SERVICE_INVALID",
            ConnectionResult.ServiceUpdating => "SERVICE_UPDATING",
            _ => $"UNKNOWN_ERROR_CODE({errorCode})"
        };
    }
}

namespace Android.Gms.Common.Apis
{
    public sealed class Api : Java.Lang.Object
    {
        internal Api() { }
    }

    public class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        private GoogleApiClient() { }

        /// <summary>
        /// Connect and Disconnect do nothing here, unlike Play Services, where Connect starts an
        /// asynchronous connection and Disconnect ends it.
        /// </summary>
        public void Connect() { }

        public void Disconnect() { }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public Builder AddApi(Api api) => this;

            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }

    // com.google.android.gms.common.api.Status.
    public class Statuses : Java.Lang.Object
    {
        internal Statuses(int statusCode) => StatusCode = statusCode;

        public int StatusCode { get; }

        // The "turn on location" dialog: the activity pauses, the user accepts (GPS turns on), OnActivityResult(requestCode,
        // Ok, null) is called and the activity resumes.
        public void StartResolutionForResult(Activity activity, int requestCode) => Instrumentation.Post(() =>
        {
            var wasResumed = activity.State == ActivityState.Resumed;
            if (wasResumed) activity.PerformPause();
            AndroidDevice.GpsEnabled = true;
            activity.DeliverActivityResult(requestCode, Result.Ok, null);
            if (wasResumed && !activity.IsFinishing) activity.PerformResume();
        });
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityBalancedPowerAccuracy = 102;

        private LocationRequest() { }

        public static LocationRequest Create() => new LocationRequest();

        /// <summary>
        /// These setters keep nothing here, unlike Play Services, where they set the priority and
        /// intervals of location updates.
        /// </summary>
        public LocationRequest SetPriority(int priority) => this;
        public LocationRequest SetInterval(long millis) => this;
        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public class LocationSettingsRequest : Java.Lang.Object
    {
        private LocationSettingsRequest() { }

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The added request and the always-show flag are dropped here, while Play Services
            /// keep them in the settings request they build.
            /// </summary>
            public Builder AddLocationRequest(LocationRequest request) => this;
            public Builder SetAlwaysShow(bool show) => this;
            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public class LocationSettingsResult : Java.Lang.Object
    {
        internal LocationSettingsResult(Statuses status) => Status = status;

        public Statuses Status { get; }
    }

    public interface ISettingsApi : Android.Runtime.IJavaObject
    {
        // Success when location is on (AndroidDevice.GpsEnabled), else RESOLUTION_REQUIRED.
        Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest);
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();
        public static ISettingsApi SettingsApi { get; } = new SettingsApiImpl();

        private sealed class SettingsApiImpl : Java.Lang.Object, ISettingsApi
        {
            public Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest)
                => Task.FromResult(new LocationSettingsResult(new Statuses(AndroidDevice.GpsEnabled
                    ? CommonStatusCodes.Success
                    : CommonStatusCodes.ResolutionRequired)));
        }
    }
}
