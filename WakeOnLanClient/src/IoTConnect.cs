/*
 * Connects the device to an IoT platform through the singleton IoT component and turns the
 * component's callbacks into this program's events. ConnectIot must run after IotConfig is set. It
 * checks for a trace id, initialises the component, registers with the product key and secret, and
 * then starts authentication. The result arrives later in OnConnectState, which asks the platform
 * for this server's remote id through a service call; a positive id starts the command service and
 * raises RemoteIdEvent. Device requests from the platform are wrapped as commands and queued on
 * that same service, and a failure at any step is reported through ErrorEvent.
 */
using System;
using IoTLib;
using Newtonsoft.Json;
using Sytazo.IO;

namespace WakeOnLanClient
{
    public class IotConnect
    {
        /// <summary>
        /// Raised with the id that the platform returns for this server, once authentication and
        /// the upload call have both succeeded.
        /// </summary>
        public EventHandler<int> RemoteIdEvent;
        /// <summary>
        /// Carries a short English message for each failed step; ConnectIot and OnConnectState
        /// return right after raising it.
        /// </summary>
        public EventHandler<string> ErrorEvent;
        /// <summary>
        /// A struct, so assigning it copies the values; the handlers read IsOpenIoTDebug from it,
        /// and ConnectIot and OnConnectState read the connection values.
        /// </summary>
        public ConfigJson IotConfig { get; set; }

        /// <summary>
        /// Receives the commands built in OnRequestEvent; it is started only after a positive
        /// remote id and stopped by DisconnectIot.
        /// </summary>
        private readonly IoTCommandService _iotService = new IoTCommandService();
        /// <summary>
        /// Subscribes to the shared IoT instance's events; each IotConnect adds its own handlers,
        /// and this class never removes them.
        /// </summary>
        public IotConnect()
        {
            IoT.Instance().LogEvent += OnLogEvent;
            IoT.Instance().BasicEvent += OnBasicEvent;
            IoT.Instance().RequestEvent += OnRequestEvent;
            IoT.Instance().ResponseEvent += OnResponseEvent;
            IoT.Instance().TopicEvent += OnTopicEvent;
            IoT.Instance().ConnectStateEvent += OnConnectState;
        }

        /// <summary>
        /// 初始化IoT组件，注册设备并发起认证连接
        /// </summary>
        public void ConnectIot()
        {
            // Without a trace id, no connection is attempted and no IoT call is made.
            var traceId = HelpUtils.GetTraceId();
            if (string.IsNullOrEmpty(traceId))
            {
                ErrorEvent?.Invoke(this, "get device trace id failed");
                return;
            }
            IoT.Instance().InitIoT(IotConfig.RigisterUri, HelpUtils.GetDeviceInfo().ToArray());
            // Registration uses the product credentials; if it fails, authentication is skipped.
            if (!IoT.Instance().RegDeviceToIoT(new IoTProductAuth {productKey = IotConfig.ProductKey,productSecret = IotConfig.ProductSecret}))
            {
                ErrorEvent?.Invoke(this, "device regist iot failed");
                return;
            }

            // No result is returned here; the outcome comes back through ConnectStateEvent into
            // OnConnectState.
            IoT.Instance().AuthenticateInIoT(new CliIoTConfig
            {
                host = IotConfig.BrokerHost,
                version = IotConfig.BrokerVersion,
                deviceName = IotConfig.ServerName,
            });
        }

        /// <summary>
        /// 断开IoT连接并停止指令服务
        /// </summary>
        public void DisconnectIot()
        {
            DisposeIot();
            _iotService.Stop();
        }

        /// <summary>
        /// 程序退出时调用，释放资源
        /// </summary>
        private void DisposeIot()
        {
            IoT.Instance().Stop();
        }

