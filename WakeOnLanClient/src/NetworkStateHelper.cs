/*
 * Tracks whether the machine has internet access through the Windows Network List Manager COM
 * object, and raises NetworkStateChanged only when that state flips. The static constructor
 * creates the manager and then reads the first state and subscribes on a background task, so
 * IsConnectedToInternet can read false until that task runs.
 */
using System;
using System.Threading.Tasks;
using NETWORKLIST;

namespace WakeOnLanClient
{
    public static class NetworkStateHelper
    {
        private static readonly NETWORKLIST.NetworkListManager m_network;
        public static EventHandler<NetworkAvailableEventArgs> NetworkStateChanged;

        static NetworkStateHelper()
        {
            m_network = new NetworkListManagerClass();
            Task.Run(() =>
            {
                IsConnectedToInternet = m_network.IsConnectedToInternet;
                m_network.NetworkConnectivityChanged += Network_NetworkConnectivityChanged;
            });
        }

        private static void Network_NetworkConnectivityChanged(Guid networkId, NLM_CONNECTIVITY newConnectivity)
        {
            var state = m_network.IsConnectedToInternet;
            // Connectivity events that leave the internet state unchanged are dropped, so
            // subscribers see only true/false transitions; the sender is null.
            if (state != IsConnectedToInternet)
            {
                IsConnectedToInternet = state;
                NetworkStateChanged?.Invoke(null,new NetworkAvailableEventArgs(state));
            }
        }

        public static bool IsConnectedToInternet { get; private set; }
    }

    public class NetworkAvailableEventArgs : EventArgs
    {
        public bool NetworkAvailable { get; private set; }

        public NetworkAvailableEventArgs(bool networkAvailable)
        {
            NetworkAvailable = networkAvailable;
        }
    }
}
