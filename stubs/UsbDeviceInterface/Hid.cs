// Part of the stand-in for the USB device interface (see DeviceInterface.cs): the HID report
// types and the usage description that the device library asks for.
namespace GN.DeviceInterface.HID
{
    public enum GN_USB_ReportType
    {
        INPUT_REPORT,
        OUTPUT_REPORT,
        FEATURE_REPORT,
    }

    public class GN_USB_UsageInfo
    {
        public ushort DeviceID;
        public ushort UsagePage;
        public ushort Usage;
        public GN_USB_ReportType ReportType;
        public bool IsAbsolute;
    }
}
