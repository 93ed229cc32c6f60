/*
 * Event data naming the device that a device service has just added.
 */
using System;

namespace JabraHidTelephonyApi
{
    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(IHidTelephonyDevice device)
        {
            Device = device;
        }

        public IHidTelephonyDevice Device { get; private set; }
    }
}
