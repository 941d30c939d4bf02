/*
 * Converts raw PS145 readings into values. Fixed-point integers become decimals, a status array
 * becomes an error code, and packed integers become a serial string and a calibration date. Unit
 * codes map both ways between the device enums and the shared pressure and temperature enums.
 * Methods returning a Result report undefined codes as failures rather than throwing.
 */
using ObveZa.PressureMeterDevices.PS145.Models;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using ObveZa.UnitModels.TemperatureModels;

namespace ObveZa.PressureMeterDevices.PS145.Helpers
{
    public static class PS145Helpers
    {
        private const int BitsPerByte = 8;
        public const int StatusCodeIndex = 0;
        public const int ErrorCodeIndex = 4;
        public const double PressureScaleFactor = 1000.0;
        public const double TemperatureScaleFactor = 100.0;
        /// <summary>
        /// Sampling delay bounds in milliseconds, spanning the range of one unsigned byte.
        /// </summary>
        public const int MinimumSamplingDelayMilliseconds = 0;
        public const int MaximumSamplingDelayMilliseconds = 255;
        private const int BaseYear = 2010;

        public static readonly PressureUnits DefaultPressureUnits = PressureUnits.mbar;
        public static readonly TemperatureUnits DefaultTemperatureUnits = TemperatureUnits.Celsius;
        /// <summary>
        /// Tare bounds, 0 to 10000 in the default unit mbar.
        /// </summary>
        public static readonly Pressure MinimumTarePressure = new Pressure(0, DefaultPressureUnits);
        public static readonly Pressure MaximumTarePressure = new Pressure(10000, DefaultPressureUnits);

        /// <summary>
        /// Device pressure is fixed-point with three decimals: 12345 becomes 12.345.
        /// </summary>
        public static double ProcessPressureValue(int integerPressure)
        {
            double pressure = integerPressure / PressureScaleFactor;
            return pressure;
        }

        /// <summary>
        /// Temperature has two decimals: 2350 becomes 23.5.
        /// </summary>
        public static double ProcessTemperatureValue(int integerTemperature)
        {
            double temperature = integerTemperature / TemperatureScaleFactor;
            return temperature;
        }

        public static Result<PS145ErrorCode> ProcessStatusResponse(byte[] statusArray)
        {
            // Byte 4 must exist even when the status is clear, so any array shorter than five
            // bytes, including an empty one, fails.
            if (statusArray.Length <= ErrorCodeIndex)
            {
                string failMessage = "Failed to get status, not enough bytes received from device.";
                Exception exception = new IndexOutOfRangeException(failMessage);
                return new Result<PS145ErrorCode>(exception);
            }

            try
            {
                // A zero status byte means no error and byte 4 is ignored; any other value takes
                // the error code from byte 4.
                byte statusFlag = statusArray[StatusCodeIndex];
                bool noError = statusFlag == 0;
                if (noError)
                    return PS145ErrorCode.NoError;

                PS145ErrorCode errorValue = (PS145ErrorCode)statusArray[ErrorCodeIndex];
                return errorValue;
            }
            catch (Exception ex)
            {
                string failMessage = "Failed to get status.";
                Exception exception = new Exception(failMessage, ex);
                return new Result<PS145ErrorCode>(exception);
            }
        }

        public static Result<PS145FilterBufferSize> ProcessFilterBufferSize(int sizeInteger)
        {
            // Rejects integers that are not a declared buffer size before casting, so the returned
            // value is always a named member.
            bool isDefined = Enum.IsDefined(typeof(PS145FilterBufferSize), sizeInteger);
            if (!isDefined)
            {
                string exceptionMessage =
                    $"Value of {sizeInteger} does not map to {nameof(PS145FilterBufferSize)}.";
                Exception exception = new Exception(exceptionMessage);
                return new Result<PS145FilterBufferSize>(exception);
            }

            PS145FilterBufferSize filterBufferSize = (PS145FilterBufferSize)sizeInteger;
            return filterBufferSize;
        }

        /// <summary>
        /// Splits the integer into bits 16 and up, six bits starting at bit 10, and the low ten
        /// bits, printed with five, two and four digits. For 201770, which is 3 &lt;&lt; 16 plus 5
        /// &lt;&lt; 10 plus 42, the result is F00003E05P0042.
        /// </summary>
        public static string ProcessInternalSerialNumber(int serialInteger)
        {
            int bitsShiftedfor5Bits = BitsPerByte + 2;
            int bitsShiftedfor6Bits = BitsPerByte * 2;
            int bitMaskFor10Bits = 1023;

            int bit5Section = (serialInteger >> bitsShiftedfor5Bits) & 63;
            int bit6Section = serialInteger >> bitsShiftedfor6Bits;
            int bit10Section = serialInteger & bitMaskFor10Bits;

            string serialString = $"F{bit6Section:D5}E{bit5Section:D2}P{bit10Section:D4}";
            return serialString;
        }

