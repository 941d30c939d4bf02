namespace ObveZa.NorveLin.Atom
{
    using System.Collections.Generic;
    using ObveZa.SharedDevices.Degassers;
    using ObveZa.UnitModels.ElectricalModels;
    using ObveZa.UnitModels.PressureModels;

    /// <summary>
    /// A helper class which provides methods and dictionaries which are frequently used by the Atom devices.
    /// </summary>
    public static class AtomBoardHelpers
    {
        /// <summary>
        /// Value to use when converting between device value and pressure
        /// </summary>
        private const double PressureScaleFactor = 10.0;

        /// <summary>
        /// Value to use when converting between device value and ADC counts.
        /// </summary>
        private const int AdcReadingScaleFactor = 10;

        /// <summary>
        /// Value to use when converting between device value and rpm
        /// </summary>
        public const double RpmScaleFactor = 10.0;

        /// <summary>
        /// Value to use when converting between device value and PID controller value
        /// </summary>
        private const double PidScaleFactor = 10.0;

        /// <summary>
        /// Value to use when converting between device value and voltage
        /// </summary>
        private const double VoltageScaleFactor = 100.0;

        /// <summary>
        /// A dictionary mapping the 5063 valve board state to the degasser board state.
        /// </summary>
        public static readonly Dictionary<Atom5063SystemState, DegasserSystemState> Atom5063ToDegasserState = new()
        {
            { Atom5063SystemState.Off, DegasserSystemState.Off },
            { Atom5063SystemState.PumpDown, DegasserSystemState.PumpDown },
            { Atom5063SystemState.HighPressure, DegasserSystemState.PumpDown },
            { Atom5063SystemState.AtSetpoint, DegasserSystemState.VacuumOK },
            { Atom5063SystemState.Fault, DegasserSystemState.Error },
        };

        /// <summary>
        /// Unlike the 5063 map, HighPressure and LowPressure both count as VacuumOK here, and only
        /// VeryHighPressure reports PumpDown. A state missing from either map throws
        /// KeyNotFoundException through the indexer. Readonly fixes only the field, so entries can
        /// still be added or replaced.
        /// </summary>
        public static readonly Dictionary<Atom5065SystemState, DegasserSystemState> Atom5065ToDegasserState = new()
        {
            { Atom5065SystemState.Off, DegasserSystemState.Off },
            { Atom5065SystemState.VeryHighPressure, DegasserSystemState.PumpDown },
            { Atom5065SystemState.HighPressure, DegasserSystemState.VacuumOK },
            { Atom5065SystemState.LowPressure, DegasserSystemState.VacuumOK },
            { Atom5065SystemState.AtSetpoint, DegasserSystemState.VacuumOK },
            { Atom5065SystemState.Fault, DegasserSystemState.Error },
        };

        /// <summary>
        /// Converts an raw int value returned from the device to a Pressure.
        /// </summary>
        /// <param name="readingInteger">The raw reading from the device.</param>
        /// <returns>Pressure value.</returns>
        public static Pressure ConvertDeviceIntegerToPressure(int readingInteger)
        {
            // Device integers carry one decimal place, so 1234 reads as 123.4 mmHg.
            var pressureValue = readingInteger / PressureScaleFactor;
            return new Pressure(pressureValue, PressureUnits.mmHg);
        }

        /// <summary>
        /// Converts a Pressure value to the integer value used by the device.
        /// </summary>
        /// <param name="pressure">The pressure value in mmHg.</param>
        /// <returns>Integer value used by the device for Pressure measurements.</returns>
        public static int ConvertPressureToDeviceInteger(Pressure pressure)
        {
            // Converting to mmHg first makes the result the same whatever unit the caller used.
            // The cast truncates toward zero, so 123.47 mmHg gives 1234.
            var mmHg = pressure.InMillimetersOfMercury();
            return (int)(mmHg * PressureScaleFactor);
        }

        /// <summary>
        /// Integer division drops the remainder. 1239 gives 123, and converting back yields 1230.
        /// </summary>
        public static int ConvertDeviceIntegerToADCCounts(int readingInteger) => readingInteger / AdcReadingScaleFactor;

        public static int ConvertADCCountsToDeviceInteger(int adcCounts) => adcCounts * AdcReadingScaleFactor;

        /// <summary>
        /// 15000 reads as 1500.0 rpm. The reverse cast truncates, so 1500.07 rpm gives 15000.
        /// </summary>
        public static double ConvertDeviceIntegerToRPM(int readingInteger) => readingInteger / RpmScaleFactor;

        public static int ConvertRPMToDeviceInteger(double rpmValue) => (int)(rpmValue * RpmScaleFactor);

        public static double ConvertDeviceIntegerToPIDValue(int readingInteger) => readingInteger / PidScaleFactor;

        public static int ConvertPIDValueToDeviceInteger(double pidValue) => (int)(pidValue * PidScaleFactor);

        public static Voltage ConvertDeviceIntegerToVoltage(int readingInteger)
        {
            // Two decimal places, so 1234 reads as 12.34 V.
            var voltageValue = readingInteger / VoltageScaleFactor;
            return new Voltage(voltageValue, VoltageUnits.V);
        }

        public static int ConvertVoltageToDeviceInteger(Voltage voltage)
        {
            // The cast must yield volts to match the factor of 100 used when reading.
            var v = (double)voltage;
            return (int)(v * VoltageScaleFactor);
        }
    }
}
