/*
 * Main window that hides to the system tray instead of closing. A "/minimized" command-line
 * argument starts it hidden with the tray icon shown. A tray double-click or the Open handler
 * restores it. The Exit handler calls Application.Shutdown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;

namespace DrateLor.Presentation
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            Closing += MainWindow_Closing;
            Loaded += MainWindow_Loaded;

            TaskbarIcon.Visibility = Visibility.Hidden;
            TaskbarIcon.TrayMouseDoubleClick += TaskbarIcon_TrayMouseDoubleClick;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (var arg in args)
            {
                // Contains matches any argument that includes the text, not only an exact
                // "/minimized".
                if (arg.Contains("/minimized"))
                {
                    TaskbarIcon.Visibility = Visibility.Visible;
                    Hide();
                    return;
                }
            }
        }

        private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            TaskbarIcon.Visibility = Visibility.Hidden;
            Show();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Called on the UI thread, Dispatcher.Invoke runs the action right away before Cancel
            // is set.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TaskbarIcon.Visibility = Visibility.Visible;
                TaskbarIcon.ShowBalloonTip("Contoso Screen Lock", "Is still running. Double-click to open.", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                Hide();
            }));
            // Cancelling keeps the window object alive so it can be shown again from the tray.
            e.Cancel = true;
        }

        private void OnClickOpen(object sender, RoutedEventArgs e)
        {
            TaskbarIcon.Visibility = Visibility.Hidden;
            Show();
        }

        private void OnClickExit(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
