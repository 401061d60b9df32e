/*
 * Handles UDP messaging. A timer loop raises SendDataHandler every 20 seconds, a listener raises
 * ReceiveStringInfo for each datagram on a port, and Send can wrap a payload in an SSDP-style
 * NOTIFY header. Both loops share the _stopListen flag, so one Stop call ends both, but each loop
 * sees the flag only after its current delay or receive completes. An error inside a loop ends
 * that loop and is passed to the log action instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using Sytazo.IO;
using System.Net;

namespace WakeOnLanClient
{
    class UdpMultiServer
    {
        private bool _stopListen = false;
        public event EventHandler<string> ReceiveStringInfo;
        public string Header(string ip, string port)
        {
            return "NOTIFY * HTTP/1.1\r\nCACHE-CONTROL: max-age=1800\r\nUSN: norverexdms8b1faa6483dbdf68a804a6df4ed\r\nNTS: ssdp:alive\r\nST: _norverexdmscast._udp\r\nUSER-AGENT: Windows_WakeUp_1.0\r\nHOST: " + ip + ":" + port + "\r\n";
        }

        public event EventHandler SendDataHandler;

        public void Start(Action<string> logAction)
        {
            Task.Run(async () =>
            {
                try
                {
                    while (!_stopListen)
                    {
                        // The delay comes before each raise, so the first SendDataHandler event
                        // fires 20 seconds after Start.
                        await Task.Delay(20000);
                        SendDataHandler?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    logAction?.Invoke(ex.Message);
                }
            });
        }

        public void StartReceive(Action<string> logAction, int port=9018)
        {
            Task.Run(async () =>
            {
                try
                {
                    // One socket for the whole loop, so no datagram is lost between two receives;
                    // it is closed when the loop ends or a receive throws.
                    using UdpClient listener = new UdpClient(AddressFamily.InterNetwork);
                    IPEndPoint localEp = new IPEndPoint(IPAddress.Any, port);
                    listener.Client.Bind(localEp);
                    while (!_stopListen)
                    {
                        var receive = await listener.ReceiveAsync();
                        // Decodes the datagram as ASCII, so any byte above 127 becomes '?'.
                        string message = Encoding.ASCII.GetString(receive.Buffer);
                        ReceiveStringInfo?.Invoke(this, message);
                    }
                }
                catch (Exception ex)
                {
                    logAction?.Invoke(ex.Message);
                }
            });
        }

        public void Send(string message, string ip="239.255.255.150", int port=2990, bool isMulti=true)
        {
            UdpClient client=new UdpClient();
            string multiCastMsg=string.Empty;
            if (isMulti)
            {
                client.EnableBroadcast = true;
                multiCastMsg = Header(ip, port.ToString());
                // The payload goes on a DMS-DATA header line after the NOTIFY header; when isMulti
                // is false, the message is sent unchanged.
                multiCastMsg += $"DMS-DATA: {message}\r\n";
            }
            else
            {
                multiCastMsg = message;
            }
            byte[] buf = Encoding.ASCII.GetBytes(multiCastMsg);
            client.Send(buf, buf.Length, new IPEndPoint(IPAddress.Parse(ip), port));
            client.Close();
            client.Dispose();
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            _stopListen = true;
        }
    }
}