        /// <summary>
        /// Reads the day from bits 2 to 6, the month from bits 7 to 10, and the year offset from
        /// bits 11 to 15, which is added to 2010; bits 0 and 1 are ignored. For 29500 the fields
        /// are day 15, month 6 and offset 14, so the year is 2024. A zero day or month, or a day
        /// past the month's end, makes the DateTime constructor throw.
        /// </summary>
        public static DateTime ProcessCalibrationDate(int dateInteger)
        {
            int daysShiftFor5Bits = 2;
            int monthsShiftFor4Bits = 7;

            int maskFor5Bits = 31;
            int maskFor4Bits = 15;

            int days = (dateInteger >> daysShiftFor5Bits) & maskFor5Bits;
            int months = (dateInteger >> monthsShiftFor4Bits) & maskFor4Bits;
            int years = ((dateInteger >> 11) & maskFor5Bits) + BaseYear;

            DateTime calibrationDate = new DateTime(years, months, days);

            return calibrationDate;
        }

        public static Result<PressureUnits> ProcessPressureUnitsValue(int unitsValue)
        {
            // Only declared device codes pass; a defined code is then mapped to the shared enum.
            bool isDefined = Enum.IsDefined(typeof(PS145PressureUnits), unitsValue);
            if (!isDefined)
            {
                string exceptionMessage =
                    $"Value of {unitsValue} does not map to {nameof(PS145PressureUnits)}.";
                Exception exception = new Exception(exceptionMessage);
                return new Result<PressureUnits>(exception);
            }

            PS145PressureUnits unitsFlag = (PS145PressureUnits)unitsValue;
            PressureUnits convertedUnitsValue = ConvertToGenericPressureUnits(unitsFlag);

            return convertedUnitsValue;
        }

        /// <summary>
        /// Same check and mapping as the pressure version, applied to temperature codes.
        /// </summary>
        public static Result<TemperatureUnits> ProcessTemperatureUnitsValue(int unitsValue)
        {
            bool isDefined = Enum.IsDefined(typeof(PS145TemperatureUnits), unitsValue);
            if (!isDefined)
            {
                string exceptionMessage =
                    $"Value of {unitsValue} does not map to {nameof(PS145TemperatureUnits)}.";
                Exception exception = new Exception(exceptionMessage);
                return new Result<TemperatureUnits>(exception);
            }

            PS145TemperatureUnits unitsFlag = (PS145TemperatureUnits)unitsValue;
            TemperatureUnits convertedUnitsValue = ConvertToGenericTemperatureUnits(unitsFlag);

            return convertedUnitsValue;
        }

        /// <summary>
        /// PSI and kPa map directly, and every other device unit falls to mbar.
        /// </summary>
        public static PressureUnits ConvertToGenericPressureUnits(PS145PressureUnits deviceUnits) =>
            deviceUnits switch
            {
                PS145PressureUnits.PSI => PressureUnits.PSI,
                PS145PressureUnits.kPa => PressureUnits.kPa,
                _ => PressureUnits.mbar
            };

        /// <summary>
        /// Inverse of the mapping above for the three supported units; any other shared unit
        /// returns a failure naming it.
        /// </summary>
        public static Result<PS145PressureUnits> GetDevicePressureUnits(PressureUnits genericUnits)
        {
            if (genericUnits == PressureUnits.PSI)
                return PS145PressureUnits.PSI;
            else if (genericUnits == PressureUnits.kPa)
                return PS145PressureUnits.kPa;
            else if (genericUnits == PressureUnits.mbar)
                return PS145PressureUnits.mbar;
            else {
                string exceptionMessage = $"PS145 does not support pressure units {genericUnits}.";
                Exception exception = new Exception(exceptionMessage);
                return new Result<PS145PressureUnits>(exception);
            }
        }


        /// <summary>
        /// Fahrenheit and Kelvin map directly, and every other device unit falls to Celsius.
        /// </summary>
        public static TemperatureUnits ConvertToGenericTemperatureUnits(PS145TemperatureUnits deviceUnits) =>
            deviceUnits switch
            {
                PS145TemperatureUnits.Fahrenheit => TemperatureUnits.Fahrenheit,
                PS145TemperatureUnits.Kelvin => TemperatureUnits.Kelvin,
                _ => TemperatureUnits.Celsius
            };

        /// <summary>
        /// Returns PS145 PS145TemperatureUnits based on given generic temperature unit.
        /// Returns a failed result if PS145 does not support given unit.
        /// </summary>
        public static Result<PS145TemperatureUnits> GetDeviceTemperatureUnits(TemperatureUnits genericUnits)
        {
            if (genericUnits == TemperatureUnits.Celsius)
                return PS145TemperatureUnits.Celsius;
            else if (genericUnits == TemperatureUnits.Fahrenheit)
                return PS145TemperatureUnits.Fahrenheit;
            else if (genericUnits == TemperatureUnits.Kelvin)
                return PS145TemperatureUnits.Kelvin;
            else
            {
                string exceptionMessage = $"PS145 does not support temperature units {genericUnits}.";
                Exception exception = new Exception(exceptionMessage);
                return new Result<PS145TemperatureUnits>(exception);
            }
        }
    }
}
