/*
 * Shows a countdown window before a lock action runs. A DispatcherTimer ticks every 200 ms and
 * recomputes the seconds left from the start time. When time runs out, or the Lock button is used,
 * a LockMessage goes out through the MVVM Light Messenger and the window closes. Cancel sends a
 * CancelMessage instead. The texts are plain properties that announce changes through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DrateLor.Common;
using DrateLor.Presentation.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace DrateLor.Presentation
{
    public partial class CountdownDialog : Window, INotifyPropertyChanged
    {
        public string CountdownText { get; set; }

        public ICommand LockCommand { get; set; }

        public ICommand CancelCommand { get; set; }
        
        public string LockButtonText { get; set; }

        public string LockInfoText { get; set; }

        private DispatcherTimer timer;
        private DateTime startTime;
        private int timeoutInterval;
        private LockActionType lockAction;

        /// <summary>
        /// The texts are set and the timer is started before InitializeComponent, so the first
        /// bindings already see "15 Seconds".
        /// </summary>
        public CountdownDialog(LockActionType lockAction)
        {
            this.lockAction = lockAction;
            UpdateText();

            LockCommand = new RelayCommand(OnLockCommandExecute);
            CancelCommand = new RelayCommand(OnCancelCommandExecute);

            timer = new DispatcherTimer();
            // A 200 ms tick keeps the whole-second display close to real time.
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += OnTimerTick;
            timeoutInterval = 15;
            UpdateText(timeoutInterval);
            startTime = DateTime.Now;
            timer.Start();

            Closing += CountdownDialog_Closing;

            InitializeComponent();
        }

        /// <summary>
        /// Fills both labels for the chosen action. An unknown value throws
        /// ArgumentOutOfRangeException, which makes the constructor fail.
        /// </summary>
        void UpdateText()
        {
            switch (lockAction)
            {
                case LockActionType.ScreenLock:
                    LockInfoText = "Your screen will lock in:";
                    LockButtonText = "Lock screen";
                    break;
                case LockActionType.ScreenSaver:
                    LockInfoText = "Your screen saver will start in:";
                    LockButtonText = "Screen saver";
                    break;
                case LockActionType.Hibernate:
                    LockInfoText = "Your computer will hibernate in:";
                    LockButtonText = "Hibernate";
                    break;
                case LockActionType.Sleep:
                    LockInfoText = "Your computer will sleep in:";
                    LockButtonText = "Sleep";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lockAction", lockAction, null);
            }
            RaisePropertyChanged("LockButtonText");
            RaisePropertyChanged("LockInfoText");
        }

        /// <summary>
        /// Designer constructor: outside design mode it creates no timer or commands and attaches
        /// no Closing handler.
        /// </summary>
        public CountdownDialog()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                lockAction = LockActionType.ScreenLock;
                UpdateText();
                CountdownText = "15 Seconds";
            }
        }

        /// <summary>
        /// Stopping and dropping the timer on close keeps ticks from calling Lock after the window
        /// is gone.
        /// </summary>
        private void CountdownDialog_Closing(object sender, CancelEventArgs e)
        {
            timer.Stop();
            timer = null;
        }

        private void OnCancelCommandExecute()
        {
            timer.Stop();
            Messenger.Default.Send(new CancelMessage());
            Close();
        }

        private void OnLockCommandExecute()
        {
            Lock();
        }

        private void OnTimerTick(object sender, EventArgs eventArgs)
        {
            // Uses the whole-second Seconds component of the elapsed time. After 3.4 s, Seconds is
            // 3 and timeLeft is 12. The display counts 15 down to 0, and Lock fires at an elapsed
            // 16 s, when timeLeft becomes -1.
            int timeLeft = timeoutInterval - (DateTime.Now.Subtract(startTime).Seconds);

            if (timeLeft < 0)
            {
                Lock();
            }
            else
            {
                UpdateText(timeLeft);
            }
        }

        private void UpdateText (int timeLeft) 
        {
            CountdownText = string.Format("{0} Seconds", timeLeft);
            RaisePropertyChanged("CountdownText");
        }

        private void Lock()
        {
            // The timer is stopped before sending, so no further tick can call Lock again.
            timer.Stop();
            Messenger.Default.Send(new LockMessage());
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
