/*
 * Lists headsets and reports arrivals and removals; DeviceService and the tests' FakeDeviceService
 * implement it.
 */
using System;
using System.Collections.Generic;

namespace JabraHidTelephonyApi
{
    public interface IDeviceService
    {
        IEnumerable<IHidTelephonyDevice> AvailableDevices { get; }
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
    }
}
