/*
 * Builds I2C address bytes by shifting the address left one bit: 0x50 gives 0xA0 for write and
 * 0xA1 for read, and shifting right drops that bit to restore 0x50.
 */
using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.SerialDeviceModels.Helpers;

public static class GenericI2CHelpers
{
    public static byte SetAsWriteInstruction(this DeviceAddress deviceAddress)
    {
        return (byte)((byte)deviceAddress << 1);
    }

    public static byte SetAsReadInstruction(this DeviceAddress deviceAddress)
    {
        return (byte)(((byte)deviceAddress << 1) + 1);
    }

    public static byte GetReadByteAsDeviceAddress(this byte readAddress)
    {
        return (byte)(readAddress >> 1);
    }
}
