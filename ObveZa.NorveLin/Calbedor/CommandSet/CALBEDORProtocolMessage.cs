using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.NorveLin.Calbedor.CommandSet;

/// <summary>
/// Encapsulates an Rheolink/Calbedor command to write to a serial port.
/// </summary>
public class CALBEDORProtocolMessage
{
    /// <summary>
    /// Gets the sanctioned encoding for strings in the context of an Calbedor command.
    /// </summary>
    public static readonly Encoding StringEncoding = Encoding.GetEncoding("Latin1");

    /// <summary>
    /// Gets the header length in bytes.
    /// </summary>
    private const int PacketOverheadBytes       = 3; // LENGTH, CMD, DEVICE ADDR

    /// <summary>
    /// The index in the arguments to append the full string length byte to.
    /// </summary>
    private const int StringArgumentBytes       = 2; // length byte + null terminator.

    /// <summary>
    /// CRC bytes for an Calbedor data packet.
    /// </summary>
    private const int CrcBytes                  = 2;

    /// <summary>
    /// 
    /// The following NOTES are from Calbedor command set PDF. Quoted for ease of reference:
    /// > If the Length indicates a string argument, such as SETBOARDSN and SETPODSN, then
    /// > the first byte will be the length of the string (which must be less than or equal
    /// >30) and the ASCII text will be at the most 29 bytes.
    /// >
    /// > If the length is less than 29, the string in the packet must be NULL terminated (with 00).
    /// >
    /// > You will have to increment very string argument LENGTH byte by 2 to account for the added length data byte
    /// > and the added NULL terminator.
    /// 
    /// </summary>
    private const byte StringNullTerminator     = 0x00;
       
    /// <summary>
    /// When a string argument is present, this is the overhead in length
    /// attributed to it.
    /// </summary>
    public const int StringPacketLengthOverhead = 7;
    /// <summary>
    /// This gives 3 + 2 = 5 bytes beyond the arguments. After BuildDataPacket drops the address,
    /// the packet holds LENGTH, command, device number, arguments and two CRC bytes. LENGTH
    /// therefore equals DataPacket.Length; for example, 3 argument bytes give 8.
    /// </summary>
    public const int PacketLengthOverhead = PacketOverheadBytes + CrcBytes;

    /// <summary>
    /// Gets the address of the device the packet is to be sent to.
    /// </summary>
    public DeviceAddress DeviceAddress { get; }

    /// <summary>
    /// Gets the packet command.
    /// </summary>
    public byte Command { get; }

    /// <summary>
    /// Gets the request to the specific board
    /// </summary>
    public byte DeviceNumber { get; private set; }

    /// <summary>
    /// Gets the packet arguments.
    /// </summary>
    public byte[] Arguments { get; private set; } = Array.Empty<byte>();

    /// <summary>
    /// Gets the data packet used in communication.
    /// </summary>
    public byte[] DataPacket { get; private set; } = Array.Empty<byte>();

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceAddress">The address of the device the packet is to be sent to.</param>
    /// <param name="command">The packet command.</param>
    /// <param name="deviceNumber">The device number the packet should be sent to.</param>
    public CALBEDORProtocolMessage(DeviceAddress deviceAddress, byte command, byte deviceNumber)
    {
        // Store it.
        DeviceAddress = deviceAddress;
        Command = command;
        // With no arguments, LENGTH is 5 and the packet holds only the header and CRC.
        DeviceNumber = deviceNumber;

        // Setup packet.
        BuildDataPacket();
    }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceAddress">The address of the device the packet is to be sent to.</param>
    /// <param name="command">The packet command.</param>
    /// <param name="deviceNumber">The device number the packet should be sent to.</param>
    /// <param name="arguments">The packet arguments.</param>
    public CALBEDORProtocolMessage(DeviceAddress deviceAddress, byte command, byte deviceNumber, IEnumerable<byte> arguments)
    {
        // Store it.
        DeviceAddress = deviceAddress;
        Command = command;
        DeviceNumber = deviceNumber;
        // Copied to an array, so later changes to the caller's sequence do not alter Arguments. A
        // null sequence throws.
        Arguments = arguments.ToArray();

        // Setup packet.
        BuildDataPacket();
    }

    /// <summary>
    /// Creates a new instance of the class to sends parameters in a protocol message
    /// </summary>
    /// <param name="deviceAddress">The address of the device the packet is to be sent to.</param>
    /// <param name="command">The packet command.</param>
    /// <param name="deviceNumber">The device number the packet should be sent to.</param>
    /// <param name="parameter">The parameter number.</param>
    /// <param name="value">The optional parameter value to set.</param>
    public CALBEDORProtocolMessage(DeviceAddress deviceAddress, byte command, byte deviceNumber, byte parameter, int? value = null)
    {
        // Store it.
        DeviceAddress = deviceAddress;
        Command = command;
        DeviceNumber = deviceNumber;
        Arguments = CalbedorBoardHelpers.CreateParameterArguments(parameter, value);
        // Setup packet.
        BuildDataPacket();
    }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceAddress">The address of the device the packet is to be sent to.</param>
    /// <param name="command">The packet command.</param>
    /// <param name="deviceNumber">The device number the packet should be sent to.</param>
    /// <param name="stringArgument">The string argument that is expected by commands such as SETPODSN.</param>
    public CALBEDORProtocolMessage(DeviceAddress deviceAddress, byte command, byte deviceNumber, string stringArgument)
    {
        // Store it.
        DeviceAddress = deviceAddress;
        Command = command;
        DeviceNumber = deviceNumber;

        // Setup the arguments to hold the length.
        var argumentLength = (byte)(stringArgument.Length + StringArgumentBytes);

        // Setup list of bytes for string argument in the arguments.
        var argumentsList = new List<byte>();
        // The length byte leads the argument, ahead of the text.
        argumentsList.Add(argumentLength);

        // Add the string bytes.
        var stringBytes = StringEncoding.GetBytes(stringArgument);
        argumentsList.AddRange(stringBytes);

        // Appended whatever the string length.
        argumentsList.Add(StringNullTerminator);

        // Save argument
        Arguments = argumentsList.ToArray();

        // Setup packet.
        BuildDataPacket();
    }

    /// <summary>
    /// Initializes the data packet.
    /// </summary>
    private void BuildDataPacket()
    {
        // Create temporary list.
        var buffer = new List<byte>();
        
        // Add device address. 
        buffer.Add((byte)DeviceAddress);

        // Calculate LENGTH.
        var length = GetPacketLength();
        // LENGTH is taken from Arguments, so every constructor must set them before calling
        // BuildDataPacket.
        buffer.Add(length);
        
        // Add cmd.
        buffer.Add(Command);

        // Add device number.
        buffer.Add(DeviceNumber);

        // Add arguments.
        buffer.AddRange(Arguments);

        // Calculate CRC.
        var crcBytes = buffer.CalculateCRC();
        // The CRC is computed while the device address still heads the buffer, so the address is
        // part of its input even though it is not sent. The removal that follows drops the first
        // byte equal to the address, which is this leading one.
        buffer.AddRange(crcBytes);

        // Remove leading device address.
        buffer.Remove((byte)DeviceAddress);

        // Copy list into the packet.
        DataPacket = buffer.ToArray();
    }

    /// <summary>
    /// Gets the length of the packet to send.
    /// </summary>
    /// <returns>The length of the packet.</returns>
    private byte GetPacketLength()
    {
        // Dynamic assignment based on arguments value.
        var length = (byte)(Arguments.Length + PacketLengthOverhead);
        // Wraps past 255: 251 argument bytes give 256, stored as 0.
        return length;
    }
}
