/*
 * Runs the setup and status window of a service that stays in the taskbar tray. The user enters a
 * binding code, server name and admin email; the code checks them with the web service, saves them
 * to a JSON config, and starts an IoT connection by setting IsRunning. When the connection reports
 * a remote id, this window hides and a companion window shows the status, and ServiceId lets the
 * UDP handlers answer discovery requests and send multicast device info. The isInit, isLoading and
 * isCompleted flags track the form's state, and isCompleted decides which window the tray and
 * close actions act on.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sytazo.IO;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using Firewall = WakeOnLanClient.Firewall;
using Log = Sytazo.IO.Log;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region 属性

        /// <summary>
        /// True while the input form can be edited. ConnectService_Click clears it, and it comes
        /// back on any failed check, on OnError and on config deletion.
        /// </summary>
        public static readonly DependencyProperty isInitProperty =
            DependencyProperty.Register("isInit", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));

        /// <summary>
        /// True from the start of a connect attempt until OnRemoteId reports success or a failure
        /// path resets the form.
        /// </summary>
        public static readonly DependencyProperty isLoadingProperty =
            DependencyProperty.Register("isLoading", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Set only by OnRemoteId. After that, network changes restart or stop the connection, and
        /// the tray and close actions target the companion window instead of this one.
        /// </summary>
        public static readonly DependencyProperty isCompletedProperty =
            DependencyProperty.Register("isCompleted", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        /// <summary>
        /// Setting this property is the only way the shown code starts or stops the IoT link. WPF
        /// runs the callback only when the value changes, so setting true while it is already true
        /// starts no new connection. It also means Exit_Click's false does nothing to _iotConnect
        /// while that is still null before the first successful check.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning",
            typeof(bool), typeof(MainWindow), new PropertyMetadata(false, (s, e) =>
            {
                var window = s as MainWindow;

                // NewValue is always a bool here, so the else branch is the change to true.
                if (e.NewValue is bool f && !f)
                {
                    window._iotConnect.DisconnectIot();
                }
                else
                {
                    // Connecting runs on the thread pool so the UI thread is not blocked; results
                    // come back through OnRemoteId and OnError.
                    Task.Run(() => { window._iotConnect.ConnectIot(); });
                }
            }));

        /// <summary>
        /// This callback and the two below copy each change into _configJson, so WriteConfig saves
        /// whatever values the properties hold at that moment.
        /// </summary>
        public static readonly DependencyProperty BindingCodeProperty =
            DependencyProperty.Register("BindingCode", typeof(string), typeof(MainWindow),
                new PropertyMetadata(string.Empty, (s, e) =>
                {
                    (s as MainWindow)._configJson.BindingCode = e.NewValue?.ToString();
                }));

        public static readonly DependencyProperty ServerNameProperty = DependencyProperty.Register("ServerName",
            typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty, (s, e) =>
            {
                (s as MainWindow)._configJson.ServerName = e.NewValue?.ToString();
            }));

        /// <summary>
        /// The dependency property is registered as "AdminEmail" even though the field is named
        /// EmailProperty; bindings use the registered name.
        /// </summary>
        public static readonly DependencyProperty EmailProperty = DependencyProperty.Register("AdminEmail",
            typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty, (s, e) =>
            {
                (s as MainWindow)._configJson.AdminEmail = e.NewValue?.ToString();
            }));

        /// <summary>
        /// Stays 0 until IoT registration reports an id, and goes back to 0 when the config is
        /// deleted. Below 1 means not registered, and both UDP handlers then send nothing.
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Takes the unit name returned by the binding check and is passed to the companion window
        /// in OnRemoteId.
        /// </summary>
        public string Organization { get; set; }

        public bool isInit
        {
            get => (bool)GetValue(isInitProperty);
            set => SetValue(isInitProperty, value);
        }

        public bool isLoading
        {
            get => (bool)GetValue(isLoadingProperty);
            set => SetValue(isLoadingProperty, value);
        }

        public bool isCompleted
        {
            get => (bool) GetValue(isCompletedProperty);
            set => SetValue(isCompletedProperty, value);
        }

        public bool IsRunning
        {
            get => (bool) GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public string BindingCode
        {
            get => (string) GetValue(BindingCodeProperty);
            set => SetValue(BindingCodeProperty, value);
        }

        public string ServerName
        {
            get => (string) GetValue(ServerNameProperty);
            set => SetValue(ServerNameProperty, value);
        }

        public string AdminEmail
        {
            get => (string) GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        #endregion

        /// <summary>
        /// GetAppSecret and GetOtaAppSecret choose among these four values according to the
        /// command-line flags and the saved model.
        /// </summary>
        private const string App_Secret = "<APP_SECRET>";
        private const string App_TestSecret = "<APP_TEST_SECRET>";

        private const string App_OtaSecret = "<OTA_APP_SECRET>";
        private const string App_OtaTestSecret = "<OTA_APP_TEST_SECRET>";

        /// <summary>
        /// The companion status window shown after a successful connect. Its delete, close,
        /// reconnect and mouse-up events are wired in InitNorverexWindow.
        /// </summary>
        private readonly NorverexWolWindow _bytellWindow = new NorverexWolWindow();
        private ConfigJson _configJson;
        /// <summary>
        /// Computed once per process from the UTC start time in invariant culture. Every UDP
        /// message from this run carries the same Uid, and it changes on the next start.
        /// </summary>
        private readonly string _timestamp = DateTimeExtension.GetTimestamp(DateTime.UtcNow).ToString(CultureInfo.InvariantCulture);
        private UdpMultiServer _udpServer;
        private IotConnect _iotConnect;
        /// <summary>
        /// True only when a config file was read. MainWindow_Loaded then connects automatically
        /// without the user pressing connect.
        /// </summary>
        private bool m_hasConfig;
        private readonly UpdateServer updateServer = new UpdateServer();

        /// <summary>
        /// The order is required. Logging is configured first so later failures can be logged.
        /// LoadConfig must run before InitUdpServer, which reads ServerPort, and before the service
        /// setup below, which reads CurrentModel.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();

            InitLog();

            InitNorverexWindow();

            InitNetwork();

            LoadConfig(args);

            InitUdpServer();

            AddAppToFirewall();

            // Command-line flags take priority over the saved CurrentModel when choosing each
            // host, module and secret.
            DmsWebService.Instance.Host = GetHost(args, _configJson.CurrentModel);
            DmsWebService.Instance.Module = GetModule(args, _configJson.CurrentModel);
            DmsWebService.Instance.AppSecret = GetAppSecret(args, _configJson.CurrentModel);

            OtaWebService.Instance.Host = GetOtaHost(args, _configJson.CurrentModel);
            OtaWebService.Instance.AppSecret = GetOtaAppSecret(args, _configJson.CurrentModel);

            Loaded += MainWindow_Loaded;
        }

        private void BytellWindow_LocationChanged(object sender, System.EventArgs e)
        {
            Left = _bytellWindow.Left;
            Top = _bytellWindow.Top;
        }

        #region menu handler

        private void InitNorverexWindow()
        {
            // Deleting the config removes cfg.ini and returns both windows to the first-run state:
            // the IoT link stops, and the form is shown again with focus and the caret at the end
            // of the binding code.
            _bytellWindow.DeleteEvent += (s, e) =>
            {
                var configPath = GetAppDataPath("cfg.ini");

                if (File.Exists(configPath))
                {
                    File.Delete(configPath);
                }

                _bytellWindow.Hide();
                IsRunning = false;
                // With ServiceId at 0, both UDP handlers stop answering until a new id arrives.
                ServiceId = 0;
                isInit = true;
                isLoading = false;
                isCompleted = false;
                ErrorTip.Text = string.Empty;
                Show();
                BindingCodeText.Focus();
                BindingCodeText.SelectionStart = BindingCodeText.Text.Length;
            };
            // Close and reconnect from the companion window reuse this window's handlers, so both
            // windows behave the same way.
            _bytellWindow.CloseEvent += Close_MouseLeftButtonDown;
            _bytellWindow.ReconnectEvent += Reconnect_OnClick;
            // When the companion window is dragged and released, its position is copied here, so
            // this window reappears in the same place when it is shown again.
            _bytellWindow.MouseUp +=
                (s, e) =>
                {
                    Left = _bytellWindow.Left;
                    Top = _bytellWindow.Top;
                };
        }

        /// <summary>
        /// Ignored while offline. Otherwise it sets IsRunning to true, which reconnects only if
        /// IsRunning was false.
        /// </summary>
        private void Reconnect_OnClick(object sender, RoutedEventArgs e)
        {
            if (!NetworkStateHelper.IsConnectedToInternet)
            {
                return;
            }

            IsRunning = true;
            _bytellWindow.IsDisconnected = false;
        }

        #endregion

        /// <summary>
        /// Runs on the thread pool so that adding the firewall rule does not delay the window
        /// opening.
        /// </summary>
        private void AddAppToFirewall()
        {
            Task.Run(() => { Firewall.AddAppToFirewall(Environment.ProcessPath); });
        }

        #region network

        private void InitNetwork()
        {
            // Removing the handler before adding it keeps the subscription single, even if this
            // method runs more than once.
            NetworkStateHelper.NetworkStateChanged -= NetworkStateChanged;
            NetworkStateHelper.NetworkStateChanged += NetworkStateChanged;
        }

        /// <summary>
        /// The state-change event may be raised off the UI thread, so all work is dispatched
        /// because it changes dependency properties and UI text.
        /// </summary>
        private async void NetworkStateChanged(object sender, NetworkAvailableEventArgs e)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                // Before the first successful connect there is no running link to manage; only a
                // stale error message is cleared.
                if (!isCompleted)
                {
                    ErrorTip.Text = "";
                    return;
                }

                // Going offline stops the link and marks the companion window as disconnected. The
                // next change back to online restarts the link at the lines below.
                if (!NetworkStateHelper.IsConnectedToInternet)
                {
                    IsRunning = false;
                    _bytellWindow.IsDisconnected = true;
                    ErrorTip.Text = "Network connected failed";
                    Log.Fatal("Network connected failed");
                    return;
                }

                IsRunning = true;
                _bytellWindow.IsDisconnected = false;
                ErrorTip.Text = string.Empty;
            });
        }

        #endregion

        #region network region

        /// <summary>
        /// Decides the model for a new config. Any of /t, -t or --test combined with "dev" gives
        /// "dev", and combined with "test" gives "test". Anything else gives an empty string, which
        /// means production.
        /// </summary>
        private string GetCurrentModel(string[] args)
        {
            // A match on /t already implies a non-empty array, so in effect any one of the three
            // flags opens this branch.
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev"))
                {
                    return "dev";
                }

                if (args.Contains("test"))
                {
                    return "test";
                }
            }

            return "";
        }

        /// <summary>
        /// Example: args {"-t","dev"} gives the dev gateway. No args and a saved model of "test"
        /// gives the test gateway. A test flag without "dev" or "test" falls through to the saved
        /// model.
        /// </summary>
        private string GetHost(string[] args, string currentModel)
        {
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev"))
                {
                    return "http://gateway-dev.test.example";
                }

                if (args.Contains("test"))
                {
                    return "http://gateway.test.example";
                }
            }

            // Contains is a substring test, so a saved model such as "devtest" matches "dev"
            // first.
            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("dev"))
            {
                return "http://gateway-dev.test.example";
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("test"))
            {
                return "http://gateway.test.example";
            }

            return "https://api-gb.example";
        }

        /// <summary>
        /// Follows the same rules as GetHost; only the production fallback differs.
        /// </summary>
        private string GetOtaHost(string[] args, string currentModel)
        {
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev"))
                {
                    return "http://gateway-dev.test.example";
                }

                if (args.Contains("test"))
                {
                    return "http://gateway.test.example";
                }
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("dev"))
            {
                return "http://gateway-dev.test.example";
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("test"))
            {
                return "http://gateway.test.example";
            }

            return "https://api.example/";
        }

        /// <summary>
        /// The dev and production cases both return the same module; only the test environment gets
        /// the "-test" module.
        /// </summary>
        private string GetModule(string[] args, string currentModel)
        {
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev"))
                {
                    return "ifp-remotex-platform";
                }

                if (args.Contains("test"))
                {
                    return "ifp-remotex-platform-test";
                }
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("dev"))
            {
                return "ifp-remotex-platform";
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("test"))
            {
                return "ifp-remotex-platform-test";
            }

            return "ifp-remotex-platform";
        }

        /// <summary>
        /// With a test flag plus "dev" or "test", the test secret is used. Without a deciding flag,
        /// a saved model containing "test" gives the test secret, and all other models, including
        /// "dev", give the main secret.
        /// </summary>
        private string GetAppSecret(string[] args, string currentModel)
        {
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev") || args.Contains("test"))
                {
                    return App_TestSecret;
                }
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("dev"))
            {
                return App_Secret;
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("test"))
            {
                return App_TestSecret;
            }

            return App_Secret;
        }

        /// <summary>
        /// The OTA secret is the test one for any dev or test selection, whether it comes from
        /// flags or the saved model; only production gets the main OTA secret.
        /// </summary>
        private string GetOtaAppSecret(string[] args, string currentModel)
        {
            if (args.Length != 0 && args.Contains("/t") || args.Contains("-t") || args.Contains("--test"))
            {
                if (args.Contains("dev") || args.Contains("test"))
                {
                    return App_OtaTestSecret;
                }
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("dev"))
            {
                return App_OtaTestSecret;
            }

            if (!string.IsNullOrEmpty(currentModel) && currentModel.Contains("test"))
            {
                return App_OtaTestSecret;
            }

            return App_OtaSecret;
        }

        #endregion

        #region UdpServer

        /// <summary>
        /// Disposing the taskbar icon removes it from the notification area when the window closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            taskBarIcon.Dispose();

            base.OnClosing(e);
        }

        /// <summary>
        /// Errors reported by Start and StartReceive go to the log through the callbacks. If either
        /// call throws, the handlers below are never attached, and the service runs without UDP
        /// replies or multicast sends.
        /// </summary>
        private void InitUdpServer()
        {
            try
            {
                _udpServer = new UdpMultiServer();
                _udpServer.Start(s => { Log.Error(s); });

                _udpServer.StartReceive(s => { Log.Error(s); }, _configJson.ServerPort);
                // Discovery requests arrive through ReceiveStringInfo; SendDataHandler is raised
                // by the server when it is time to send device info.
                _udpServer.ReceiveStringInfo += OnReceiveStringInfo;
                _udpServer.SendDataHandler += SendDataHandler;
            }
            catch (Exception e)
            {
                Log.Fatal("Udp Server start failed:" + e.Message);
            }
        }

        /// <summary>
        /// Sends this instance's id, binding code, run Uid and server name to a fixed multicast
        /// group and port. Any exception is logged and not rethrown.
        /// </summary>
        private void SendDataHandler(object sender, EventArgs e)
        {
            try
            {
                if (sender is UdpMultiServer)
                {
                    // Nothing is sent until OnRemoteId has set a positive id.
                    if (ServiceId < 1) return;

                    var message = new DeviceInfo
                    {
                        Id = ServiceId,
                        BindingCode = _configJson.BindingCode,
                        Uid = _timestamp,
                        ServerName = _configJson.ServerName
                    };

                    var jsonStr = JsonConvert.SerializeObject(message);

                    // The null-conditional guards against the case where the UDP server was never
                    // created.
                    _udpServer?.Send(jsonStr, "239.255.255.150", 2990, true);

                    Log.Info("UDP组播方式发送设备信息成功:" + jsonStr);
                }
            }
            catch (Exception exception)
            {
                Log.Fatal("UDP组播方式发送设备信息异常:" + exception.Message);
            }
        }

        /// <summary>
        /// Only the exact string "RequestWakeServerId" gets a reply. The reply has the same payload
        /// as SendDataHandler, but it is sent to each local broadcast address on DevicePort instead
        /// of multicast.
        /// </summary>
        private void OnReceiveStringInfo(object sender, string e)
        {
            if (e == "RequestWakeServerId")
            {
                if (ServiceId < 1) return;

                var message = new DeviceInfo
                {
                    Id = ServiceId,
                    BindingCode = _configJson.BindingCode,
                    Uid = _timestamp,
                    ServerName = _configJson.ServerName
                };

                var jsonStr = JsonConvert.SerializeObject(message);

                Log.Info("发送唤醒服务信息到大板:" + jsonStr);

                foreach (var address in HelpUtils.GetBroadcastIps())
                {
                    _udpServer.Send(jsonStr, address, _configJson.DevicePort, false);
                }
            }
        }

        #endregion

        private string GetAppDataPath(string fileName)
        {
            // Resolves under %AppData%\Norverex WOL\Config\. CreateDirectory does nothing when the
            // folder exists, and a failure here is ignored, so it surfaces only when the file is
            // used.
            var dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            dirPath = Path.Combine(dirPath, "Norverex WOL\\Config\\");

            try
            {
                Directory.CreateDirectory(dirPath);
            }
            catch
            {
            }

            return Path.Combine(dirPath, fileName);
        }

        /// <summary>
        /// Saves the current config as indented JSON in cfg.ini. A failure is only logged, so
        /// connecting continues even if the settings could not be saved.
        /// </summary>
        private void WriteConfig()
        {
            try
            {
                var path = GetAppDataPath("cfg.ini");

                var json = JsonConvert.SerializeObject(_configJson, Formatting.Indented);

                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Log.Fatal("Write wake config exception:" + e.Message);
            }
        }

        /// <summary>
        /// Logs go to a Logs folder next to the Config folder used by GetAppDataPath.
        /// </summary>
        private void InitLog()
        {
            var dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Norverex WOL\\Logs\\");

            Log.Configure(new LoggerConfiguration(dirPath));
        }

        /// <summary>
        /// Runs once the window is loaded, so the text boxes exist before they are filled and
        /// focused. The update server starts after any automatic connect has begun.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitWakeInfo();

            if (m_hasConfig)
            {
                ConnectService_Click(this, null);
            }

            BindingCodeText.Focus();
            BindingCodeText.SelectionStart = BindingCodeText.Text.Length;
            updateServer.Start();
        }

        /// <summary>
        /// Copies the loaded config into the form; a new config leaves the binding code and email
        /// empty.
        /// </summary>
        private void InitWakeInfo()
        {
            BindingCodeText.Text = _configJson.BindingCode;
            // A missing name gets a default built from local time. For example, 3 March at 14:05
            // gives "WOL server 03031405".
            ServerNameText.Text = _configJson.ServerName != null
                ? _configJson.ServerName
                : "WOL server " + DateTime.Now.ToString("MMddHHmm");
            AdminEmailTxt.Text = _configJson.AdminEmail;
        }

        /// <summary>
        /// Reads config from the current path, or else from the legacy path, or else builds a new
        /// config from the app settings' ports and the command-line model. Any failure, such as bad
        /// JSON or an unparsable port, is only logged.
        /// </summary>
        private void LoadConfig(string[] args)
        {
            try
            {
                var configPath = GetAppDataPath("cfg.ini");
                var oldConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Velsatec\\Wakeup\\cfg.ini");

                // m_hasConfig is set only when a file was actually read; this is what later
                // triggers the automatic connect.
                if (File.Exists(configPath))
                {
                    var config = JsonConvert.DeserializeObject<ConfigJson>(File.ReadAllText(configPath));

                    _configJson = config;

                    m_hasConfig = true;
                }
                else
                {
                    if (File.Exists(oldConfigPath))
                    {
                        var config = JsonConvert.DeserializeObject<ConfigJson>(File.ReadAllText(oldConfigPath));

                        _configJson = config;

                        m_hasConfig = true;

                        // The config is assigned before the legacy file is moved, so a failed move
                        // is logged but the loaded settings still apply during this run.
                        File.Move(oldConfigPath, configPath);
                    }
                    else
                    {
                        // IoT debugging starts off, and CurrentModel records the environment
                        // chosen by the command-line flags.
                        _configJson = new ConfigJson
                        {
                            ServerPort = int.Parse(App.GetAppSetting("ServerPort")),
                            DevicePort = int.Parse(App.GetAppSetting("DevicePort")),
                            IsOpenIoTDebug = false,
                            CurrentModel = GetCurrentModel(args)
                        };
                    }
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e);
            }
        }

        #region 区域事件

        /// <summary>
        /// Close only hides a window and leaves the service running in the tray. The balloon tip
        /// tells the user whether the link is up.
        /// </summary>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            taskBarIcon.ShowBalloonTip("",
                IsRunning ? "WOL Service is running." : "WOL Service is stopped.",
                IsRunning ? BalloonIcon.Info : BalloonIcon.Warning);

            // After a successful connect the companion window is the visible one, so that is the
            // window hidden.
            if (isCompleted)
            {
                _bytellWindow.Hide();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Checks the input, confirms the binding code and email with the web service, then saves
        /// the IoT settings and starts the link. Every failure returns the form to its editable
        /// state. MainWindow_Loaded also calls this with null arguments for automatic connection.
        /// </summary>
        private async void ConnectService_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus makes a TextBox that uses the default LostFocus update trigger commit
            // its pending edit, so the validation checks below see current values.
            AdminEmailTxt.Focus();

            var servernameExpress = ServerNameText.GetBindingExpression(TextBox.TextProperty);
            var bind_code_express = BindingCodeText.GetBindingExpression(TextBox.TextProperty);
            var email_express = AdminEmailTxt.GetBindingExpression(TextBox.TextProperty);

            if (servernameExpress.HasValidationError ||
                bind_code_express.HasValidationError ||
                email_express.HasValidationError)
            {
                return;
            }

            isInit = false;
            isLoading = true;

            // The form is put into the loading state before the network check, so this path must
            // put it back.
            if (!NetworkStateHelper.IsConnectedToInternet)
            {
                ErrorTip.Text = "Network connected failed";
                isInit = true;
                isLoading = false;
                return;
            }

            // Awaited so that it finishes before the binding check; its result is not used here.
            await DmsWebService.Instance.GetAreaId(AdminEmailTxt.Text);

            var checkRes =
                await DmsWebService.Instance.CheckUnitCodeAndAdminEmail(AdminEmailTxt.Text, BindingCodeText.Text);

            // A null result means the check call itself failed, not that the code was rejected, so
            // no error marks are set on the fields.
            if (checkRes == null)
            {
                isInit = true;
                isLoading = false;
                Log.Fatal("后台接口getUnitNameByCodeAndAdminEmail调用异常!");
                return;
            }

            // The IoT endpoints are fetched before the result is inspected, so they are also
            // fetched when the code is rejected.
            var iotRes = await DmsWebService.Instance.GetWakeIotAddress();

            UIHelper.SetHasError(AdminEmailTxt, !checkRes.IsExist);
            UIHelper.SetHasError(BindingCodeText, !checkRes.IsExist);

            // The register URI is the returned base URL plus a fixed service path. The basic and
            // broker versions are fixed at "1.0.0".
            if (checkRes.IsExist)
            {
                _configJson.RigisterUri = iotRes.RegisterUrl + "/iot-platform-register-service/register";
                _configJson.ProductKey = iotRes.ProductKey;
                _configJson.ProductSecret = iotRes.ProductSecret;
                _configJson.BrokerHost = iotRes.BrokerUrl;
                _configJson.ServerName = ServerNameText.Text;
                _configJson.BasicVersion = "1.0.0";
                _configJson.BrokerVersion = "1.0.0";

                WriteConfig();

                Organization = checkRes.Name;

                ErrorTip.Text = string.Empty;

                // The connection object and its two event subscriptions are created once. Later
                // connects only replace IotConfig, so the handlers never pile up.
                if (_iotConnect == null)
                {
                    _iotConnect = new IotConnect();
                    _iotConnect.RemoteIdEvent += OnRemoteId;
                    _iotConnect.ErrorEvent += OnError;
                }

                _iotConnect.IotConfig = _configJson;

                // Starts the link through the IsRunning callback. If IsRunning is already true,
                // nothing restarts.
                IsRunning = true;
            }
            else
            {
                // The toast stays visible for 3 seconds; the form stays in the loading state until
                // it hides.
                Toast.Visibility = Visibility.Visible;

                await Task.Delay(3000);
                Toast.Visibility = Visibility.Collapsed;

                isInit = true;
                isLoading = false;
            }
        }

        /// <summary>
        /// Reports an IoT failure on the UI thread, shows it, returns to the input form and stops
        /// the link.
        /// </summary>
        private async void OnError(object sender, string error)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                ErrorTip.Text = error;
                isInit = true;
                isLoading = false;
                IsRunning = false;
            });
        }

        /// <summary>
        /// Success path of the IoT connection. It stores the id, which enables the UDP replies, and
        /// marks the flow completed.
        /// </summary>
        private async void OnRemoteId(object sender, int id)
        {
            await Dispatcher.InvokeAsync(async () =>
            {
                ServiceId = id;
                isLoading = false;
                isCompleted = true;

                // The 500 ms pause keeps the completed state visible before this window hides and
                // the companion window opens in the same position with copies of the entered
                // values.
                await Task.Delay(500);

                Hide();

                _bytellWindow.ServerName = ServerNameText.Text;
                _bytellWindow.Organization = Organization;
                _bytellWindow.ServiceId = ServiceId;
                _bytellWindow.BindingCode = BindingCodeText.Text;
                _bytellWindow.AdminEmail = AdminEmailTxt.Text;

                _bytellWindow.Left = Left;
                _bytellWindow.Top = Top;

                _bytellWindow.Show();
            });
        }

        /// <summary>
        /// Double-clicking the tray icon brings back whichever window the current stage uses.
        /// </summary>
        private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            if (isCompleted)
            {
                _bytellWindow.Show();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// The UDP server is stopped and the IoT link disconnected before the application shuts
        /// down.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            _udpServer?.Stop();
            IsRunning = false;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Clicking the window background moves focus to the connect button, which commits any edit
        /// still pending in a text box.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            BtnServerConnect.Focus();
        }

        /// <summary>
        /// Keeps the companion window's position in step with this window whenever this one is
        /// dragged.
        /// </summary>
        private void WakeClient_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _bytellWindow.Left = Left;
            _bytellWindow.Top = Top;
        }

        #endregion
    }
}
