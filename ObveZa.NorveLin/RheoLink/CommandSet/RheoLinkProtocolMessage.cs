using System;
using System.Collections.Generic;
using ObveZa.NorveLin.RheoLink.Helpers;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;
namespace ObveZa.NorveLin.RheoLink.CommandSet;
/// <summary>
/// Encapsulates methods for building RheoLink protocol data packets.
/// </summary>
public class RheoLinkProtocolMessage
{
    /// <summary>
    /// Gets the default argument value.
    /// </summary>
    public const byte DefaultArgument = 0;
    /// <summary>
    /// Gets the address of the device that the command is intended for.
    /// </summary>
    public DeviceAddress DeviceAddress { get; }
    /// <summary>
    /// Gets the command code of this RheoLink protocol message.
    /// </summary>
    public byte Command { get; }
    /// <summary>
    /// Gets or sets the argument of the command being sent.
    /// </summary>
    public byte? Argument { get; private set; }
    /// <summary>
    /// Gets the encoded packet to be sent as part of this command instruction.
    /// </summary>
    public byte[] DataPacket { get; private set; } = Array.Empty<byte>();
    
    /// <summary>
    /// Initializes a new RheoLink protocol data message.
    /// </summary>
    /// <param name="deviceAddress">The address of the device this message is designated for.</param>
    /// <param name="command">The command code of this message.</param>
    /// <param name="forI2c">Determines if the message is intended for I2c communication, or not</param>
    /// <param name="argument">The argument of the message.</param>
    public RheoLinkProtocolMessage(DeviceAddress deviceAddress, byte command, bool forI2c, byte? argument = null)
    {
        DeviceAddress = deviceAddress;
        Command = command;
        Argument = argument;
        
        // The transport decides the packet layout. UART sends the command plus an optional
        // hex-text argument, and I2C sends command, argument and checksum.
        if (forI2c)
        {
            BuildI2CDataPacket();
        }
        else
        {
            BuildUartDataPacket();
        }
    }
    
    private void BuildUartDataPacket()
    {
        var byteList = new List<byte>();
        // Always include the command.
        byteList.Add(Command);
        // Conditionally encode and append the argument.
        if (Argument != null)
        {
            // Gets the specific hex string byte representation from the specified arguments.
            byte[] hexString = Argument.Value.GetHexStringBytes();
            // Add to collection of bytes.
            byteList.AddRange(hexString);
        }
        
        DataPacket = byteList.ToArray();
    }
    
    private void BuildI2CDataPacket()
    {
        // An absent argument becomes DefaultArgument, so an I2C packet always carries exactly one
        // argument byte.
        Argument ??= DefaultArgument;

        var byteList = new List<byte>()
        {
            DeviceAddress, 
            Command,
            Argument.Value
        };
            
        // The checksum covers the device address as well, even though the address is dropped from
        // the sent packet.
        byte calculatedChecksum = byteList.CalculateChecksum();
            
        byteList.Add(calculatedChecksum);
        // Remove drops the first matching value. The address sits at index 0, so the address
        // itself is removed, even if the command, argument or checksum holds the same value. The
        // final packet is command, argument, checksum.
        byteList.Remove(DeviceAddress);
            
        DataPacket = byteList.ToArray();
    }
}
