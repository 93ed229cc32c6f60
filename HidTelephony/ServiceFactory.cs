/*
 * Gives callers a new DeviceService behind the IDeviceService interface.
 */
namespace JabraHidTelephonyApi
{
    public static class ServiceFactory
    {
        public static IDeviceService CreateDeviceService()
        {
            return new DeviceService();
        }
    }
}
