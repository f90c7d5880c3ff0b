// Stand-in for Xam.Plugin.Connectivity (not served by any registry here): IsConnected from this machine's
// network interfaces (any non-loopback interface that is up). A sandbox with only loopback reads false, so a
// host or test may force the answer with CrossConnectivity.IsConnectedOverride (null = detect).
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static bool? IsConnectedOverride { get; set; }

        public static IConnectivity Current { get; } = new ConnectivityImplementation();

        private sealed class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected => IsConnectedOverride ?? NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
