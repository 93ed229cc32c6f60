/*
 * Event data naming the device that a device service has just dropped.
 */
using System;

namespace JabraHidTelephonyApi
{
    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(IHidTelephonyDevice device)
        {
            Device = device;
        }

        public IHidTelephonyDevice Device { get; private set; }
    }
}
