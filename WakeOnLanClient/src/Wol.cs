/*
 * Sends a Wake-on-LAN magic packet for a MAC address to each broadcast address from HelpUtils,
 * logging success or failure for each address.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Sytazo.IO;

namespace WakeOnLanClient
{
    internal class Wol
    {
        public static void SendMagicPacket(string mac)
        {
            var broadcastIps = HelpUtils.GetBroadcastIps();
            foreach (var ip in broadcastIps)
            {
                try
                {
                    // Parsed inside the loop, so a malformed MAC fails, and is logged, once for
                    // each broadcast address instead of being thrown.
                    var physicalAddress = PhysicalAddress.Parse(mac.ToUpper());
                    var ipAddress = IPAddress.Parse(ip);
                    physicalAddress.SendWol(ipAddress);
                    Log.Info("唤醒包已发送，IP：" + ip + "，MAC：" + mac.ToUpper());
                }
                catch (Exception)
                {
                    Log.Info("唤醒包发送失败，IP：" + ip + "，MAC：" + mac.ToUpper());
                }
            }
        }
    }
}
