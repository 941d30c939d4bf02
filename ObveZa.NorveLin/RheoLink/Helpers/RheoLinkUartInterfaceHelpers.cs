using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.UnitModels;
namespace ObveZa.NorveLin.RheoLink.Helpers;
/// <summary>
/// Provides helper methods for interacting with an UART interface connected RheoLink.
/// </summary>
public static class RheoLinkUartInterfaceHelpers
{
    /// <summary>
    /// Gets the default UART baud rate used by RheoLink devices.
    /// </summary>
    public const int DefaultBaudRate = 19200;
    /// <summary>
    /// Gets the carriage return termination byte used by the RheoLink protocol.
    /// </summary>
    public const byte MessageTermination = 13;
    /// <summary>
    /// Gets the busy status byte indicating the RheoLink is busy processing an earlier request.
    /// </summary>
    public const byte BusyByte = 42;
    /// <summary>
    /// The message encoding method used by MModule RheoLink Devices.
    /// </summary>
    public static readonly Encoding MessageEncoding = SerialPortHelpers.DefaultEncoding;
    /// <summary>
    /// Encodes the provided command bytes into a RheoLink query packet.
    /// </summary>
    /// <param name="commandBytes">The command bytes to include in the query packet.</param>
    /// <returns>The encoded query packet as a string.</returns>
    public static string BuildEncodedQueryPacket(IEnumerable<byte> commandBytes)
    {
        // The list is a copy, so appending the termination never alters the caller's sequence.
        List<byte> queryData = new(commandBytes);
        // The carriage return marks the end of the query and is always the last byte.
        queryData.Add(MessageTermination);
        byte[] bytes = queryData.ToArray();

        return MessageEncoding.GetString(bytes);
    }
    /// <summary>
    /// Decodes the read RheoLink UART response from its raw wire-format bytes.
    /// </summary>
    /// <param name="responseBytes">The raw bytes received from the RheoLink device.</param>
    /// <returns>The decoded byte array representing the RheoLink response.</returns>
    /// <exception cref="ArgumentException">Thrown if the response is missing the message termination.</exception>
    public static Result<byte[]> ProcessResponse(byte[] responseBytes)
    {
        // The busy byte may appear anywhere in the response. It is checked before the termination
        // check, so a busy reply is accepted even without a termination and is returned unchanged
        // rather than hex-decoded.
        bool deviceIsBusy = responseBytes.Contains(BusyByte);
        if (deviceIsBusy)
        {
            return responseBytes.RemoveMessageTermination();
        }
        // We expect there to be a message termination to denote end of command.
        bool isMissingTermination = !responseBytes.Contains(MessageTermination);
        // A failed Result is returned instead of throwing the exception.
        if (isMissingTermination)
        {
            string failureMessage = "Response is missing message termination, cannot process message.";
            var exception  = new ArgumentException(failureMessage, nameof(responseBytes));
            return new Result<byte[]>(exception);
        }

        // Only the text before the first termination is hex-decoded, and trailing bytes are
        // ignored.
        byte[] dataBytes = responseBytes.RemoveMessageTermination();
        string hexString = MessageEncoding.GetString(dataBytes);
        Result<byte[]> decodedBytes = hexString.HexStringToBytes();
        
        return decodedBytes;
    }
    
    /// <summary>
    /// Cuts the array at the first termination byte. For example, {0x41, 0x42, 13, 0x43} gives
    /// {0x41, 0x42}, and a termination at index 0 gives an empty array. Without a termination, the
    /// same array instance is returned, not a copy.
    /// </summary>
    public static byte[] RemoveMessageTermination(this byte[] dataBytes)
    {
        bool containsTermination = dataBytes.Contains(MessageTermination);
        if (!containsTermination)
        {
            return dataBytes;
        }
        int terminationIndex = Array.IndexOf(dataBytes, MessageTermination);
        byte[] newEncodedBytes = new byte[terminationIndex];
        Array.Copy(dataBytes, newEncodedBytes, terminationIndex);
        
        return newEncodedBytes;
    }
}
