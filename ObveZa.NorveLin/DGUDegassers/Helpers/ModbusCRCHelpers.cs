using System.Collections.Generic;

namespace ObveZa.NorveLin.DGUDegassers.Helpers
{
	/// <summary>
	/// Container class for Modbus CRC static values and methods.
	/// </summary>
	public static class ModbusCRCHelpers
	{
		// The mask that removes the MSB to make sure an unsigned value is obtained.
		private const ushort MSBBitMask = 0x7fff;

		// The polynomial for CRC calculation for DGU data.
		private const ushort CRCPolynomial = 0xA001;

		/// <summary>
		/// The byte length of the CRC value.
		/// </summary>
		public const int CRCLength = 2;

		/// <summary>
		/// Calculate a CRC based on the given packet. The method uses the <see cref="AccumulateModbusCRC"/>
		/// to calculates a running CRC based on the previous CRC calculated and the next byte of the packet.
		/// </summary>
		/// <param name="packet">
		/// The command or response packet excluding the last two CRC bytes.
		/// </param>
		/// <returns>
		/// The two CRC bytes.
		/// </returns>
		/// <remarks>
		/// Please see the Dynamic Gas Unit Protocol Documentation for more information.
		/// </remarks>
		public static byte[] CalculateModbusCRC(IEnumerable<byte> packet)
		{
			// Start with the 2 byte seed 0xFFFF for the first CRC value.
			ushort crc = 0xFFFF;

			// An empty packet leaves the seed untouched, so the result is { 0xFF, 0xFF }.
			foreach (var packetByte in packet)
			{
				crc = AccumulateModbusCRC(packetByte, crc);
			}

			// The high byte is placed first in the returned array, followed by the low byte.
			var crcHighByte = (byte)((crc >> 8) & 0xFF);
			var crcLowByte = (byte)(crc & 0xFF);
			return new[] { crcHighByte, crcLowByte };
		}

		/// <summary>
		/// Calculates the next CRC based on the current CRC and the next packet byte.
		/// </summary>
		/// <param name="packetByte">
		/// The next byte in the packet to be added into the CRC calculation.
		/// </param>
		/// <param name="inputCrc">
		/// The previous CRC to base the calculation on.
		/// </param>
		/// <returns>
		/// The calculated CRC.
		/// </returns>
		private static ushort AccumulateModbusCRC(byte packetByte, ushort inputCrc)
		{
			// The new byte only affects the low 8 bits of the running CRC before shifting.
			var crc = (ushort)(inputCrc ^ packetByte);
			// One pass per bit, least significant bit first. 0xA001 is the bit-reversed form of
			// the 0x8005 polynomial to match this order.
			for (var j = 0; j < 8; j++)
			{
				// If LSB is 1, based on shifted value.
				if ((crc & 1) == 1)
				{
					// The shift always brings in a zero at the top bit, so the result stays within
					// 16 bits.
					crc = (ushort)((((crc >> 1) & MSBBitMask)) ^ CRCPolynomial);
				}
				else
				{
					crc = (ushort)(((crc >> 1) & MSBBitMask));
				}
			}

			return crc;
		}
	}
}
