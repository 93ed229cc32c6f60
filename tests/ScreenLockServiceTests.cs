/*
 * Drives ScreenLockService through fake devices and a recording action, and checks its settings
 * file, the Run registry value, the countdown and the lock action. Each test gets a fresh
 * temporary folder for the settings file, which Dispose deletes. CreateService hooks ShowCountdown
 * so that a shown countdown sets countdownShown and a hidden one sets lockEnded, and the tests
 * wait on those events with timeouts. Devices added to Devices before the service is made count as
 * already present; Plug and Unplug exercise the add and remove events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DrateLor.Common;
using DrateLor.Domain;
using Microsoft.Win32;
using Xunit;

namespace DrateLor.Tests
{
    // ScreenLockService keeps its lock flags in static fields, so its tests stay in this one class
    // and run one after another.
    public class ScreenLockServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and settings
        /// file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly FakeDeviceService devices = new FakeDeviceService();
        private readonly RecordingAction action = new RecordingAction();
        /// <summary>
        /// Every ShowCountdown value in order; a countdown that runs to its end records true then
        /// false.
        /// </summary>
        private readonly List<bool> countdown = new List<bool>();
        private readonly ManualResetEventSlim countdownShown = new ManualResetEventSlim();
        private readonly ManualResetEventSlim lockEnded = new ManualResetEventSlim();

        public ScreenLockServiceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string SettingsFile { get { return Path.Combine(folder, "settings.xml"); } }

        private ScreenLockService CreateService(int delay)
        {
            var service = new ScreenLockService(action, new ScreenLockSettings(SettingsFile), devices);
            service.DelayedLockInSec = delay;
            service.ShowCountdown += show =>
            {
                countdown.Add(show);
                (show ? countdownShown : lockEnded).Set();
            };
            return service;
        }

        [Fact]
        public void DelayAndActionPersistInTheSettingsFile()
        {
            var service = new ScreenLockService(action, new ScreenLockSettings(SettingsFile), devices);
            // With no settings file yet, the delay defaults to 15 seconds and the action to
            // ScreenLock.
            Assert.Equal(15, service.DelayedLockInSec);
            Assert.Equal(LockActionType.ScreenLock, service.LockAction);

            service.DelayedLockInSec = 0;
            service.LockAction = LockActionType.Hibernate;

            // A second service on the same file must see the values stored above, so the setters
            // must save to the file.
            var reread = new ScreenLockService(action, new ScreenLockSettings(SettingsFile), devices);
            Assert.Equal(0, reread.DelayedLockInSec);
            Assert.Equal(LockActionType.Hibernate, reread.LockAction);
        }

        [Fact]
        public void StartWithWindowsAddsAndRemovesTheRunValue()
        {
            const string runKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Makes sure the Run key exists before the service writes to it.
            Registry.CurrentUser.CreateSubKey(runKey).Dispose();
            var service = CreateService(0);

            service.StartupOnWindowsStartup = true;
            Assert.True(service.StartupOnWindowsStartup);
            using (var key = Registry.CurrentUser.OpenSubKey(runKey))
                Assert.NotNull(key.GetValue("DrateLor"));

            service.StartupOnWindowsStartup = false;
            // Only the property is checked after turning it off, not the registry value.
            Assert.False(service.StartupOnWindowsStartup);
        }

        /// <summary>
        /// Runs once with only jack state and once with only QD state, so either flag alone must
        /// make a device watched.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void HookFalseFromAWatchedDeviceRunsTheChosenAction(bool jackAware, bool qdAware)
        {
            var device = new FakeDevice("Headset", jackAware, qdAware);
            devices.Devices.Add(device);
            var service = CreateService(0);
            service.LockAction = LockActionType.Sleep;

            // Going off hook alone must not lock: within half a second no countdown ends and no
            // action runs.
            device.ReportHook(true);
            Assert.False(lockEnded.Wait(500));
            Assert.Empty(action.Invoked);

            // With a zero delay, going back on hook runs the action and ends the countdown; the 5
            // seconds only bound the wait.
            device.ReportHook(false);
            Assert.True(lockEnded.Wait(5000));
            Assert.Equal(LockActionType.Sleep, Assert.Single(action.Invoked));
        }

        private void StartCountdown(Action<ScreenLockService> choice)
        {
            var device = new FakeDevice("Headset", true, false);
            devices.Devices.Add(device);
            var service = CreateService(15);

            // Hook false with a 15-second delay shows the countdown instead of acting at once.
            device.ReportHook(false);
            Assert.True(countdownShown.Wait(5000));
            choice(service);
            // Well before the 15 seconds of the delay.
            Assert.True(lockEnded.Wait(5000));
            // Exactly one show and one hide, whichever choice ended the countdown.
            Assert.Equal(new[] { true, false }, countdown);
        }

        [Fact]
        public void ActivateNowRunsTheActionBeforeTheDelayEnds()
        {
            StartCountdown(service => service.ActivateNow());
            Assert.Equal(LockActionType.ScreenLock, Assert.Single(action.Invoked));
        }

        [Fact]
        public void CancelActivateSkipsTheAction()
        {
            StartCountdown(service => service.CancelActivate());
            Assert.Empty(action.Invoked);
        }

        [Fact]
        public void DeviceWithoutJackOrQdStateIsNotWatched()
        {
            // Neither flag is set, so both the device present at start and the one plugged later
            // stay unsubscribed and unlisted.
            var present = new FakeDevice("Present", false, false);
            var plugged = new FakeDevice("Plugged", false, false);
            devices.Devices.Add(present);
            var service = CreateService(0);

            devices.Plug(plugged);

            Assert.False(present.IsWatched);
            Assert.False(plugged.IsWatched);
            Assert.Empty(service.AttachedDevices);
        }

        [Fact]
        public void PluggingAndUnpluggingUpdateAttachedDevices()
        {
            var device = new FakeDevice("Headset", true, false);
            var service = CreateService(0);

            devices.Plug(device);
            Assert.Equal(new[] { "Headset" }, service.AttachedDevices);
            Assert.True(device.IsWatched);

            devices.Unplug(device);
            Assert.Empty(service.AttachedDevices);
            // Unplugging must also unsubscribe the service from the device.
            Assert.False(device.IsWatched);
        }

        [Fact]
        public void ActionThatThrowsReachesReportError()
        {
            var device = new FakeDevice("Headset", true, false);
            devices.Devices.Add(device);
            var service = CreateService(0);
            // Set after the service is made, so the next hook report makes RecordingAction throw.
            action.Failure = new InvalidOperationException("no session to lock");
            var errors = new List<Tuple<string, bool>>();
            service.ReportError += (message, unrecoverable) => errors.Add(Tuple.Create(message, unrecoverable));

            device.ReportHook(false);

            Assert.True(lockEnded.Wait(5000));
            var error = Assert.Single(errors);
            Assert.Contains("no session to lock", error.Item1);
            // The failure must reach ReportError with its message and with the unrecoverable flag
            // true.
            Assert.True(error.Item2);
        }

        [Fact]
        public void BootBuildsTheModelOnTheDeviceServiceAndCreatesTheSettingsFolder()
        {
            // Mono takes the application data folder from XDG_CONFIG_HOME.
            var before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Points the application data folder into the test folder, so Dispose removes whatever
            // Boot creates.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            try
            {
                Boot.Initialize();
                Assert.Empty(Boot.Model.AttachedDevices);
                // The first save needs the settings folder, which nothing else creates.
                Boot.Model.DelayedLockInSec = 0;
            }
            finally
            {
                // Restores the variable even when an assertion fails, since other tests run in the
                // same process.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
            }
        }
    }
}
