using GN.DeviceInterface;
using GN.DeviceInterface.HID;

internal sealed class BusylightController : TelephonyDeviceSession
{
    private byte color;
    /// <summary>
    /// Probes the busy light once at construction to pick the colour index used for later state
    /// queries.
    /// </summary>
    public BusylightController(string deviceID, string appName) : base(deviceID, appName)
    {
        // If BusylightProbeFailed is already set, the probe is skipped and colour 1 is kept.
        if (BusylightProbeFailed)
        {
            this.color = 1;
            return;
        }
        if (GetSyncApproval() && !BusylightProbeFailed)
        {
            this.color = 1;
            bool illuminating;
            GN_USB_RetCode retValue = DeviceApi.GN_USB_GetBusylightState(DeviceInfo.DeviceID, this.color, out illuminating);
            // Colour 1 answered, so it stays selected.
            if (retValue == GN_USB_RetCode.GN_USB_Success)
                return;

            // A blind-reader error sets BusylightProbeFailed, and the second probe below is
            // skipped.
            if (retValue == GN_USB_RetCode.GN_USB_ERROR_BLIND_USB_READER)
                BusylightProbeFailed = true;

            if (!BusylightProbeFailed)
            {
                // try another color to get correct configuration
                this.color = 4;
                retValue = DeviceApi.GN_USB_GetBusylightState(DeviceInfo.DeviceID, this.color, out illuminating);
                // Both colours failed, so BusylightProbeFailed is set and colour 4 stays stored.
                if (retValue != GN_USB_RetCode.GN_USB_Success)
                    BusylightProbeFailed = true;
            }
        }
    }
}
