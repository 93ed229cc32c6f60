/*
 * Keeps the list of headset sessions behind IDeviceService. For each headset the device interface
 * reports, OnDeviceAttached opens a TelephonyDeviceSession named after this process, subscribes to
 * its DeviceRemoved, lists it and raises DeviceAdded. When a session reports removal,
 * OnSessionRemoved unsubscribes, unlists it and raises DeviceRemoved. Each access to the list
 * takes its lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GN.DeviceInterface;

namespace JabraHidTelephonyApi
{
    /// <summary>
    /// Opens a device session on every headset that the device interface reports, and lists it
    /// until the session reports the device removed.
    /// </summary>
    internal sealed class DeviceService : IDeviceService
    {
        private readonly List<IHidTelephonyDevice> devices = new List<IHidTelephonyDevice>();
        private readonly GNDeviceInterface deviceApi;

        public DeviceService()
        {
            // Only the attach callback is set here; removal is learned from each session's own
            // DeviceRemoved event.
            deviceApi = new GNDeviceInterface(true, OnDeviceAttached, null, null, null, null, null, 1500, 8000);
        }

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        public IEnumerable<IHidTelephonyDevice> AvailableDevices
        {
            get
            {
                lock (devices)
                {
                    // Returns a copy, so callers can enumerate while devices come and go.
                    return devices.ToArray();
                }
            }
        }

        private void OnDeviceAttached(GN_USB_DeviceInfo deviceInfo)
        {
            var session = new TelephonyDeviceSession(deviceInfo.DevicePath, Process.GetCurrentProcess().ProcessName);
            session.DeviceRemoved += OnSessionRemoved;
            lock (devices)
            {
                devices.Add(session);
            }
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a null call.
            var handler = DeviceAdded;
            if (handler != null)
                handler(this, new DeviceAddedEventArgs(session));
        }

        private void OnSessionRemoved(object sender, EventArgs e)
        {
            var session = (TelephonyDeviceSession)sender;
            session.DeviceRemoved -= OnSessionRemoved;
            lock (devices)
            {
                devices.Remove(session);
            }
            var handler = DeviceRemoved;
            if (handler != null)
                handler(this, new DeviceRemovedEventArgs(session));
        }
    }
}
