using System.Collections.Generic;
using ObveZa.NorveLin.DGUDegassers.Helpers;

namespace ObveZa.NorveLin.DGUDegassers.Models
{
	/// <summary>
	/// Container for DGU command packet information. This class contains static values and helper classes to
	/// generate a DGU command packet.
	/// <param name="function">
	/// <see cref="ModbusFunction"/> The modbus function for the command packet.
	/// </param>
	/// <param name="coilAddress">
	/// The coil address for the command packet. Valid coils can be found in <see cref="CoilReferences" />.
	/// </param>
	/// <param name="value">
	/// The value to set the coil to.
	/// </param>
	/// </summary>
	public class DGUModbusCommandPacket
	{
		/// <summary>
		/// Byte value for the modbus function used by this command packet.
		/// </summary>
		public byte FunctionByte { get; }

		/// <summary>
		/// Byte value for the coil address used by this command packet.
		/// </summary>
		public byte CoilAddress { get; }

		/// <summary>
		/// Value that this command packet will set the coil to.
		/// </summary>
		public byte Value { get; }

		/// <summary>
		/// Array of bytes that represent the command packet.
		/// </summary>
		public byte[] CommandData { get; private set; } = new byte[0];

		/// <summary>
		/// Constructs an instance of the <see cref="DGUModbusCommandPacket"/> with the given parameters.
		/// </summary>
		/// <param name="function">
		/// The modbus function to send.
		/// </param>
		/// <param name="coilAddress">
		/// The coil address to send.
		/// </param>
		/// <param name="value">
		/// Value to set the coil to.
		/// </param>
		public DGUModbusCommandPacket(ModbusFunction function, byte coilAddress, byte value)
		{
			// The constructor sets these before building, because BuildCommandData reads them.
			FunctionByte = (byte)function;
			CoilAddress = coilAddress;
			Value = value;

			// Built once here. The inputs are get-only, so CommandData cannot drift out of step
			// with them.
			BuildCommandData();
		}

		/// <summary>
		/// Constructs an instance of the <see cref="DGUModbusCommandPacket"/> with the given parameters.
		/// </summary>
		/// <param name="function">
		/// The modbus function to send.
		/// </param>
		/// <param name="coilAddress">
		/// The coil address to send.
		/// </param>
		/// <param name="value">
		/// Value to set the coil to.
		/// </param>
		public DGUModbusCommandPacket(ModbusFunction function, byte coilAddress, int value) : this(function, coilAddress, (byte)value)
		{ }

		/// <summary>
		/// Build the byte array that constitutes the command packet bytes to be sent to the DGU.
		/// </summary>
		private void BuildCommandData()
		{
			// Layout is 8 bytes: start 0x01, function, 0x00, coil, 0x00, value, CRC high, CRC low.
			var commandList = new List<byte>();

			// Add the start of header byte
			commandList.Add(DGUModbusCommandHelpers.StartByte);

			// Add modbus function byte
			commandList.Add(FunctionByte);

			// Add separator byte
			commandList.Add(DGUModbusCommandHelpers.SeparatorByte);

			// Add coil address byte
			commandList.Add(CoilAddress);

			// Add separator byte
			commandList.Add(DGUModbusCommandHelpers.SeparatorByte);

			// Add value byte
			commandList.Add(Value);

			// Calculate and add CRC bytes
			var crcBytes = ModbusCRCHelpers.CalculateModbusCRC(commandList);
			// The CRC covers only the six bytes added so far. It has to be appended after it is
			// calculated, or it would be included in its own input.
			commandList.AddRange(crcBytes);

			// Convert command list to array and store it in CommandData.
			CommandData = commandList.ToArray();
		}
	}
}
