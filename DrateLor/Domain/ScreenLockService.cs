/*
 * Watches HID telephony devices for hook-state changes. When a hook change arrives with a false
 * value, it runs the configured lock action on a background task, optionally after a countdown
 * that the UI can shorten or cancel. The constructor hooks StateChanged on each available device
 * that supports jack or QD connection state, and AttachedDevices is kept in step as such devices
 * come and go. StartLock allows one lock run at a time through static flags shared by all
 * instances: ActivateNow and CancelActivate set flags that StartDelay polls, and StartLock clears
 * them when the run ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JabraHidTelephonyApi;
using DrateLor.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;

namespace DrateLor.Domain
{
    public class ScreenLockService : IScreenLockService
    {
        /// <summary>
        /// Static, so shared by every ScreenLockService instance. LockActionIsActiveFlag is read
        /// and written only under thisLock; the other two are set by UI calls and polled by the
        /// lock task without locking.
        /// </summary>
        private static bool LockActionIsActiveFlag { get; set; } // true if a action is active
        private static bool ActivateNowFlag { get; set; } // true if a action will be activated
        private static bool CancelActivateFlag { get; set; } // true if a action have to be canceled
        private readonly object thisLock = new object();
        private IScreenLockAction screenLockAction;
        private IScreenLockSettings screenLockSettings;
        private IDeviceService deviceService;
        /// <summary>
        /// Per-user Run key: while a value with the RUNREGISTRYVALUE name exists here, Windows
        /// starts the program at logon.
        /// </summary>
        private const string RUNREGISTRYKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
        private const string RUNREGISTRYVALUE = @"DrateLor";
        /// <summary>
        /// Format for every message sent through ReportError; each report from this class marks the
        /// error unrecoverable.
        /// </summary>
        private const string ERRORMESSAGE = "A critical error occured. {0}";


        public ScreenLockService(IScreenLockAction screenLockAction, IScreenLockSettings screenLockSettings, IDeviceService deviceService)
        {
            this.screenLockAction = screenLockAction;
            this.screenLockSettings = screenLockSettings;
            this.deviceService = deviceService;
            // Created before UpdateAttachedDevices, which clears and refills this same instance.
            // Consumers subscribe to its change events, and the class never replaces it.
            this.AttachedDevices = new ObservableCollection<string>();
            try
            {
                Logger.Write("Find connected Northwind devices and look for device changes ");
                foreach (var device in this.deviceService.AvailableDevices)
                {
                    // Only devices that report jack or QD connection state are watched; the same
                    // test filters added, removed and listed devices.
                    if (device.IsJackConnectionStateSupported || device.IsQDConnectionStateSupported)
                    {
                        device.StateChanged += OnDeviceStateChanged;
                        Logger.Write("Device name  : " + device.Name);
                        Logger.Write("Firmvare     : " + device.FirmwareVersion);
                        Logger.Write("SerialNumber : " + device.SerialNumber);
                        Logger.Write("ProductId    : " + device.ProductId);
                        Logger.Write("DeviceInstanceId : " + device.DeviceInstanceId);
                    }
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails partway, devices already visited stay subscribed, the rest
                // are skipped, and construction still continues.
                Logger.Write(new LogEntry() { Message = string.Format("ScreenLockService faild to run: {0}", ex.Message), Severity = TraceEventType.Critical });
                if (ReportError != null)
                {
                    this.ReportError(string.Format(ERRORMESSAGE, ex.Message), true);
                }
            }
            // Fills AttachedDevices from the current devices before it starts listening for
            // arrivals and removals.
            UpdateAttachedDevices();
            this.deviceService.DeviceAdded += OnDeviceAdded;
            this.deviceService.DeviceRemoved += OnDeviceRemoved;
        }

        private void OnDeviceStateChanged(object sender, StatusEventArgs e)
        {
            try
            {
                // sender is used only for logging; the lock decision rests on the event arguments
                // alone.
                var device = sender as IHidTelephonyDevice;
                if (device != null)
                {
                    Logger.Write("State change envent from :" + device.Name + " Event: " + e.Source() + " value: " + e.Value());
                }
                // Either hook source leads to a lock when its value is false. Any other source, or
                // a true value, is only logged.
                if (e.Source() == ChangeSource.TelephonyOffHook || e.Source() == ChangeSource.TelephonyOnHook)
                {
                    if (e.Value() == false)
                    {
                        // StartLock runs on a thread-pool task, so the device callback returns at
                        // once while any delay runs. The continuation runs only if that task
                        // faults, and it reports the inner exception.
                        Task.Factory.StartNew(StartLock).ContinueWith(o => 
                        { 
                            if (o.Exception != null) 
                            { 
                                Logger.Write("Got exception: " + o.Exception.InnerException.Message); 
                                if (ReportError != null)
                                {
                                    this.ReportError(string.Format(ERRORMESSAGE, o.Exception.InnerException.Message), true);
                                }
                            } 
                        }, TaskContinuationOptions.OnlyOnFaulted);
                        // Logged as soon as the task is queued, even if StartLock then ignores the
                        // request because a run is already active.
                        Logger.Write("New lock action have been started: " + e.Source() + " " + e.Value());
                    }
                }                    
            }
            catch (Exception ex)
            {
                Logger.Write(new LogEntry() { Message = string.Format("OnDeviceStateChanged faild : {0}", ex.Message), Severity = TraceEventType.Error });
                return;
            }
        }

        public event ShowCountdownHandler ShowCountdown;
        public event ReportErrorHandler ReportError;

        /// <summary>
        /// Runs one lock. It claims the active flag, shows the countdown and waits if a delay is
        /// set, and invokes the action unless cancelled; it then always hides the countdown and
        /// resets all three flags. Example: with a delay of 15 and CancelActivate after 4 s,
        /// StartDelay stops within half a second, Invoke is skipped, and the finally block clears
        /// the flags for the next trigger.
        /// </summary>
        private void StartLock()
        {
            // The check and the set happen under one lock, so of two triggers arriving together
            // only one passes.
            lock (this.thisLock)
            {
                if (LockActionIsActiveFlag == true)
                {
                    Logger.Write("Action is Ignored - Lock action is activ");
                    return; // if the action is running you can not run again
                }
                LockActionIsActiveFlag = true;
                Logger.Write("New action started");
            }
            try
            {
                // A delay of 0 goes straight to the action with no countdown. DelayedLockInSec is
                // read through the settings store on each use, here up to three times in one run.
                if (DelayedLockInSec != 0)
                {
                    if (ShowCountdown != null)
                    {
                        // MainViewModel's handler marshals to the UI thread synchronously, so this
                        // returns once the dialog is up.
                        this.ShowCountdown(true);
                    }
                    Logger.Write("Starte delay " + DelayedLockInSec + " Sec.");
                    StartDelay();
                }
                // Checked after the wait, so a cancel that arrives during the countdown suppresses
                // the action. ActivateNow only ends the wait early, and the action then runs.
                if (CancelActivateFlag == false)
                {                    
                    Logger.Write("Activate lock function : " + LockAction);
                    this.screenLockAction.Invoke(LockAction);
                }
            }
            catch (Exception ex)
            {                
                Logger.Write(ex.Message);
                if (ReportError != null)
                {
                    this.ReportError(string.Format(ERRORMESSAGE, ex.Message), true);
                }
            }
            finally
            {
                // Raised even when no countdown was shown, so a listener must tolerate a hide with
                // no prior show; MainViewModel does this through its null check.
                if (ShowCountdown != null)
                {
                    ShowCountdown(false);
                }
                // Cleared before the active flag is released, so the next run starts with both
                // false unless one is set again after this point.
                CancelActivateFlag = false;
                ActivateNowFlag = false;
                lock (this.thisLock)
                {
                    LockActionIsActiveFlag = false;
                }
                Logger.Write("Ready for new screen lock action.");
            }
        }

        // used to sleep and wait for ActivateNowFlag or CancelActivateFlag to be true
        private void StartDelay()
        {
            // Half-second steps: 15 s gives 30 steps. The wait therefore ends at most about 0.5 s
            // after ActivateNow or CancelActivate, or after about 15 s otherwise. A delay of 0 or
            // less gives no steps.
            int steps = DelayedLockInSec * 2; // 2 = one second
            for (var index = 0; index < steps; ++index)
            {
                if (ActivateNowFlag == true || CancelActivateFlag == true)
                {
                    break;
                }
                Thread.Sleep(500);                
            }
        }

        private void OnDeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            try
            {
                if (e.Device.IsJackConnectionStateSupported || e.Device.IsQDConnectionStateSupported)
                {
                    // Unhooks the removed device so it no longer triggers locks, then rebuilds the
                    // list from the devices still available.
                    e.Device.StateChanged -= OnDeviceStateChanged;
                    UpdateAttachedDevices();
                    Logger.Write("Device Removed   : " + e.Device.Name);
                    Logger.Write("DeviceInstanceId : " + e.Device.DeviceInstanceId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                if (ReportError != null)
                {
                    this.ReportError(string.Format(ERRORMESSAGE, ex.Message), true);
                }
            }
        }

        private void OnDeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            try
            {
                if (e.Device.IsJackConnectionStateSupported || e.Device.IsQDConnectionStateSupported)
                {
                    e.Device.StateChanged += OnDeviceStateChanged;
                    UpdateAttachedDevices();
                    Logger.Write("Device added : " + e.Device.Name);
                    Logger.Write("Firmvare     : " + e.Device.FirmwareVersion);
                    Logger.Write("SerialNumber : " + e.Device.SerialNumber);
                    Logger.Write("ProductId    : " + e.Device.ProductId);
                    Logger.Write("DeviceInstanceId : " + e.Device.DeviceInstanceId);
                }
            }
            catch (Exception ex)
            {
                // The catch block reads the device properties again; if the same property access
                // fails here, the first exception is still logged and reported below.
                try
                {
                    // Best-effort logging of the device's details; a failure here is swallowed so
                    // the original exception is still logged and reported.
                    Logger.Write("Device exception : " + e.Device.Name);
                    Logger.Write("Firmvare     : " + e.Device.FirmwareVersion);
                    Logger.Write("SerialNumber : " + e.Device.SerialNumber);
                    Logger.Write("ProductId    : " + e.Device.ProductId);
                    Logger.Write("DeviceInstanceId : " + e.Device.DeviceInstanceId);
                }
                catch (Exception) { }
                Logger.Write(ex);
                if (ReportError != null)
                {
                    this.ReportError(string.Format(ERRORMESSAGE, ex.Message), true);
                }
            }
        }

        private void UpdateAttachedDevices()
        {
            try
            {
                // Cleared and refilled in place rather than replaced, so listeners such as
                // AboutViewModel see a Reset followed by one Add per name. For device events this
                // runs on the thread that raised the event.
                AttachedDevices.Clear();
                var jackOrQdAwareDevices = deviceService.AvailableDevices.Where(d => d.IsJackConnectionStateSupported || d.IsQDConnectionStateSupported);
                // Lists names only, so two devices with the same name give two identical entries.
                foreach (var deviceName in jackOrQdAwareDevices.Select(d => d.Name))
                {
                    AttachedDevices.Add(deviceName);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                if (ReportError != null)
                {
                    this.ReportError(string.Format(ERRORMESSAGE, ex.Message), true);
                }
            }            
        }

        public ObservableCollection<string> AttachedDevices { get; set; }

        public Version Version
        {
            // The version of the assembly that holds this class, read on each get.
            get { return Assembly.GetExecutingAssembly().GetName().Version; }            
        }

        public bool StartupOnWindowsStartup
        {
            get
            {
                // Opens the Run key read-only under the current user. A missing key or value reads
                // as false; any string value under that name reads as true, whatever path it
                // holds.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RUNREGISTRYKEY))
                {
                    if (key != null)
                    {
                        string value = (string)key.GetValue(RUNREGISTRYVALUE);
                        return value != null;
                    }
                }
                return false;
            }
            set
            {
                // Opened writable; if the key doesn't exist, nothing is written or deleted.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RUNREGISTRYKEY, true))
                {
                    if (key != null)
                    {
                        if (value == true)
                        {
                            // Registers a fixed install path built from the 32-bit Program Files
                            // folder, not the path of the running process.
                            string processPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Northwind\Screen Lock\DrateLor.exe"; 
                            key.SetValue(RUNREGISTRYVALUE, processPath, RegistryValueKind.String);
                            Logger.Write("Add Key to Registy : Key value: DrateLor file to start: " + processPath);
                        }
                        else
                        {
                            // A value that is not there is nothing to delete.
                            key.DeleteValue(RUNREGISTRYVALUE, false);
                            Logger.Write("Delete Key from Registy : DrateLor");
                        }
                    }
                }
            }
        }

        public IEnumerable<int> SupportedDelayedLockInSec
        {
            get
            {
                // A new list on each get; the delays are in seconds, and 0 means the action runs
                // with no countdown.
                return new List<int>() { 0, 15 };
            }
        }

        public int DelayedLockInSec
        {
            // Each get and set goes through to the settings store, which reads or writes its XML
            // file every time.
            get { return screenLockSettings.DelayedLockInSec; }
            set
            {
                screenLockSettings.DelayedLockInSec = value;
                Logger.Write("Save delayed Sec : " + value);
            }
        }

        public LockActionType LockAction
        {
            get { return screenLockSettings.LockAction; }
            set
            {
                screenLockSettings.LockAction = value;
                Logger.Write("Save lock action : " + value);
            }
        }

        /// <summary>
        /// Locks screen immediately no matter the delay
        /// </summary>
        public void ActivateNow()
        {
            // A running countdown sees this flag within half a second in StartDelay, and the
            // action follows at once.
            ActivateNowFlag = true;
            Logger.Write("Force screenlock activated");
        }

        /// <summary>
        /// Cancels screenlock or no effect
        /// </summary>
        public void CancelActivate()
        {            
            // Picked up by StartDelay within half a second and by the check before Invoke, which
            // then skips the action.
            CancelActivateFlag = true;
            Logger.Write("Cancel activated");
        }

    }
}