        /// - LogEvent 返回组件内部日志
        /// - BasicEvent 基础通讯协议 启动，心跳，停止
        /// - RequestEvent 上报功能属性，执行设备指令
        /// - ResponseEvent 请求功能属性服务调用返回
        /// - TopicEvent 非TSL格式数据上报下发
        /// - ConnectStateEvent 返回组件连接IoT状态
        private void OnLogEvent(LogArgs logArgs)
        {
            // Component logs are written only when IsOpenIoTDebug is set in the config.
            if (IotConfig.IsOpenIoTDebug)
                Log.Info($"IoT内部日志:Func:{logArgs.Func},File:{logArgs.File},Content:{logArgs.Content},line:{logArgs.Line},severity:{logArgs.Severity}");
        }

        private void OnBasicEvent(BasicArgs basicArgs)
        {
            if (IotConfig.IsOpenIoTDebug)
                Log.Info($"IoT内部日志BasicArgs:{basicArgs.TslBasic}");
        }

        private void OnRequestEvent(TslRequestArgs reqArgs)
        {
            // The request is cast to IoTTslRequest, and its method and params become the command's
            // info unchanged.
            var request = (IoTTslRequest)reqArgs.TslRequest;
            var ioTCommand = new IoTCommand
            {
                CommandInfo = new CommandInfo
                {
                    Method = request.method,
                    Params = request.@params,
                }
            };
            // On failure, the handler logs the method and raw params taken from the command that
            // raised the error.
            ioTCommand.CommandError+= (s, e) =>
            {
                Log.Fatal("执行IoT指令失败:方法及参数["+((ICommand)s).CommandInfo.Method+","+((ICommand)s).CommandInfo.Params+"]");
            };
            // Queued commands are handled by _iotService, which OnConnectState starts only after a
            // valid id.
            _iotService.AddCommand(ioTCommand);
        }

        private void OnResponseEvent(TslReponseArgs resArgs)
        {
            if (IotConfig.IsOpenIoTDebug)
                Log.Info($"IoT内部日志TslReponseArgs:{resArgs.TslRequest}");
        }

        private void OnTopicEvent(TopicArgs topicArgs)
        {
            if (IotConfig.IsOpenIoTDebug)
                Log.Info("IoT内部日志TopicArgs:" + topicArgs.Topic);
        }

        private void OnConnectState(bool isConnected)
        {
            // A false state is reported as an authentication failure, and no service call is made.
            if (!isConnected)
            {
                ErrorEvent?.Invoke(this, "device authentic failed");
                return;
            }

            // The device id from authentication is reused as the trace id of the upload call.
            IoTDeviceAuth authData = (IoTDeviceAuth)IoT.Instance().DeviceAuthProperty;
            // Boxed as ValueType so that ServiceCall can fill it through the ref argument; it is
            // unboxed below.
            ValueType rspValue = new IoTTslResponse();
            // The params string is JSON such as {"name":"srv","bindCode":"123456"}, built from
            // ServerName and BindingCode.
            bool success = IoT.Instance().ServiceCall(new IoTTslBasic
            {
                version = IotConfig.BasicVersion,
                traceId = authData.deviceId
            }, new IoTTslRequest
            {
                method = "uploadWakeServerInfo",
                @params = JsonConvert.SerializeObject(new { name = IotConfig.ServerName, bindCode = IotConfig.BindingCode })
            },ref rspValue);
            IoTTslResponse rspData = (IoTTslResponse)rspValue;

            // A failed call ends here, and the response is not parsed.
            if (!success)
            {
                ErrorEvent?.Invoke(this, "get device id failed");
                return;
            }
            try
            {
                // The response data must be JSON with an id field, e.g. {"id":42} yields 42;
                // invalid JSON throws and is handled by the catch below.
                var rspId = JsonConvert.DeserializeObject<Body>(rspData.data).Id;
                // Zero or a negative id counts as failure, so the command service starts only for
                // a positive id.
                if (rspId > 0)
                {
                    _iotService.Start();
                    RemoteIdEvent?.Invoke(this, rspId);
                }
                else
                {
                    ErrorEvent?.Invoke(this, "get device id failed");
                    Log.Fatal($"device id:{rspId}");
                }
            }
            catch (Exception e)
            {
                ErrorEvent?.Invoke(this, "get device id failed");
                Log.Fatal("device id:" + e.Message);
            }
        }
    }
}
