/*
 * Gathers machine facts through WMI and the network stack. GetTraceId joins, in order, the first
 * string value of the processor ID, the memory serial and the disk serial, each read by
 * GetWmiProperty and collected by GetDeviceInfo. GetBroadcastIps keeps Ethernet and Wi-Fi
 * interfaces whose connector WMI reports as present, and returns one IPv4 broadcast address per
 * distinct subnet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WakeOnLanClient
{
    public static class HelpUtils
    {
        public static string GetTraceId()
        {
            var data = GetDeviceInfo();
            string traceId = string.Empty;
            // Values are appended with no separator, so "ABC" and "123" give "ABC123"; if WMI
            // yields nothing, the result is an empty string.
            data.ForEach(x => { traceId += x; });
            return traceId;
        }

        public static List<string> GetDeviceInfo()
        {
            // A value that is missing or empty is skipped, so the list holds zero to three items,
            // and later values move up when one is absent.
            var result = new List<string>();

            string processorId = GetWmiProperty("Win32_Processor", "ProcessorId");
            if (!string.IsNullOrEmpty(processorId))
            {
                result.Add(processorId);
            }

            string phymemId = GetWmiProperty("Win32_PhysicalMemory", "SerialNumber");
            if (!string.IsNullOrEmpty(phymemId))
            {
                result.Add(phymemId);
            }

            string diskdriveId = GetWmiProperty("Win32_DiskDrive", "SerialNumber");
            if (!string.IsNullOrEmpty(diskdriveId))
            {
                result.Add(diskdriveId);
            }
            return result;
        }

        public static string GetWmiProperty(string wmiClassName, string property)
        {
            string result = string.Empty;
            using var wmi = new ManagementClass(wmiClassName);
            using var objCol = wmi.GetInstances();
            foreach (var obj in objCol)
            {
                // Instances whose property is null or not a string are passed over. The first
                // string found wins and ends the loop; if none is found, the empty string is
                // returned.
                if (!(obj[property] is string singleObj))
                {
                    continue;
                }

                result = singleObj;
                break;
            }
            return result;
        }

        public static IList<string> GetBroadcastIps()
        {
            var broadCastAdds = new List<string>();

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!ConnectorPresent(ni))
                {
                    continue;
                }

                if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                {
                    continue;
                }

                foreach (var addr in ni.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    // Loopback and addresses whose text begins with "169." are left out.
                    if (addr.Address.ToString().Contains("127.0.0.1")
                        || addr.Address.ToString().IndexOf("169.") == 0)
                    {
                        continue;
                    }

                    byte[] address = addr.Address.GetAddressBytes();
                    byte[] mask = addr.IPv4Mask.GetAddressBytes();
                    for (int i = 0; i < address.Length; i++)
                    {
                        address[i] = (byte)(~mask[i] | address[i]);
                    }
                    var broadCast = new IPAddress(address);

                    // Two addresses on the same subnet give the same broadcast address, so it is
                    // added only once.
                    if (broadCastAdds.Any(x => x == broadCast.ToString()))
                    {
                        continue;
                    }

                    broadCastAdds.Add(broadCast.ToString());
                }
            }
            return broadCastAdds;
        }

        /// <summary>
        /// 从Win8开始使用注册表枚举可见接口
        /// </summary>
        /// <param name="ni">NetworkInterface实例</param>
        /// <returns>bool型:true:物理网卡，在使用中，false:虚拟网卡</returns>
        private static bool ConnectorPresent(NetworkInterface ni)
        {
            var scope = new ManagementScope(@"\\localhost\root\StandardCimv2");

            // Backslashes and single quotes in the adapter ID are escaped so that it fits inside
            // the quoted WQL string.
            string deviceId = (ni.Id ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var query = new ObjectQuery($"SELECT * FROM MSFT_NetAdapter WHERE ConnectorPresent = True AND DeviceID = '{deviceId}'");
            using var searcher = new ManagementObjectSearcher(scope, query);
            using var adapters = searcher.Get();
            // A new WMI query runs for each interface. Any matching MSFT_NetAdapter row counts as
            // the connector being present.
            return adapters.Count > 0;
        }
    }
}
