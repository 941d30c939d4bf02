using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.SerialDeviceModels.Exceptions;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.UnitModels;
using System.Text;

namespace ObveZa.NorveLin.Calbedor.Helpers;

/// <summary>
/// 
/// Methods for helping parse Calbedor's packet format since there is so much commonality.
/// 
/// For more information, see the Calbedor UART specification PDF.
/// 
/// </summary>
public static class CALBEDORProtocolHelpers
{
    /// <summary>
    /// The length of a REE response through the STATUS byte.
    /// </summary>
    private const int ResponseHeaderLength = 2;

    /// <summary>
    /// The length of the trailing/following CRC on a REE/CALBEDOR response packet.
    /// </summary>
    public const int CrcByteLength = 2;

    /// <summary>
    /// The length of a REE response with no DATA bytes.
    /// </summary>
    public const int BaseResponseLength = ResponseHeaderLength + CrcByteLength;

    /// <summary>
    /// Gets the sanctioned encoding for encoding strings in Calbedor commands/responses
    /// according to the spec.
    /// </summary>
    public static readonly Encoding CommandEncoding = Encoding.ASCII;

    /// <summary>
    /// The index in a packet that the LENGTH byte appears in.
    /// Used to help with indexing into the packet.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    private const int ResponseLengthOffset = 1;

    /// <summary>
    /// The index in a packet that the message length is typically
    /// expressed in. Helps with indexing into a full query packet.
    /// </summary>
    private const int MessageLengthByteIndex = 1;

    /// <summary>
    /// The index in a packet where the string length is typically
    /// expressed in.
    /// </summary>
    private const int StringLengthByteIndex = 0;

    /// <summary>
    /// The number of bytes a string length typically takes up,
    /// according to the PDF.
    /// </summary>
    private const int StringLengthBytes = 1;

    /// <summary>
    /// The number of argument bytes that are universally used
    /// in CALBEDOR commands related to strings.
    /// </summary>
    public const int StringArgumentBytes = 2;

    /// <summary>
    /// The maximum length of a string response from a device.
    /// </summary>
    public const int SystemStringMaxLength = 30;

    /// <summary>
    /// Null character; used to trim off the final null byte in a translated string.
    /// </summary>
    private const string NullChar = "\0";

    /// <summary>
    /// The number of bits in a byte in a programming context; this is not necessarily a
    /// universal constant.
    /// </summary>
    private const int BitsPerByte = 8;

    /// <summary>
    /// Processes the status byte of a Rheolink response and, if the status indicates success,
    /// extracts and returns the Data portion of the response if it exists.
    /// </summary>
    /// <param name="responseData">The data returned from a device.</param>
    /// <returns>A result containing an exception in the event the operation failed, or the
    /// bytes in the DATA portion of the response if the operation was successful but has data
    /// in its response packet.</returns>
    public static Result<byte[]> ProcessResponseData(byte[] responseData)
    {
        // Get the length of the packet; expect at least the base length.
        var responseBytes = responseData.Length;
        // Four bytes is the shortest response: status, LEN and two CRC bytes. This check also
        // guarantees that index 1 (LEN) can be read.
        if (responseBytes < BaseResponseLength)
        {
            var exceptionMessage = $"Response requires at least {BaseResponseLength} bytes in order to be processed.";
            var exception = new ResponsePacketLengthException(exceptionMessage);

            return new Result<byte[]>(exception);
        }

        // Get the full length of the packet.
        var packetLength = responseData[ResponseLengthOffset] + 1; // length value doesn't consider the length byte.

        // If the packet fits within the response data, isolate just the packet.
        byte[] responsePacket;
        var hasDataPacket = true;
        // packetLength is LEN + 1. For example, LEN 5 gives 6 bytes: status, LEN, two data bytes,
        // two CRC bytes. Bytes after packetLength are dropped before the CRC check.
        if (packetLength <= responseData.Length)
        {
            responsePacket = new byte[packetLength];
            Array.Copy(responseData, responsePacket, packetLength);
        }
        else
        {
            // Some commands can send Responses without the LEN byte. Default to
            // the full buffer in this case.
            hasDataPacket = false;
            // Without a usable LEN, the whole buffer goes through the CRC check. A mismatch here
            // is reported as a format error, not a CRC error.
            responsePacket = responseData;
        }

        // Evaluate CRC against a full packet recreated from the response.
        var isCrcCorrect = SerialCRCHelpers.IsResponseCrcCorrect(responsePacket, CrcByteLength);
        // CRC is checked before the status is read, so a corrupted status byte is never mistaken
        // for a device error.
        if (!isCrcCorrect)
        {
            string exceptionMessage;
            if (!hasDataPacket)
            {
                exceptionMessage = "Data format is incorrect, device is likely not using CALBEDOR format.";
            }
            else
            {
                exceptionMessage = "CRC calculation does not match response CRC.";
            }
            var exception = new CrcCalculationException(exceptionMessage);

            return new Result<byte[]>(exception);
        }

        // Convert the status into an enum.
        var statusByte = responsePacket.First();
        // An undefined status is rejected here, separately from the known bad statuses below.
        if (!Enum.IsDefined(typeof(CalbedorStatusByte), statusByte))
        {
            const string exceptionMessage = "Unknown CALBEDOR status byte.";
            var exception = new Exception(exceptionMessage);

            return new Result<byte[]>(exception);
        }
        var statusByteEnum = (CalbedorStatusByte)statusByte;

        // If the status byte is not the success byte, return an error.
        if (CalbedorStatusHelpers.BadStatusBytes.ContainsKey(statusByteEnum))
        {
            var message = CalbedorStatusHelpers.BadStatusBytes[statusByteEnum];
            var exception = new Exception(message);

            return new Result<byte[]>(exception);
        }

        // Check if there is any bytes to return.
        var dataBytesLength = packetLength - BaseResponseLength; // LEN byte + CRC_MSB + CRC_LSB + STATUS.
        // With a full packet, header plus data is packetLength − 2 and always fits. This check
        // matters for LEN below 3 (LEN 2 gives −1 data bytes) and for the whole-buffer fallback,
        // where LEN can point past the end.
        if (dataBytesLength < 0 || ResponseHeaderLength + dataBytesLength > responsePacket.Length)
        {
            var exceptionMessage = $"Response length byte of {responsePacket[ResponseLengthOffset]} does not fit a response of {responsePacket.Length} bytes.";
            var exception = new ResponsePacketLengthException(exceptionMessage);

            return new Result<byte[]>(exception);
        }

        var dataBytes = new byte[dataBytesLength];
        // Data starts after status and LEN and stops before the two trailing CRC bytes.
        Array.Copy(responsePacket, ResponseHeaderLength, dataBytes, 0, dataBytesLength);

        // Return the result.
        return dataBytes;
    }

