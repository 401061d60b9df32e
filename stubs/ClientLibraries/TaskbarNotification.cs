// Stand-in for the balloon members of Hardcodet.Wpf.TaskbarNotification (not served by any
// registry here). The TaskbarIcon itself is H.NotifyIcon.Wpf's, which maps the same XAML
// namespace; these hand on to its ShowNotification.
using System;
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public static class TaskbarIconExtensions
    {
        public static void ShowBalloonTip(this TaskbarIcon taskbarIcon, string title, string message, BalloonIcon symbol)
        {
            taskbarIcon.ShowNotification(title, message, Enum.Parse<NotificationIcon>(symbol.ToString()));
        }
    }
}
