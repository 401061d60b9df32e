/*
 * Wraps two native clients behind one shared IoT instance: an HTTP client that registers a device
 * with product credentials, and an MQTT client that opens a session and sends service calls. The
 * expected order is Instance, InitIoT, RegDeviceToIoT, AuthenticateInIoT, then ServiceCall any
 * number of times, and Stop. Registration stores the returned device credentials as a boxed
 * IoTDeviceAuth, and the connect step reads them back from there. Outcomes reach callers through
 * events: connection state is raised after a connect attempt, and requests arriving from the
 * native MQTT client are wrapped in TslRequestArgs. The argument classes copy native character
 * data into managed strings when they are built, and the instance owns the native client pointers
 * until FreeMemory releases them.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace IoTLib
{
    public class LogArgs : EventArgs
    {
        private string _file;
        private int _line;
        private string _func;
        private int _severity;
        private string _content;

        /// <summary>
        /// Each native string is copied into a managed string here, so the arguments stay valid
        /// after the native buffers that held them are released; file, func and content are read up
        /// to their terminating zero byte.
        /// </summary>
        public unsafe LogArgs(sbyte* file, int line, sbyte* func, int severity, sbyte* content)
        {
            this._file = new string(file);
            this._line = line;
            this._func = new string(func);
            this._severity = severity;
            this._content = new string(content);
        }

        public string File
        {
            get
            {
                return this._file;
            }
        }

        public int Line
        {
            get
            {
                return this._line;
            }
        }

        public string Func
        {
            get
            {
                return this._func;
            }
        }

        public int Severity
        {
            get
            {
                return this._severity;
            }
        }

        public string Content
        {
            get
            {
                return this._content;
            }
        }
    }

    public class TopicArgs : EventArgs
    {
        private string _topic;

        /// <summary>
        /// The topic is a native string object whose length sits at byte offset 0x10 and capacity
        /// at 0x14. The characters live either inline at the start of the object or behind a
        /// pointer stored there.
        /// </summary>
        public unsafe TopicArgs(std.NativeStringBuffer* topic)
        {
            sbyte* buf;
            uint size = *(uint*)((byte*)topic + 0x10);
            uint capacity = *(uint*)((byte*)topic + 0x14);
            // A capacity of 16 or more means the first field is a pointer to the characters. Below
            // that they are stored in place; for example, with size 5 and capacity 15, the 5 bytes
            // are read from the object itself.
            if (capacity >= 0x10)
            {
                buf = *(sbyte**)topic;
            }
            else
            {
                buf = (sbyte*)topic;
            }
            // Exactly size bytes are copied, so no terminating zero is needed in the native
            // buffer.
            this._topic = new string(buf, 0, (int)size);
        }

        public string Topic
        {
            get
            {
                return this._topic;
            }
        }
    }

    public class BasicArgs : EventArgs
    {
        private ValueType _iotBasic;

        public ValueType TslBasic
        {
            get
            {
                return this._iotBasic;
            }
        }
    }

    public class TslRequestArgs : EventArgs
    {
        /// <summary>
        /// Holds a boxed IoTTslRequest, as built by OnNativeRequest; readers cast TslRequest back
        /// to that struct.
        /// </summary>
        private ValueType _iotRequest;

        public TslRequestArgs(ValueType iotRequest)
        {
            this._iotRequest = iotRequest;
        }

        public ValueType TslRequest
        {
            get
            {
                return this._iotRequest;
            }
        }
    }

    public class TslReponseArgs : EventArgs
    {
        private ValueType _iotRes;

        public ValueType TslRequest
        {
            get
            {
                return this._iotRes;
            }
        }
    }

    /// <summary>
    /// Filled by RegDeviceToIoT from the registration result and read back by AuthenticateInIoT to
    /// connect.
    /// </summary>
    public struct IoTDeviceAuth
    {
        public string productKey;
        public string deviceId;
        public string deviceSecret;
    }

    public struct IoTProductAuth
    {
        public string productKey;
        public string productSecret;
    }

    /// <summary>
    /// ServiceCall sends only traceId and version from this struct; deviceId is not passed on.
    /// </summary>
    public struct IoTTslBasic
    {
        public string traceId;
        public string version;
        public string deviceId;
    }

    /// <summary>
    /// Used in both directions: ServiceCall sends it, and OnNativeRequest builds one from an
    /// incoming request.
    /// </summary>
    public struct IoTTslRequest
    {
        public string method;
        public string @params;
    }

    /// <summary>
    /// ServiceCall assigns all three fields from the native reply before boxing it into the
    /// caller's response.
    /// </summary>
    public struct IoTTslResponse
    {
        public string code;
        public string message;
        public string data;
    }

    public delegate void TslTopicCallback(TopicArgs topicArgs);

    /// <summary>
    /// The bool is marshalled as a single byte.
    /// </summary>
    public delegate void ConnectStateCallback([MarshalAs(UnmanagedType.U1)] bool isConnected);

    public delegate void TslBasicCallback(BasicArgs basicArgs);

    public delegate void TslReqestCallback(TslRequestArgs reqArgs);

    public delegate void TslResponseCallback(TslReponseArgs resArgs);

    public delegate void MyLogCallBack(LogArgs logArgs);

    /// <summary>
    /// AuthenticateInIoT reads only host from this config.
    /// </summary>
    public struct CliIoTConfig
    {
        public string host;
        public string version;
        public string deviceName;
        public ValueType device;
    }

    public class IoT
    {
        /// <summary>
        /// The single shared instance, set once by Instance and never cleared.
        /// </summary>
        private static IoT _pIoT = null;
        private MyLogCallBack pLogCallback;
        private TslTopicCallback pTopicCallback;
        private TslBasicCallback pBasicCallback;
        private TslReqestCallback pRequestCallback;
        private TslResponseCallback pResponseCallback;
        private ConnectStateCallback pConnectStateCallback;
        /// <summary>
        /// Native HTTP client created by InitIoT; null until then and after FreeMemory.
        /// </summary>
        private unsafe IoTHttp* _pIoTHttp;
        /// <summary>
        /// Native MQTT client created by AuthenticateInIoT; ServiceCall returns false while it is
        /// null.
        /// </summary>
        private unsafe IoTMqtt* _pIoTMqtt;
        /// <summary>
        /// Null until a registration succeeds; it then holds a boxed IoTDeviceAuth that FreeMemory
        /// does not clear.
        /// </summary>
        private ValueType _ioTDeviceAuth;
        private readonly object _eventLock = new object();

        /// <summary>
        /// Each client is destroyed before DeleteSized releases its memory. The pointer is then
        /// nulled, so repeated calls from Stop, InitIoT or Dispose skip it instead of freeing it
        /// twice.
        /// </summary>
        private unsafe void FreeMemory()
        {
            if (this._pIoTHttp != null)
            {
                NativeModule.DestroyIoTHttp(this._pIoTHttp);
                NativeModule.DeleteSized(this._pIoTHttp, 4u);
                this._pIoTHttp = null;
            }
            if (this._pIoTMqtt != null)
            {
                NativeModule.DestroyIoTMqtt(this._pIoTMqtt);
                NativeModule.DeleteSized(this._pIoTMqtt, 4u);
                this._pIoTMqtt = null;
            }
        }

        /// <summary>
        /// Private so that Instance is the only way to get an object. It allocates nothing native,
        /// so an instance dropped by a lost race in Instance holds no native resources.
        /// </summary>
        private unsafe IoT()
        {
            this._pIoTHttp = null;
            this._pIoTMqtt = null;
        }

        public ValueType DeviceAuthProperty
        {
            get
            {
                return this._ioTDeviceAuth;
            }
        }

        public event ConnectStateCallback ConnectStateEvent
        {
            add
            {
                // The add and remove accessors rewrite the delegate field under one lock, so
                // subscribing from several threads at once keeps every handler.
                lock (this._eventLock)
                {
                    this.pConnectStateCallback = (ConnectStateCallback)Delegate.Combine(this.pConnectStateCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pConnectStateCallback = (ConnectStateCallback)Delegate.Remove(this.pConnectStateCallback, value);
                }
            }
        }

        /// <summary>
        /// A null check guards each raise method, so raising with no subscribers does nothing.
        /// The field is read once, so a handler removed meanwhile cannot leave it null at the call.
        /// </summary>
        public void raise_ConnectStateEvent([MarshalAs(UnmanagedType.U1)] bool isConnected)
        {
            this.pConnectStateCallback?.Invoke(isConnected);
        }

        public event MyLogCallBack LogEvent
        {
            add
            {
                lock (this._eventLock)
                {
                    this.pLogCallback = (MyLogCallBack)Delegate.Combine(this.pLogCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pLogCallback = (MyLogCallBack)Delegate.Remove(this.pLogCallback, value);
                }
            }
        }

        public void raise_LogEvent(LogArgs logArgs)
        {
            this.pLogCallback?.Invoke(logArgs);
        }

        public event TslTopicCallback TopicEvent
        {
            add
            {
                lock (this._eventLock)
                {
                    this.pTopicCallback = (TslTopicCallback)Delegate.Combine(this.pTopicCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pTopicCallback = (TslTopicCallback)Delegate.Remove(this.pTopicCallback, value);
                }
            }
        }

        public void raise_TopicEvent(TopicArgs topicArgs)
        {
            this.pTopicCallback?.Invoke(topicArgs);
        }

        public event TslBasicCallback BasicEvent
        {
            add
            {
                lock (this._eventLock)
                {
                    this.pBasicCallback = (TslBasicCallback)Delegate.Combine(this.pBasicCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pBasicCallback = (TslBasicCallback)Delegate.Remove(this.pBasicCallback, value);
                }
            }
        }

        public void raise_BasicEvent(BasicArgs basicArgs)
        {
            this.pBasicCallback?.Invoke(basicArgs);
        }

        public event TslReqestCallback RequestEvent
        {
            add
            {
                lock (this._eventLock)
                {
                    this.pRequestCallback = (TslReqestCallback)Delegate.Combine(this.pRequestCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pRequestCallback = (TslReqestCallback)Delegate.Remove(this.pRequestCallback, value);
                }
            }
        }

        public void raise_RequestEvent(TslRequestArgs reqArgs)
        {
            this.pRequestCallback?.Invoke(reqArgs);
        }

        public event TslResponseCallback ResponseEvent
        {
            add
            {
                lock (this._eventLock)
                {
                    this.pResponseCallback = (TslResponseCallback)Delegate.Combine(this.pResponseCallback, value);
                }
            }
            remove
            {
                lock (this._eventLock)
                {
                    this.pResponseCallback = (TslResponseCallback)Delegate.Remove(this.pResponseCallback, value);
                }
            }
        }

        public void raise_ResponseEvent(TslReponseArgs resArgs)
        {
            this.pResponseCallback?.Invoke(resArgs);
        }

        /// <summary>
        /// Creates the instance lazily; when two threads make the first call at the same moment,
        /// only the first instance stored is kept and both get it.
        /// </summary>
        public static IoT Instance()
        {
            if (IoT._pIoT == null)
            {
                // A second thread that also saw null builds its own instance, but CompareExchange
                // stores it only if the field is still null, so that instance is discarded.
                Interlocked.CompareExchange(ref IoT._pIoT, new IoT(), null);
            }
            return IoT._pIoT;
        }

        /// <summary>
        /// Frees the clients of an earlier session, then creates the HTTP client that registers
        /// the device described by deviceInfo at registerUri.
        /// </summary>
        public unsafe void InitIoT(string registerUri, string[] deviceInfo)
        {
            // Freeing first keeps the old clients from being overwritten and lost; it also drops
            // any open MQTT session.
            this.FreeMemory();
            this._pIoTHttp = NativeModule.CreateIoTHttp(registerUri, deviceInfo);
        }

        /// <summary>
        /// Registers the device with the product's credentials and keeps the device credentials
        /// it is given as DeviceAuthProperty. False when InitIoT has not run or the service refuses.
        /// </summary>
        public unsafe bool RegDeviceToIoT(IoTProductAuth productAuth)
        {
            string deviceId;
            string deviceSecret;
            // Short-circuit evaluation means the native register call is never reached with a null
            // client.
            if (this._pIoTHttp == null ||
                !NativeModule.IoTHttpRegister(this._pIoTHttp, productAuth.productKey, productAuth.productSecret, out deviceId, out deviceSecret))
            {
                return false;
            }
            // The service returns only the id and secret, so the product key is copied from the
            // request to complete the credentials.
            this._ioTDeviceAuth = new IoTDeviceAuth
            {
                productKey = productAuth.productKey,
                deviceId = deviceId,
                deviceSecret = deviceSecret
            };
            return true;
        }

        /// <summary>
        /// Opens the MQTT session at the config's host with the device's credentials from
        /// RegDeviceToIoT, after InitIoT has freed any earlier session. ConnectStateEvent is raised on the caller's thread once the outcome is known, so a
        /// handler may make a ServiceCall and wait for its reply.
        /// </summary>
        public unsafe void AuthenticateInIoT(CliIoTConfig config)
        {
            // OnNativeRequest is handed to the native client, so requests it receives later
            // surface as RequestEvent.
            this._pIoTMqtt = NativeModule.CreateIoTMqtt(this.OnNativeRequest);
            // With no earlier successful registration the pattern match fails, the connect call is
            // skipped and false is reported, though the MQTT client has still been created.
            bool isConnected = this._ioTDeviceAuth is IoTDeviceAuth auth &&
                NativeModule.IoTMqttConnect(this._pIoTMqtt, config.host, auth.productKey, auth.deviceId, auth.deviceSecret);
            this.raise_ConnectStateEvent(isConnected);
        }

        /// <summary>
        /// Sends the request with basic's trace id and version, waits a bounded time for the
        /// reply and fills an IoTTslResponse into response. True only when the reply came back
        /// successfully.
        /// </summary>
        public unsafe bool ServiceCall(IoTTslBasic basic, IoTTslRequest request, ref ValueType response)
        {
            if (this._pIoTMqtt == null)
            {
                return false;
            }
            IoTTslResponse tslResponse;
            // Each out argument targets a field of the local struct; since all three are assigned,
            // the struct is definitely assigned before it is boxed below.
            bool isSuccess = NativeModule.IoTMqttServiceCall(this._pIoTMqtt, basic.traceId, basic.version,
                request.method, request.@params, out tslResponse.code, out tslResponse.message, out tslResponse.data);
            // On this path the response is replaced even when the call reports failure. On the
            // early return above, the caller's response is left unchanged.
            response = tslResponse;
            return isSuccess;
        }

        private void OnNativeRequest(string method, string @params)
        {
            // Passes the incoming method and params to RequestEvent subscribers, boxed as an
            // IoTTslRequest inside TslRequestArgs.
            this.raise_RequestEvent(new TslRequestArgs(new IoTTslRequest { method = method, @params = @params }));
        }

        /// <summary>
        /// Releases both native clients but keeps DeviceAuthProperty, so a later AuthenticateInIoT
        /// can reconnect with the stored credentials without registering again.
        /// </summary>
        public void Stop()
        {
            this.FreeMemory();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (!disposing)
            {
                this.FreeMemory();
            }
        }
    }
}
