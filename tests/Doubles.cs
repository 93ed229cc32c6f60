/*
 * Provides test doubles for ScreenLockService. FakeDevice raises hook reports on demand and tells
 * whether anyone listens. FakeDeviceService holds a plain device list and raises the add and
 * remove events from Plug and Unplug. RecordingAction records each lock action it is asked to run,
 * or throws a preset failure instead.
 */
using System;
using System.Collections.Generic;
using DrateLor.Common;
using DrateLor.Domain;
using JabraHidTelephonyApi;

namespace DrateLor.Tests
{
    // A headset as the device service reports it; the real session stops at its first hidden string.
    internal sealed class FakeDevice : IHidTelephonyDevice
    {
        public FakeDevice(string name, bool jackAware, bool qdAware)
        {
            Name = name;
            IsJackConnectionStateSupported = jackAware;
            IsQDConnectionStateSupported = qdAware;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Identity values are fixed, and DeviceInstanceId reuses the name, so fake devices are
        /// told apart only by name.
        /// </summary>
        public Version FirmwareVersion { get { return new Version(1, 0); } }
        public string SerialNumber { get { return "0001"; } }
        public int ProductId { get { return 1; } }
        public string DeviceInstanceId { get { return Name; } }
        public bool IsJackConnectionStateSupported { get; private set; }
        public bool IsQDConnectionStateSupported { get; private set; }
        public event EventHandler<StatusEventArgs> StateChanged;

        /// <summary>
        /// True while any handler is subscribed, which shows whether the service watches this
        /// device.
        /// </summary>
        public bool IsWatched { get { return StateChanged != null; } }

        public void ReportHook(bool offHook)
        {
            var args = new StatusEventArgs();
            args.Source(ChangeSource.TelephonyOffHook);
            args.Value(offHook);
            if (StateChanged != null)
                StateChanged(this, args);
        }
    }

    internal sealed class FakeDeviceService : IDeviceService
    {
        public readonly List<IHidTelephonyDevice> Devices = new List<IHidTelephonyDevice>();

        /// <summary>
        /// Returns the live list, not a copy as DeviceService does.
        /// </summary>
        public IEnumerable<IHidTelephonyDevice> AvailableDevices { get { return Devices; } }
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        public void Plug(IHidTelephonyDevice device)
        {
            Devices.Add(device);
            // Plug needs a subscriber: with none the event is null and this call throws
            // NullReferenceException; Unplug likewise.
            DeviceAdded(this, new DeviceAddedEventArgs(device));
        }

        public void Unplug(IHidTelephonyDevice device)
        {
            Devices.Remove(device);
            DeviceRemoved(this, new DeviceRemovedEventArgs(device));
        }
    }

    internal sealed class RecordingAction : IScreenLockAction
    {
        public readonly List<LockActionType> Invoked = new List<LockActionType>();
        public Exception Failure;

        public void Invoke(LockActionType action)
        {
            // A set Failure is thrown before recording, so a failing action leaves Invoked
            // unchanged.
            if (Failure != null)
                throw Failure;
            Invoked.Add(action);
        }
    }
}
