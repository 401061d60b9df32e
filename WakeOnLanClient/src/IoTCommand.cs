/*
 * Runs a queued command: when its method name contains "wakeup", the JSON parameters are read into
 * IoTParams and Wol.SendMagicPacket is called once for each entry in Macs.
 */
using Newtonsoft.Json;
using System;

namespace WakeOnLanClient
{
    sealed class IoTCommand : ICommand, IWakeCommand
    {
        public CommandInfo CommandInfo { get; set; }

        public event EventHandler<string> CommandError;

        public void Wakeup()
        {
            try
            {
                if (CommandInfo.Method.Contains("wakeup"))
                {
                    var iotParams = JsonConvert.DeserializeObject<IoTParams>(CommandInfo.Params);
                    foreach (var mac in iotParams.Macs)
                    {
                        Wol.SendMagicPacket(mac);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null method or bad JSON, ends the loop, and only its
                // message reaches CommandError subscribers.
                CommandError?.Invoke(this, ex.Message);
            }
        }
    }
}
