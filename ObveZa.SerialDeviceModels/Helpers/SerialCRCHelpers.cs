/*
 * Computes a 16-bit CRC over a packet and checks the trailing CRC bytes of a response against it.
 * CalculateCRC starts from 0xFFFF, folds in each byte through AccumulateCRC and returns the high
 * byte first, so an empty packet gives {0xFF, 0xFF}.
 */
namespace ObveZa.SerialDeviceModels.Helpers;

public static class SerialCRCHelpers
{
    
    public static byte[] CalculateCRC(this IEnumerable<byte> packet)
    {
        ushort crcWord = 0xFFFF;

        foreach (byte dataByte in packet)
        {
            crcWord = AccumulateCRC(dataByte, crcWord);
        }

        // Split CRC into high and low bytes
        var high = (byte)(crcWord >> 8 & 0xFF);
        var low = (byte)(crcWord & 0xFF);

        return new[] { high, low };
    }

    private static ushort AccumulateCRC(byte newData, ushort inputCrc)
    {
        // The two bytes of the running CRC are swapped before the new byte is XORed into the low
        // byte; the shift-and-XOR steps then mix that byte through the word.
        ushort crc = (ushort)((inputCrc >> 8) | (inputCrc << 8));
        crc ^= newData;
        
        unchecked
        {
            crc = (ushort)(crc ^ ((crc & 0xff) >> 4));
            crc = (ushort)(crc ^ (crc << 8 << 4));
            crc = (ushort)(crc ^ ((crc & 0xff) << 4 << 1));
        }
        
        return crc;
    }

    public static bool IsResponseCrcCorrect(byte[] responseByteArray, int crcByteLength)
    {
        int length = responseByteArray.Length;
        int amountToCopy = length - crcByteLength;
        var respCopyArray = new byte[amountToCopy];
        var crcResponseArray = new byte[crcByteLength];
            
        // Get portion of response without CRC bytes
        Array.Copy(responseByteArray, respCopyArray, amountToCopy);

        // Get the CRC bytes
        Array.Copy(responseByteArray, amountToCopy, crcResponseArray, 0, crcByteLength);

        var calculatedCrc = CalculateCRC(respCopyArray);

        // CalculateCRC always returns two bytes, so this match can only succeed when crcByteLength
        // is 2.
        var isResponseCorrect = crcResponseArray.SequenceEqual(calculatedCrc);
        return isResponseCorrect;
    }
}
