// Stands in for Plugin.Connectivity.CrossConnectivity: whether the device has a network, read from
// the machine's own network interfaces.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        /// <summary>
        /// True while some network interface other than loopback or a tunnel is up.
        /// </summary>
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
