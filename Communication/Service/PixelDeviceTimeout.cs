/*
 * Two named timeout levels, short and long, as fixed integer values.
 */
namespace Communication.Service
{
    public enum PixelDeviceTimeout
    {
        Short = 500,
        Long = 30000
    }
}
