/*
 * Contract between the view models and the lock service. It covers the countdown and error events,
 * commands to lock now or cancel, and the version, device list and settings that the Settings and
 * About tabs bind through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DrateLor.Common;

namespace DrateLor.Domain
{
    public interface IScreenLockService
    {
        event ShowCountdownHandler ShowCountdown;
        event ReportErrorHandler ReportError;        
        ObservableCollection<string> AttachedDevices { get; set; }        
        void ActivateNow();
        void CancelActivate();
        Version Version { get; }
        bool StartupOnWindowsStartup { get; set; }        
        IEnumerable<int> SupportedDelayedLockInSec { get; }
        int DelayedLockInSec { get; set; }
        LockActionType LockAction { get; set; }        
    }
}
