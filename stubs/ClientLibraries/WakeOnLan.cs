// Stand-in for the SendWol extension of the WakeOnLan package (not served by any registry here).
// Not the package's own code.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Net
{
    public static class PhysicalAddressExtensions
    {
        /// <summary>
        /// Sends the magic packet (six 0xFF bytes, then the MAC sixteen times) by UDP to port 9 of
        /// address.
        /// </summary>
        public static void SendWol(this PhysicalAddress physicalAddress, IPAddress address)
        {
            var mac = physicalAddress.GetAddressBytes();
            var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)).ToArray();
            using (var client = new UdpClient(address.AddressFamily) { EnableBroadcast = true })
            {
                client.Send(packet, packet.Length, new IPEndPoint(address, 9));
            }
        }
    }
}
