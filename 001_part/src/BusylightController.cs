using GN.DeviceInterface;
using GN.DeviceInterface.HID;

internal sealed class BusylightController : TelephonyDeviceSession
{
    private byte color;
    /// <summary>
    /// Probes the busy light once at construction to pick the colour index used for later state
    /// queries.
    /// </summary>
    public BusylightController(string id, string path) : base(id, path)
    {
        // If fv is already set, the probe is skipped and colour 1 is kept.
        if (fv)
        {
            this.color = 1;
            return;
        }
        if (GetSyncApproval() && !fv)
        {
            this.color = 1;
            bool illuminating;
            GN_USB_RetCode duration = DeviceApi.GN_USB_GetBusylightState(DeviceInfo.DeviceID, this.color, out illuminating);
            // Colour 1 answered, so it stays selected.
            if (duration == GN_USB_RetCode.GN_USB_Success)
                return;

            // A blind-reader error sets fv, and the second probe below is skipped.
            if (duration == GN_USB_RetCode.GN_USB_ERROR_BLIND_USB_READER)
                fv = true;

            if (!fv)
            {
                // try another color to get correct configuration
                this.color = 4;
                duration = DeviceApi.GN_USB_GetBusylightState(DeviceInfo.DeviceID, this.color, out illuminating);
                // Both colours failed, so fv is set and colour 4 stays stored.
                if (duration != GN_USB_RetCode.GN_USB_Success)
                    fv = true;
            }
        }
    }
}
