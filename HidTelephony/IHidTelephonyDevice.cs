using System;

namespace JabraHidTelephonyApi
{
    /// <summary>
    /// A headset as the application sees it; StateChanged reports each of its inputs.
    /// </summary>
    public interface IHidTelephonyDevice
    {
        string Name { get; }
        Version FirmwareVersion { get; }
        string SerialNumber { get; }
        int ProductId { get; }
        string DeviceInstanceId { get; }
        bool IsJackConnectionStateSupported { get; }
        bool IsQDConnectionStateSupported { get; }
        event EventHandler<StatusEventArgs> StateChanged;
    }
}
