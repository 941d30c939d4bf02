using System;
using System.Linq;
using ObveZa.SerialDeviceModels.Exceptions;
using ObveZa.UnitModels;

namespace ObveZa.NorveLin.DGUDegassers.Helpers
{
	/// <summary>
	/// Container for static values and helpers for response packets.
	/// </summary>
	public static class DGUModbusResponseHelpers
	{
		// Minimum data length for a response packet. 
		private const int ResponseOverheadLength = 5;

		// Index of data
		private const int ResponseDataStartIndex = 3;

		// Number of bits in a byte.
		private const int BitsPerBytes = 8;

		// Length of part numbers.
		public const int PartNumberRevisionLength = 10;
		/// <summary>
		/// PartNumberLength plus RevisionLength equals PartNumberRevisionLength (9 + 1 = 10), so
		/// the revision is the single character after the part number.
		/// </summary>
		public const int PartNumberLength = 9;
		public const int RevisionLength = 1;

		/// <summary>
		/// Convert a response packet to bytes. Return only the relevant data.
		/// </summary>
		public static Result<byte[]> ProcessReadResponse(byte[] response)
		{
			// Check that the response isn't malformed by checking that it's long enough to have data.
			var responseLength = response.Length;
			// Five bytes is the frame overhead: 3 header bytes before the data plus 2 trailing CRC
			// bytes. A frame of exactly 5 bytes passes and yields an empty data array.
			if (responseLength < ResponseOverheadLength)
			{
				var message = $"Response requires at least {ResponseOverheadLength} bytes in order to be processed.";
				Exception ex = new ResponsePacketLengthException(message);
				return new Result<byte[]>(ex);
			}

			// Start by checking that the CRC is correct.
			var crcCheckResult = IsResponseCrcCorrect(response);
			// Failure means the CRC check itself could not run. A false Data value, handled next,
			// means the check ran and the CRC did not match.
			if (crcCheckResult.Failure)
			{
				return new Result<byte[]>(crcCheckResult.Exception);
			}

			if (!crcCheckResult.Data)
			{
				var message = "CRC calculation does not match response CRC.";
				Exception ex = new CrcCalculationException(message);
				return new Result<byte[]>(ex);
			}

			// Get the returned data by stripping out the first 3 bytes and the last 2 bytes.
			var dataLength = response.Length - ResponseOverheadLength;
			// Example: a 9-byte response gives 4 data bytes, copied from indexes 3 to 6.
			var responseData = new byte[dataLength];
			Array.Copy(response, ResponseDataStartIndex, responseData, 0, dataLength);
			return responseData;
		}

		/// <summary>
		/// Process a write response to confirm that the correct data was sent back.
		/// </summary>
		/// <param name="responseBytes">
		/// The response bytes from the device.
		/// </param>
		/// <param name="commandBytes">
		/// The command sent to the device.
		/// </param>
		/// <returns>
		/// A <see cref="Result"/> object indicating the success or failure of the process.
		/// </returns>
		public static Result ProcessWriteResponse(byte[] responseBytes, byte[] commandBytes)
		{
			// Check that the response isn't malformed by checking that it's long enough to have data.
			var responseLength = responseBytes.Length;
			if (responseLength < ResponseOverheadLength)
			{
				var message =
					$"Write response requires at least {ResponseOverheadLength} bytes in order to be processed.";
				Exception ex = new ResponsePacketLengthException(message);
				return new Result<byte[]>(ex);
			}

			// Start by checking that the CRC is correct.
			var crcCheckResult = IsResponseCrcCorrect(responseBytes);
			if (crcCheckResult.Failure)
			{
				return new Result<byte[]>(crcCheckResult.Exception);
			}

			if (!crcCheckResult.Data)
			{
				var message = "CRC calculation does not match response CRC.";
				Exception ex = new CrcCalculationException(message);
				return new Result<byte[]>(ex);
			}

			// Check if the bytes match.
			var responseMatch = responseBytes.SequenceEqual(commandBytes);
			// The whole response, header and CRC included, must equal commandBytes byte for byte.
			// The caller must therefore pass the complete frame exactly as it was sent.
			if (responseMatch)
			{
				return Result.Ok;
			}

			var exMessage = "Response data does not match write command data.";
			var exception = new Exception(exMessage);
			return new Result(exception);
		}

