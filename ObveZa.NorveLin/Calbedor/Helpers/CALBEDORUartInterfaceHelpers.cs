using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using System.Text;

namespace ObveZa.NorveLin.Calbedor.Helpers;

/// <summary>
/// Contains constants and helper methods for the <see cref="CALBEDORUartInterface"/>.
/// </summary>
public static class CALBEDORUartInterfaceHelpers
{
    /// <summary>
    /// Gets the sanctioned encoding for communicating with Calbedor devices according to the specification PDF.
    /// </summary>
    public static readonly Encoding MessageEncoding = SerialPortHelpers.DefaultEncoding;

    /// <summary>
    /// Gets the default baud rate for Calbedor devices.
    /// </summary>
    public const int DefaultBaudRate = 115200;

    /// <summary>
    /// An offset applied to a device's own address to derive
    /// the device address to include in a query meant to trigger
    /// it to give a response.
    /// </summary>
    public const int ReadCommandOffset = 128;

    /// <summary>
    /// Gets the responses sentinel character.
    /// </summary>
    public const string ResponsePreamble = "*"; // 0x2A in hex

    /// <summary>
    /// Gets the message termination character.
    /// </summary>
    public const char MessageTermination = '\r';

    /// <summary>
    /// Sets the current device to be in 'read' mode by applying the standard
    /// offset to it for such instructions.
    /// </summary>
    /// <param name="deviceAddress">The device address to apply the offset to.</param>
    /// <returns>The offset address of the current device for response queries.</returns>
    public static char SetAsReadInstruction(this DeviceAddress deviceAddress) =>
        (char)((byte)deviceAddress + ReadCommandOffset);

    /// <summary>
    /// Given a device address, CALBEDOR command, and any parameters/arguments, generates a complete packet for querying a REE board.
    /// </summary>
    /// <param name="deviceAddress">The address of the device to send the packet to.</param>
    /// <param name="commandBytes">The bytes of the command to send.</param>
    /// <returns>A query packet ready for transmission.</returns>
    public static string BuildEncodedQueryPacket(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes)
    {
        // Create a string builder to hold the encoded command.
        var encodedCommand = new StringBuilder();

        // Append the device address and instruction mode byte.
        var encodedAddress = deviceAddress.SetAsReadInstruction();
        // The address goes in as one raw character with the read offset added, not as hex text
        // like the command. For example, address 5 becomes character 133.
        encodedCommand.Append(encodedAddress);

        // The commands are transmited as hexidecimal codes sent as
        // ascii values.
        var encodedCommandBytes = commandBytes.ConvertByteArrayToHexString();
        // Each command byte is sent as hex text, so everything after the address character is
        // printable hex digits.
        encodedCommand.Append(encodedCommandBytes);

        // Append termination character.
        encodedCommand.Append(MessageTermination);

        // Return the complete command string.
        return encodedCommand.ToString();
    }

    /// <summary>
    /// Processes a REE/Calbedor response packet to check if it obeys the format set out in the REE docs and then
    /// isolates data returned from the query if present.
    /// </summary>
    /// <param name="responseBytes">The response bytes the board returned.</param>
    /// <returns>A result containing an exception in the event the response packet was invalid, or
    /// the segment of data from the packet if it was but rather was expected to have data but did not.</returns>
    public static Result<byte[]> ProcessResponse(byte[] responseBytes)
    {
        // Bytes are decoded with the same encoding used to build queries, so the preamble and
        // terminator characters compare as expected.
        var response = MessageEncoding.GetString(responseBytes);
        return ProcessResponse(response);
    }

    /// <summary>
    /// Processes a REE/Calbedor response packet to check if it obeys the format set out in the REE docs and then
    /// isolates data returned from the query if present.
    /// </summary>
    /// <param name="response">The response the board returned.</param>
    /// <returns>A result containing an exception in the event the response packet was invalid, or
    /// the segment of data from the packet if it was but rather was expected to have data but did not.</returns>
    public static Result<byte[]> ProcessResponse(string response)
    {
        // Confirm it starts with the response preamble.
        if (!response.StartsWith(ResponsePreamble))
        {
            const string exceptionMessage = "Response does not start with valid data, '*' is expected.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));

            // An invalid response is returned inside the Result instead of being thrown, so
            // callers must check the Result for the exception.
            return new Result<byte[]>(exception);
        }

        // Check for message termination.
        var contains = response.Contains(MessageTermination.ToString());
        // This check must stay before the IndexOf below. Without it, IndexOf would give -1 and the
        // range slice would throw instead of returning a Result.
        if (!contains)
        {
            const string exceptionMessage = "Response is missing message termination, cannot process message.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));

            return new Result<byte[]>(exception);
        }

        // Isolate response to just the data packet.
        var index = response.IndexOf(MessageTermination);
        // Only text before the first terminator is kept, so anything after it is dropped. For
        // example, "*0A1B\r" becomes "*0A1B", and then "0A1B".
        var responsePacket = response[..index];

        // Remove the preamble by skipping the first index.
        var dataPacket = responsePacket[1..];

        // Extract hex bytes from response.
        var responseBytes = StringToByteHelpers.HexStringToBytes(dataPacket);
        // A response of just "*" and the terminator reaches here with an empty data string.
        return responseBytes;
    }
}
