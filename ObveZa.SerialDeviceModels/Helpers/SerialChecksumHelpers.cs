/*
 * Computes a one-byte XOR checksum over a packet and checks a response whose last byte carries
 * that checksum.
 */
using System.Runtime.CompilerServices;

namespace ObveZa.SerialDeviceModels.Helpers;

public static class SerialChecksumHelpers
{
    private const int ChecksumLength = 1;
    
    public static byte CalculateChecksum(this IEnumerable<byte> dataPacket)
    {
        byte checksum = 0x00;
        var isFirstByte = true;
            
        foreach (var dataByte in dataPacket)
        {
            if (isFirstByte)
            {
                // Seeding with the first byte gives the same value as XORing every byte into zero,
                // so {0x01, 0x03, 0x04} yields 0x06 and an empty packet yields 0x00.
                checksum = dataByte;
                isFirstByte = false;
            }
            else
                checksum ^= dataByte;
        }

        return checksum;
    }

    public static bool IsResponseChecksumCorrect(byte[] responseByteArray)
    {
        int length = responseByteArray.Length;
        // An empty response makes this length negative, and the array allocation then throws.
        int amountToCopy = length - ChecksumLength;
        var copyOfRespArray = new byte[amountToCopy];
            
        // Get all but the last byte
        Array.Copy(responseByteArray, copyOfRespArray, amountToCopy);
            
        byte checksum = responseByteArray.Last();
        var calculatedChecksum = CalculateChecksum(copyOfRespArray);

        var isResponseCorrect = checksum == calculatedChecksum;
        return isResponseCorrect;
    }
}
