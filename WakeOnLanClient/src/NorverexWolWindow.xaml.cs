/*
 * Code-behind for a window that lists the devices bound to one wake-up server. PullDevices asks
 * DmsWebService for the device list and the organization name, up to six passes ten seconds apart,
 * while the refresh image spins. A pull starts when the window becomes visible, when the image is
 * clicked, and when IsDisconnected turns false. Setting IsDisconnected to true dims and disables
 * the image and ends polling. Close, delete and reconnect clicks are handed on through public
 * delegate fields. BindingCode, ServiceId and AdminEmail are the query inputs read on each pass.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Sytazo.IO;

namespace WakeOnLanClient
{
    /// <summary>
    /// NorverexWolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NorverexWolWindow
    {
        #region Dependency Properties

        /// <summary>
        /// ServerName
        /// </summary>
        public static readonly DependencyProperty ServerNameProperty = DependencyProperty.Register("ServerName", typeof(string), typeof(NorverexWolWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Organization
        /// </summary>
        public static readonly DependencyProperty OrganizationProperty = DependencyProperty.Register("Organization", typeof(string), typeof(NorverexWolWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// DeviceCount
        /// </summary>
        public static readonly DependencyProperty DeviceCountProperty = DependencyProperty.Register("DeviceCount", typeof(string), typeof(NorverexWolWindow), new PropertyMetadata("0 devices connected"));

        /// <summary>
        /// RefreshTime
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime", typeof(string), typeof(NorverexWolWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// IsDisconnected
        /// </summary>
        public static readonly DependencyProperty IsDisconnectedProperty = DependencyProperty.Register("IsDisconnected", typeof(bool), typeof(NorverexWolWindow), new PropertyMetadata(false, async (s, e) =>
        {
            var window = s as NorverexWolWindow;
            if (e.NewValue is bool isDisconnected && isDisconnected)
            {
                window.DeviceCount = "/ devices connected";
                window.RefreshStoryboard.Stop(window.RefreshImage);
                window.RefreshImage.IsEnabled = false;
                window.RefreshImage.Opacity = 0.3;
            }
            else
            {
                // Back online, the count is first taken from the items already listed, before a
                // fresh pull replaces them.
                window.DeviceCount = $"{window.DeviceList.Items.Count} devices connected";
                window.RefreshImage.IsEnabled = true;
                window.RefreshImage.Opacity = 1;
                // If a pull is still running, this call returns at once because of the _isPulling
                // guard.
                await window.PullDevices();
            }
        }));
        #endregion

        /// <summary>
        /// Stays set for the whole pull, so the visibility, click and reconnect triggers cannot
        /// start a second loop.
        /// </summary>
        private bool _isPulling;

        /// <summary>
        /// Looked up with FindResource on every access, so Begin and Stop both reach the same
        /// Storyboard resource.
        /// </summary>
        public System.Windows.Media.Animation.Storyboard RefreshStoryboard => GetRefreshStoryboard();

        /// <summary>
        /// Public delegate fields, not events: the owner assigns them and the click handlers below
        /// invoke them.
        /// </summary>
        public EventHandler DeleteEvent;
        public EventHandler<MouseButtonEventArgs> CloseEvent;
        public EventHandler<RoutedEventArgs> ReconnectEvent;

        public int ServiceId { get; set; }
        public string BindingCode { get; set; }
        public string AdminEmail { get; set; }
        public string ServerName { get => (string)GetValue(ServerNameProperty); set => SetValue(ServerNameProperty, value); }
        public string Organization { get => (string)GetValue(OrganizationProperty); set => SetValue(OrganizationProperty, value); }
        public string DeviceCount { get => (string)GetValue(DeviceCountProperty); set => SetValue(DeviceCountProperty, value); }
        public string RefreshTime { get => (string)GetValue(RefreshTimeProperty); set => SetValue(RefreshTimeProperty, value); }
        public bool IsDisconnected { get => (bool)GetValue(IsDisconnectedProperty); set => SetValue(IsDisconnectedProperty, value); }

        public NorverexWolWindow()
        {
            InitializeComponent();
            IsVisibleChanged += NorverexWolWindow_IsVisibleChanged;
        }

        private async void NorverexWolWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isVisible && isVisible)
            {
                await PullDevices();
            }
        }

        private async Task PullDevices()
        {
            if (_isPulling)
            {
                return;
            }

            // The en-US pattern gives 24-hour time, then the first letter of the AM/PM designator,
            // then a literal M, so 14:05 shows as "14:05 PM".
            RefreshTime = DateTime.Now.ToString("HH:mm t\\M", new CultureInfo("en-US"));
            _isPulling = true;
            int timeCount = 0;
            
            // Begun as controllable, which the later Stop calls on RefreshImage need.
            RefreshStoryboard.Begin(RefreshImage, true);
            try
            {
                // At most six passes, with a 10-second wait after each of the first five, about 50
                // seconds plus call time. The loop also ends once IsDisconnected is true, which is
                // checked after each wait.
                while (timeCount < 6 && !IsDisconnected)
                {
                    var devices = await DmsWebService.Instance.GetDeviceNameByCodeAndWakeupServerId(BindingCode, ServiceId);
                    var unitData = await DmsWebService.Instance.CheckUnitCodeAndAdminEmail(AdminEmail, BindingCode);
                    // A null or missing unit leaves the previous organization name; likewise, a
                    // null device list leaves the old list and count in place.
                    if (unitData != null && unitData.IsExist)
                    {
                        Organization = unitData.Name;
                    }

                    if (devices != null)
                    {
                        DeviceCount = $"{devices.Count} devices connected";
                        DeviceList.ItemsSource = devices;
                    }

                    // No wait follows the sixth pass, so the loop ends right after its last fetch.
                    if (timeCount < 5)
                    {
                        await Task.Delay(1000 * 10);
                    }
                    timeCount++;
                }
                // Reached only when the loop exits normally; on failure, the IsDisconnected
                // callback stops the animation.
                RefreshStoryboard.Stop(RefreshImage);
            }
            catch (Exception e)
            {
                // Any failure in the loop lands here and ends the pull. Marking the window
                // disconnected stops the spinner; Reconnect pulls again.
                IsDisconnected = true;
                Log.Fatal($"网络连接失败:{e.Message}");
            }
            // Cleared on both paths, because the catch handles the exception.
            _isPulling = false;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseEvent?.Invoke(sender, e);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteEvent?.Invoke(this, EventArgs.Empty);
        }

        private async void RefreshImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            await PullDevices();
        }

        private void Reconnect_Click(object sender, RoutedEventArgs e)
        {
            ReconnectEvent?.Invoke(sender, e);
        }

        private System.Windows.Media.Animation.Storyboard GetRefreshStoryboard()
        {
            return this.FindResource("RefreshStoryboard") as System.Windows.Media.Animation.Storyboard;
        }
    }
}
