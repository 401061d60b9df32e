// Stand-in for the Network List Manager COM interop (NETWORKLIST), which no package serves: the
// members NetworkStateHelper uses, in managed code on System.Net.NetworkInformation.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace NETWORKLIST
{
    [Flags]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40
    }

    public delegate void INetworkListManagerEvents_NetworkConnectivityChangedEventHandler(Guid networkId, NLM_CONNECTIVITY newConnectivity);

    public interface NetworkListManager
    {
        bool IsConnectedToInternet { get; }

        event INetworkListManagerEvents_NetworkConnectivityChangedEventHandler NetworkConnectivityChanged;
    }

    public class NetworkListManagerClass : NetworkListManager
    {
        public NetworkListManagerClass()
        {
            NetworkChange.NetworkAddressChanged += (s, e) => RaiseConnectivityChanged();
            NetworkChange.NetworkAvailabilityChanged += (s, e) => RaiseConnectivityChanged();
        }

        /// <summary>
        /// True when an interface that is up, and neither loopback nor a tunnel, has a gateway.
        /// </summary>
        public bool IsConnectedToInternet => NetworkInterface.GetAllNetworkInterfaces().Any(ni =>
            ni.OperationalStatus == OperationalStatus.Up &&
            ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
            ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
            ni.GetIPProperties().GatewayAddresses.Count > 0);

        public event INetworkListManagerEvents_NetworkConnectivityChangedEventHandler NetworkConnectivityChanged;

        private void RaiseConnectivityChanged()
        {
            NetworkConnectivityChanged?.Invoke(Guid.Empty, IsConnectedToInternet
                ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET
                : NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED);
        }
    }
}
