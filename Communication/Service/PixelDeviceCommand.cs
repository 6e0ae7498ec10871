/*
 * Command codes sent to a pixel device, each with a fixed integer value; UdmxDevice.GetInfo sends
 * INFO inside a PixelDevicePacket to read the device's details.
 */
namespace Communication.Service
{
    public enum PixelDeviceCommand
    {
        WHO_IS_IT = 83,
        INFO = 73,
        VERSION_BOOT = 86,
        VERSION_FW = 118,
        WRITE_IFLASH_MODE = 70,
        WRITE_IDATA_MODE = 102,
        WRITE_BLOCK = 66,
        END_WRITE_FLASH = 67,
        END_WRITE_DATA = 99,
        SWITCH_TO_BOOT = 98,
        WRITE_SETTINGS = 115,
        CLONE_MODE = 77,
        CHANGE_SPEED_DELAY = 68,
        CHANGE_DELAY = 100,
        CHANGE_BRIGHTNESS = 76,
        SET_RAINBOW_DELTA = 72
    }
}
