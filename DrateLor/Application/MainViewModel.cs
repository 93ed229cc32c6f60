/*
 * Main window view model: it holds the Settings and About tabs and turns messenger requests into
 * lock-service commands. It also shows the countdown dialog and error boxes that the service asks
 * for. The service raises ShowCountdown from its background lock task, so these handlers marshal
 * to the WPF dispatcher with a blocking Invoke. While the countdown dialog is open,
 * IsHitTestVisible is false, so the main view ignores the mouse.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using DrateLor.Domain;
using DrateLor.Presentation;
using DrateLor.Presentation.Messages;

namespace DrateLor.Application
{
    public class MainViewModel : ViewModelBase
    {
        private IScreenLockService model;
        /// <summary>
        /// Static, so at most one countdown dialog exists across all MainViewModel instances; null
        /// means none is open.
        /// </summary>
        private static Window countdownWindow;
        public ObservableCollection<TabViewModelBase> TabViewModels { get; private set; }
        /// <summary>
        /// A plain auto-property with no change notification; go through SetHitTest so that
        /// bindings see a new value.
        /// </summary>
        public bool IsHitTestVisible { get; set; }
        public MainViewModel()
        {
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                TabViewModels = new ObservableCollection<TabViewModelBase>()
                    {
                        new SettingsViewModel(),
                        new AboutViewModel(),
                    };
            }
        }

        public MainViewModel(IScreenLockService model)
        {
            IsHitTestVisible = true;
            this.model = model;
            TabViewModels = new ObservableCollection<TabViewModelBase>()
            {
                new SettingsViewModel(model), 
                new AboutViewModel(model),
            };
            // MVVM Light messenger registrations keyed to this instance. Both handlers only
            // forward the request to the service.
            Messenger.Default.Register<CancelMessage>(this, CancelMessageHandler);
            Messenger.Default.Register<LockMessage>(this, LockMessageHandler);
            model.ShowCountdown += OnShowCountdown;
            model.ReportError += OnReportError;
        }

        private void CancelMessageHandler(CancelMessage cancelMessage)
        {
            model.CancelActivate();
        }

        private void SetHitTest(bool value)
        {
            this.IsHitTestVisible = value;
            this.RaisePropertyChanged("IsHitTestVisible");
        }

        private void LockMessageHandler(LockMessage lockMessage)
        {
            model.ActivateNow();
        }

        private void OnReportError(string message, bool unrecoverable)
        {
            // Invoke blocks the reporting thread until the message box is dismissed. For
            // unrecoverable errors, shutdown starts only after that.
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    MessageBox.Show(message);
                    if (unrecoverable == true)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }));
        }

        private void OnShowCountdown(bool show)
        {
            if (show == true)
            {
                // Invoke is synchronous, so when the service's StartLock resumes after raising
                // ShowCountdown(true), the dialog is already shown and StartDelay has not yet
                // begun.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        // A second show request while a dialog is open is ignored. The dialog gets
                        // the lock action that is set at the moment it opens.
                        if (countdownWindow == null)
                        {
                            countdownWindow = new CountdownDialog(model.LockAction);                            
                            this.SetHitTest(false);
                            countdownWindow.Closed += OnDialogClosed;
                            countdownWindow.Show();
                        }
                    }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (countdownWindow != null)
                        {
                            countdownWindow.Close();
                            countdownWindow = null;
                        }
                    }));
            }
        }

        /// <summary>
        /// Re-enables the main view when the dialog closes, whether it closed through
        /// OnShowCountdown(false) or some other way, and unsubscribes from it.
        /// </summary>
        private void OnDialogClosed(object sender, EventArgs eventArgs)
        {
            this.SetHitTest(true);
            countdownWindow.Closed -= OnDialogClosed;
        }

    }
}
