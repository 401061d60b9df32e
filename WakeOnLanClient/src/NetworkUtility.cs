/*
 * Two reachability probes that return false on any exception instead of throwing.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace WakeOnLanClient
{
    public static class NetworkUtility
    {
        public static bool PingServer(string host)
        {
            try
            {
                using (var ping=new Ping())
                {
                    // Uses a one-second timeout; any status other than Success, including
                    // TimedOut, returns false.
                    var pingReply = ping.Send(host, 1000);
                    return pingReply != null && pingReply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DnsLookup(string host)
        {
            try
            {
                // Only whether the name resolves matters; the returned addresses are discarded.
                Dns.GetHostEntry(host);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
