/*
 * Checks the shared serial helpers: a 16-bit CRC appended high byte first, an XOR checksum, hex
 * string conversion in both directions, and the shift of a 7-bit I2C address into write and read
 * bytes.
 */
using System.Text;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;

namespace PressureSensorViewer.Tests;

public class SerialHelpersTests
{
    [Fact]
    public void Crc_IsCcittOfThePacketHighByteFirst()
    {
        var packet = Encoding.ASCII.GetBytes("123456789");
        var crc = packet.CalculateCRC();
        // 0x29B1 is the standard CRC-16/CCITT check value for the ASCII string "123456789" with
        // initial value 0xFFFF; changing the last byte to 0xB2 makes the check fail.
        Assert.Equal(new byte[] { 0x29, 0xB1 }, crc);
        Assert.True(SerialCRCHelpers.IsResponseCrcCorrect([.. packet, .. crc], 2));
        Assert.False(SerialCRCHelpers.IsResponseCrcCorrect([.. packet, 0x29, 0xB2], 2));
    }

    [Fact]
    public void Checksum_IsXorOfAllBytes()
    {
        byte[] packet = [0x12, 0x34, 0x56];
        // 0x12 ^ 0x34 = 0x26, then 0x26 ^ 0x56 = 0x70.
        Assert.Equal(0x70, packet.CalculateChecksum());
        Assert.True(SerialChecksumHelpers.IsResponseChecksumCorrect([.. packet, 0x70]));
        Assert.False(SerialChecksumHelpers.IsResponseChecksumCorrect([.. packet, 0x71]));
    }

    [Fact]
    public void HexConversions_RoundTripAndRefuseBadInput()
    {
        byte[] data = [0x0A, 0xFF, 0x10];
        Assert.Equal("0AFF10", data.ConvertByteArrayToHexString());
        // The display form drops leading zeros (0xA), while the hex string keeps two digits per
        // byte (0A).
        Assert.Equal("0xA, 0xFF, 0x10", data.ByteArrayToDisplayString());
        Assert.Equal(Encoding.Latin1.GetBytes("0AFF10"), data.GetHexStringBytes());
        Assert.Equal(data, "0AFF10".HexStringToBytes().Data);
        // An odd-length string and a non-hex digit both fail.
        Assert.True("0AF".HexStringToBytes().Failure);
        Assert.True("0G".HexStringToBytes().Failure);
    }

    [Fact]
    public void DeviceAddress_ShiftsIntoI2CReadAndWriteBytes()
    {
        DeviceAddress address = 0x28;
        // 0x28 << 1 = 0x50 for a write; setting the low bit gives 0x51 for a read, and shifting
        // 0x51 right gives 0x28 back.
        Assert.Equal(0x50, address.SetAsWriteInstruction());
        Assert.Equal(0x51, address.SetAsReadInstruction());
        Assert.Equal(0x28, ((byte)0x51).GetReadByteAsDeviceAddress());
    }
}
