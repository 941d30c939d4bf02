using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.UnitModels;

namespace ObveZa.NorveLin.Calbedor.Helpers;

/// <summary>
/// Helper methods related to CALBEDOR boards.
/// </summary>
public static class CalbedorBoardHelpers
{
    /// <summary>
    /// Dates travel as a one-byte year offset from 2000, so 2024 is sent as 24. Only the years
    /// 2000–2255 round-trip.
    /// </summary>
    private const int BASE_YEAR = 2000;

    /// <summary>
    /// Converts integer to an array of bytes in correct bit order for
    /// sending as command arguments
    /// </summary>
    /// <param name="value">Integer to convert</param>
    /// <returns>Byte array</returns>
    public static byte[] ConvertIntToBytes(int value)
    {
        // Always yields big-endian bytes, whatever the host order: 258 becomes 00 00 01 02.
        var valueBytes = BitConverter.GetBytes(value);

        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(valueBytes);
        }

        return valueBytes;
    }

    /// <summary>
    /// Convert a Int16 to a byte array with correct ordering bit 
    /// for transmitting.
    /// </summary>
    /// <param name="value">The Int16 to convert</param>
    /// <returns>A big endian byte array of the Int16</returns>
    public static byte[] ConvertInt16ToBytes(ushort value)
    {
        // Takes a ushort despite the Int16 name. 0x1234 becomes 12 34.
        var valueBytes = BitConverter.GetBytes(value);
        
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(valueBytes);
        }

        return valueBytes;
    }

    /// <summary>
    /// Convert a byte array containing an Int16 into an array Int's.
    /// </summary>
    /// <param name="valueArray">Containing the values to convert</param>
    /// <returns>Int array of the converted values</returns>
    public static int[] ConvertByteArrayToInt16Array(byte[] valueArray)
    {
        List<int> results = new();
        // Each pair is read big-endian as a signed 16-bit value, so FF FE gives −2. An odd-length
        // array throws IndexOutOfRangeException on the last byte.
        for (int i = 0; i < valueArray.Length; i += 2)
        {
            var values = new byte[] { valueArray[i], valueArray[i+1] };
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(values);
            }
            Int16 result = BitConverter.ToInt16(values, 0);
            results.Add(result);
        }
        return results.ToArray();
    }

    /// <summary>
    /// Create a byte array for sending a parameter value 
    /// in a command (such as INTERVALS)
    /// </summary>
    /// <param name="parameter">The paramater byte to send</param>
    /// <param name="value">The value that is being set</param>
    /// <returns>Byte array of the parameter arguments</returns>
    public static byte[] CreateParameterArguments(int parameter, int? value = null)
    {
        var parameterBytes = new List<byte>();
        // The parameter is truncated to its low byte. The value, when given, adds four big-endian
        // bytes: (3, 10) gives 03 00 00 00 0A, and (3, null) gives just 03.
        parameterBytes.Add((byte)parameter);
        
        if (value != null)
        {
            var valueBytes = CalbedorBoardHelpers.ConvertIntToBytes((int)value);
            parameterBytes.AddRange(valueBytes);
        }

        return parameterBytes.ToArray();
    }

    /// <summary>
    /// Create a byte array of a date 
    /// </summary>
    /// <param name="valueDate">The date to be used in the array</param>
    /// <returns>Byte array of the date to send</returns>
    public static byte[] CreateArgumentsFromDate(DateTime valueDate)
    {
        // For example, 2024-03-15 gives 18 03 0F. Years outside 2000–2255 wrap when cast to byte.
        byte year = (byte)(valueDate.Year - BASE_YEAR);
        byte month = (byte)valueDate.Month;
        byte day = (byte)valueDate.Day;
        byte[] dateBytes = { year, month, day };
        return dateBytes;
    }

    /// <summary>
    /// Create the date based on the byte array that is recieved in the response
    /// </summary>
    /// <param name="dateArray">The date in byte format</param>
    /// <returns>The datetime of the device</returns>
    public static Result<DateTime> GetDateFromByteArray(byte[] dateArray)
    {
        // Ensure the array is the correct size
        if (dateArray.Length != 3)
        {
            Exception ex = new Exception("Parameter Error: Invalid byte array length");
            return new Result<DateTime>(ex);
        }

        int year = dateArray[0] + BASE_YEAR;
        int month = dateArray[1];
        int day = dateArray[2];

        // The validity check runs before the DateTime constructor, so an impossible date, such as
        // 29 February in a non-leap year, returns a failure instead of throwing.
        if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
        {
            Exception ex = new Exception($"Parameter Error: Invalid date {year}-{month}-{day}");
            return new Result<DateTime>(ex);
        }

        return (new DateTime(year, month, day));
    }
}
