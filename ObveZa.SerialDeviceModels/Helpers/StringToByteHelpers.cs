using System;
using System.Globalization;
using ObveZa.UnitModels;

namespace ObveZa.SerialDeviceModels.Helpers;

public static class StringToByteHelpers
{

    /// <summary>
    /// Two hex chars make one byte, so "0A1F" becomes {0x0A, 0x1F}. Failures come back as a failed
    /// Result rather than a thrown exception. An empty string gives an empty array. A null string
    /// throws when its length is read.
    /// </summary>
    public static Result<byte[]> HexStringToBytes(this string hexString)
    {
        // Validate that the input hex string is the appropriate length to convert to bytes; i.e. is with even number of hex characters
        if (hexString.Length % 2 == 1)
        {
            // Create the error
            var errorMessage = $"Hex string input has odd number of characters; cannot convert to bytes.";
            var ex = new ArgumentException(errorMessage, nameof(hexString));

            // Return the result with the exception
            return new Result<byte[]>(ex);
        }

        // Shifting right by one halves the length, so 6 chars give 3 bytes.
        var numberBytes = hexString.Length >> 1; // Divide input hex characters by 2 to get number of expected output bytes
        var byteArray = new byte[numberBytes]; // Allocate the result byte array

        // Iterate on the byte position
        var inputHex = hexString.AsSpan();
        for (var i = 0; i < numberBytes; i++)
        {
            // Extract the hex string segment and convert to byte
            var hexNumberSegment = inputHex.Slice(start: i * 2, length: 2);
            // NumberStyles.HexNumber also allows leading or trailing white space, so a pair such
            // as " F" parses as 0x0F. A "0x" prefix is not allowed. Two hex digits always fit in a
            // byte.
            var success = byte.TryParse(hexNumberSegment, NumberStyles.HexNumber, null, out var convertedByte);
            if (success == false)
            {
                var errorMessage = $"Unable to convert '{hexNumberSegment.ToString()}' to byte value.";
                var ex = new Exception(errorMessage);
                return new Result<byte[]>(ex);
            }

            // Add the converted value to the return array
            byteArray[i] = convertedByte;
        }

        return byteArray;
    }
}
