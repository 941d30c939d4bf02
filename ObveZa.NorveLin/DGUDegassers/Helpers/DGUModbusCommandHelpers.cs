using System.Text;

namespace ObveZa.NorveLin.DGUDegassers.Helpers
{
	/// <summary>
	/// Helper class for command packets.
	/// </summary>
	public static class DGUModbusCommandHelpers
	{
		/// <summary>
		/// Start of command packet byte.
		/// </summary>
		public const byte StartByte = 0x01;

		/// <summary>
		/// Packet separator byte.
		/// </summary>
		public const byte SeparatorByte = 0x00;

		/// <summary>
		/// The encoding used to convert modbus input/holding to a string.
		/// </summary>
		public static readonly Encoding ModbusEncoding = Encoding.ASCII;
	}
}
