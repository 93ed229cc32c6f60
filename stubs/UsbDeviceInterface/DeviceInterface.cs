// Stand-in for the USB device interface that drives headsets, for a machine with no headset
// attached: no attach callback ever fires, and every call about a device answers with a failure
// code. Only the members that the device library calls are here.
namespace GN.DeviceInterface
{
    using GN.DeviceInterface.HID;

    public enum GN_USB_RetCode
    {
        SUCCESS = 0,
        OK = SUCCESS,
        GN_USB_Success = SUCCESS,
        NOT_IMPL,
        CNTRL_REQUEST_FAILED,
        AUTHORIZATION_FAILED,
        GN_USB_ERROR_BLIND_USB_READER,
    }

    public class GN_USB_DeviceInfo
    {
        public ushort DeviceID;
        public ushort ProductID;
        public ushort VersionNumber;
        public ushort MainUsagePage;
        public string DeviceName;
        public string SerialNumber;
        public string DevicePath;
    }

    public delegate void GN_USB_DeviceAttachedCallback(GN_USB_DeviceInfo deviceInfo);
    public delegate void GN_USB_DeviceRemovedCallback(ushort deviceID);
    public delegate void GN_USB_InputButtonDataCallback(ushort deviceID, ushort usagePage, ushort usage, bool value);
    public delegate void GN_USB_InputValueDataCallback(ushort deviceID, ushort usagePage, ushort usage, int value);
    public delegate void GN_USB_InputValueArrDataCallback(ushort deviceID, ushort usagePage, ushort usage, byte[] values);
    public delegate void GN_USB_ProtocolInputDataCallback(ushort deviceID, byte[] data);

    public class GNDeviceInterface
    {
        private const GN_USB_RetCode NoDevice = GN_USB_RetCode.CNTRL_REQUEST_FAILED;

        /// <summary>
        /// With reportAllDevices set, every attached device is reported; otherwise only the one a
        /// scan names. With no headset attached, none of the callbacks is ever called.
        /// </summary>
        public GNDeviceInterface(bool reportAllDevices, GN_USB_DeviceAttachedCallback deviceAttached, GN_USB_DeviceRemovedCallback deviceRemoved,
            GN_USB_InputButtonDataCallback inputButtonData, GN_USB_InputValueDataCallback inputValueData, GN_USB_InputValueArrDataCallback inputValueArrData,
            GN_USB_ProtocolInputDataCallback protocolInputData, int readTimeout, int writeTimeout)
        {
        }

        public GN_USB_RetCode GN_USB_ScanForDevice(string devicePath) { return NoDevice; }

        public GN_USB_RetCode GN_USB_IsGnProtocolSupported(ushort deviceID, out bool supported)
        {
            supported = false;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_GetFirmwareVersion(ushort deviceID, out string version)
        {
            version = null;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_SetToDeviceAddress(ushort deviceID, byte address) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetAudioDeviceName(ushort deviceID, out string name)
        {
            name = null;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_CheckValidUsage(ushort deviceID, ushort usagePage, ushort usage, GN_USB_ReportType reportType) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetCallStateFlags(ushort deviceID, out uint flags)
        {
            flags = 0;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_SetCallerId(ushort deviceID, string callerId) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetBusylightState(ushort deviceID, out bool state)
        {
            state = false;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_GetBusylightState(ushort deviceID, byte color, out bool state)
        {
            state = false;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_SetBusylightState(ushort deviceID, bool state) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetButtonFeature(ushort deviceID, ushort usagePage, ushort usage, out bool state)
        {
            state = false;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_SetButtonFeature(ushort deviceID, ushort usagePage, ushort usage, bool state) { return NoDevice; }

        public GN_USB_RetCode GN_USB_InitializeInputButtonOnUsage(ushort deviceID, ushort usagePage, ushort usage) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetUsageInfo(ref GN_USB_UsageInfo info) { return NoDevice; }

        public GN_USB_RetCode GN_USB_SetButtonOutput(ushort deviceID, ushort usagePage, ushort usage, bool state, bool send) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetPreferredSoftphone(ushort deviceID, out byte softphone)
        {
            softphone = 0;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_SetPreferredSoftphone(ushort deviceID, byte softphone) { return NoDevice; }

        public GN_USB_RetCode GN_USB_GetConfigModePermission(ushort deviceID, out bool permission)
        {
            permission = false;
            return NoDevice;
        }

        public GN_USB_RetCode GN_USB_EndConfigMode(ushort deviceID) { return NoDevice; }
    }
}