    /// <summary>
    /// Expects the DATA bytes from ProcessResponseData. A first byte of 30 or less is a length that
    /// counts itself: [4,'A','B','C'] gives "ABC". A larger first byte means the whole array is
    /// text: [0x41,0x42] gives "AB". Fewer than 2 bytes fails either way.
    /// </summary>
    public static Result<string> DecodeStringQuery(byte[] responseData)
    {
        try
        {
            // Verify the data field is sufficient to house both the length byte and at least one character.
            var dataFieldLength = responseData.Length;
            if (dataFieldLength < StringArgumentBytes)
            {
                var message = $"Response is less than {StringArgumentBytes} bytes; cannot convert it into a string.";
                var exception = new Exception(message);

                return new Result<string>(exception);
            }

            // If it has a length byte less than 30 (the max length of such strings),
            // process out that length byte before handling it. Otherwise (since some commands
            // are inconsistent in whether or not they include it), just let it be handled like the
            // packet is.
            byte[] stringBytes;
            var stringLength = responseData[StringLengthByteIndex];
            var metFormat = stringLength <= SystemStringMaxLength;
            if (metFormat)
            {
                // The length byte must equal the whole array length, including itself, not the
                // character count.
                if (stringLength != dataFieldLength)
                {
                    var message = "String length byte does not match string length.";
                    var exception = new Exception(message);

                    return new Result<string>(exception);
                }

                stringBytes = responseData.Skip(StringLengthBytes).ToArray();
            }
            else
            {
                stringBytes = responseData;
            }

            // Decode the bytes into a standard .NET string.
            var encoding = CALBEDORProtocolHelpers.CommandEncoding;
            // ASCII decoding turns bytes above 0x7F into '?'. NUL characters are then removed
            // wherever they occur, not only at the end.
            var stringValue = encoding.GetString(stringBytes);

            // An Calbedor device may have left entries set to null (0x00) in the response. Since copying a character gives this value to
            // imply end of string, an actual character is expected.
            var result = stringValue.Replace(CALBEDORProtocolHelpers.NullChar, string.Empty);

            // Return result.
            return result;
        }
        catch (Exception ex)
        {
            // Every exception is returned as a failed result, so this method does not throw.
            return new Result<string>(ex);
        }
    }

    /// <summary>
    /// Folds the bytes big-endian: [0x01,0x02] gives 258. An empty array gives 0. In the default
    /// unchecked context, a fourth byte of 0x80 or more gives a negative value, and a fifth byte
    /// shifts the first one out.
    /// </summary>
    public static Result<int> DecodeIntegerQuery(byte[] dataBytes)
    {
        var result = dataBytes
                     .Aggregate(0, (agg, next) => (agg << BitsPerByte) + next);
        return result;
    }
}