		/// <summary>
		/// Check that the response packet has the correct CRC.
		/// </summary>
		/// <param name="responseBytes">
		/// The response packet as a byte array.
		/// </param>
		/// <returns>
		/// True if the CRC for the packet is valid.
		/// </returns>
		public static Result<bool> IsResponseCrcCorrect(byte[] responseBytes)
		{
			// Check that the response isn't malformed by checking that it's long enough to have data.
			var responseLength = responseBytes.Length;
			if (responseLength < ResponseOverheadLength)
			{
				var message = $"CRC check requires at least {ResponseOverheadLength} bytes in order to be processed.";
				Exception ex = new ResponsePacketLengthException(message);
				return new Result<bool>(ex);
			}

			// Start by calculating the CRC based on the input data.
			var dataLength = responseLength - ModbusCRCHelpers.CRCLength;
			// The CRC is calculated over every byte before the trailing CRC bytes, header
			// included.
			var responseData = new byte[dataLength];
			Array.Copy(responseBytes, responseData, dataLength);
			var calculatedCrc = ModbusCRCHelpers.CalculateModbusCRC(responseData);

			// Then pull out CRC bytes from response packet.
			var responseCrcStartIndex = responseLength - ModbusCRCHelpers.CRCLength;
			var responseCrc = new byte[ModbusCRCHelpers.CRCLength];
			Array.Copy(responseBytes, responseCrcStartIndex, responseCrc, 0, ModbusCRCHelpers.CRCLength);

			// Compare them.
			var crcMatch = responseCrc.SequenceEqual(calculatedCrc);
			return crcMatch;
		}

		/// <summary>
		/// Converts the given byte array to a string.
		/// </summary>
		/// <param name="stringBytes">
		/// The bytes representing the string value.
		/// </param>
		/// <returns>
		/// The string value of the bytes.
		/// </returns>
		public static Result<string> GetResponseString(byte[] stringBytes)
		{
			try
			{
				// Decoding errors, including null input, are returned as a failed Result instead
				// of being thrown.
				return DGUModbusCommandHelpers.ModbusEncoding.GetString(stringBytes);
			}
			catch (Exception ex)
			{
				return new Result<string>(ex);
			}
		}

		/// <summary>
		/// Converts the given byte array into an array of words (2 bytes).
		/// </summary>
		/// <param name="dataBytes">
		/// The bytes to convert to words.
		/// </param>
		/// <returns>
		/// An array of words.
		/// </returns>
		public static Result<int[]> GetResponseWords(byte[] dataBytes)
		{
			if (!dataBytes.Any())
			{
				var message = "No data found, cannot convert bytes into words.";
				var ex = new ArgumentException(message, nameof(dataBytes));
				return new Result<int[]>(ex);
			}

			if (dataBytes.Length % 2 == 1)
			{
				var message = "Cannot convert odd number of bytes into words, even number of bytes are required.";
				var ex = new ArgumentException(message, nameof(dataBytes));
				return new Result<int[]>(ex);
			}

			var count = dataBytes.Length >> 1; // Right shift by 1 is equivalent to divide by 2.
			var wordArray = new int[count];
			var offset = 2; // 2 bytes per word.
			for (var i = 0; i < count; i++)
			{
				var start = i * offset;
				// Words are big-endian, with the first byte high. Example: 0x12, 0x34 gives 0x1234
				// (4660).
				var highByte = dataBytes[start] << BitsPerBytes;
				var lowByte = dataBytes[start + 1];
				// Values are unsigned, from 0 to 65535, so 0xFFFF reads as 65535, never -1.
				var value = (ushort)(highByte + lowByte);
				wordArray[i] = value;
			}

			return wordArray;
		}

		/// <summary>
		/// Gets the part number from the device information string.
		/// </summary>
		/// <param name="dataString">
		/// The device information string.
		/// </param>
		/// <returns>
		/// The part number as a string, <see cref="PartNumberLength"/> values in length.
		/// </returns>
		public static Result<string> GetPartNumberString(string dataString)
		{
			var length = dataString.Length;
			// Only a minimum length is enforced here. Longer strings are accepted, and only their
			// first 9 characters are returned.
			if (length < PartNumberLength)
			{
				var message = $"Part number processing requires {PartNumberLength} bytes" +
				              $"but data is {length} bytes.";
				var ex = new ArgumentException(message, nameof(dataString));
				return new Result<string>(ex);
			}
			return dataString.Substring(0, PartNumberLength);
		}

		/// <summary>
		/// Gets the revision number from the device information string.
		/// </summary>
		/// <param name="dataString">
		/// The device information string.
		/// </param>
		/// <returns>
		/// The revision as a string, <see cref="RevisionLength"/> value in length.
		/// </returns>
		public static Result<string> GetRevisionString(string dataString)
		{
			var length = dataString.Length;
			// Unlike the part number check, this requires exactly 10 characters. The revision is
			// the character at index 9.
			if (length != PartNumberRevisionLength)
			{
				var message = $"Revision processing requires {PartNumberRevisionLength} bytes" +
				              $"but data is {length} bytes.";
				var ex = new ArgumentException(message, nameof(dataString));
				return new Result<string>(ex);
			}

			return dataString.Substring(PartNumberLength, RevisionLength);
		}
	}
}
