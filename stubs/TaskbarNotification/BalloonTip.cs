// Shim for the balloon tip call of the older tray icon library, which the tray icon package
// (H.NotifyIcon.Wpf) lacks: it hands the call on to that package's ShowNotification.
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info = NotificationIcon.Info,
    }

    public static class BalloonTipExtensions
    {
        public static void ShowBalloonTip(this TaskbarIcon taskbarIcon, string title, string message, BalloonIcon symbol)
        {
            taskbarIcon.ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
