/*
 * Formats bytes and integers as text for logs, and encodes bytes as two-digit uppercase hex text.
 * ConvertByteToHexString handles a single byte. ConvertByteArrayToHexString joins its output with
 * no separator. Both GetHexStringBytes overloads turn that hex text back into bytes through an
 * encoding, which is SerialPortHelpers.DefaultEncoding when none is given.
 */
using System.Text;

namespace ObveZa.SerialDeviceModels.Helpers
{
    public static class ByteToStringHelpers
    {
        private static readonly string HexToStringPattern = "X2";

        public static string ByteArrayToDisplayString(this IEnumerable<byte> byteArray)
        {
            var list = new List<string>();

            foreach (var dataByte in byteArray)
            {
                // The X format has no fixed width, so 0x05 prints as 0x5 and 0xAB as 0xAB; an
                // empty input yields an empty string.
                list.Add($"0x{dataByte:X}");
            }

            var result = string.Join(", ", list);
            return result;
        }

        public static string IntegerArrayToDisplayString(IEnumerable<int> integers)
        {
            var list = new List<string>();

            foreach (var integer in integers)
            {
                list.Add($"{integer}");
            }

            var result = string.Join(", ", list);
            return result;
        }

        public static string ConvertByteToHexString(byte dataByte)
        {
            return dataByte.ToString(HexToStringPattern);
        }

        public static string ConvertByteArrayToHexString(this IEnumerable<byte> byteArray)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var dataByte in byteArray)
            {
                var hexString = ConvertByteToHexString(dataByte);
                stringBuilder.Append(hexString);
            }

            return stringBuilder.ToString();
        }

        public static byte[] GetHexStringBytes(this IEnumerable<byte> dataByteArray, Encoding? encoding = null)
        {
            var hexString = ConvertByteArrayToHexString(dataByteArray);
            var targetEncoding = encoding ?? SerialPortHelpers.DefaultEncoding;

            // Each hex character becomes one byte here, so two input bytes such as {0x05, 0xAB}
            // give the text 05AB and then four output bytes.
            var bytes = targetEncoding.GetBytes(hexString);
            return bytes;
        }
        
        public static byte[] GetHexStringBytes(this byte data, Encoding? encoding = null)
        {
            var hexString = ConvertByteToHexString(data);
            var targetEncoding = encoding ?? SerialPortHelpers.DefaultEncoding;

            var bytes = targetEncoding.GetBytes(hexString);
            return bytes;
        }
    }
}
