using System.Collections.Generic;
using ObveZa.NorveLin.DGUDegassers.Models;
using ObveZa.SharedDevices.Degassers;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.NorveLin.DGUDegassers.Helpers
{
	/// <summary>
	/// Helper class for DGU Degassers.
	/// </summary>
	public static class DGUDegasserHelpers
	{
		/// <summary>
		/// The device sends values in tenths, so the reading is divided by this factor and a
		/// written value is multiplied by it. Example: 7605 from the device is 760.5 mmHg.
		/// </summary>
		private const double PressureScaleFactor = 10.0;
		/// <summary>
		/// The RPM conversions use the same tenths scaling. Converting RPM back to the device casts
		/// to int, which drops the fraction toward zero. Example: 1234.56 RPM becomes 12345, not
		/// 12346.
		/// </summary>
		public const double RpmScaleFactor = 10.0;

		/// <summary>
		/// Converts a number from the device to a <see cref="Pressure"/> object.
		/// </summary>
		/// <param name="readingInteger">
		/// The number to convert to a <see cref="Pressure"/> object from the device.
		/// </param>
		/// <returns>
		/// <see cref="Pressure"/> object from the value.
		/// </returns>
		/// <remarks>
		/// Converts from value received from device (sent as a LONG INT 32bits).
		/// Multiply by 0.1 to convert to decimal value.
		/// </remarks>
		public static Pressure ConvertDeviceIntegerToPressure(int readingInteger)
		{
			// Dividing by a double keeps the tenths. Integer division would lose them, for example
			// 7605 / 10 would give 760.
			var pressureValue = readingInteger / PressureScaleFactor;
			return new Pressure(pressureValue, PressureUnits.mmHg);
		}

		/// <summary>
		/// Convert a <see cref="Pressure"/> value to an <see cref="int"/> value used for the device.
		/// </summary>
		/// <param name="pressure">
		/// The value to convert.
		/// </param>
		/// <returns>
		/// An int that represents the value to be sent to the device.
		/// </returns>
		public static int ConvertPressureToDeviceInteger(Pressure pressure)
		{
			var pressureValue = pressure.InMillimetersOfMercury();
			// The cast truncates toward zero rather than rounding. Example: 760.57 mmHg sends
			// 7605, and reading it back gives 760.5.
			return (int)(pressureValue * PressureScaleFactor);
		}

		/// <summary>
		/// Converts a number from the device to an RPM value.
		/// </summary>
		/// <param name="readingInteger">
		/// The number to convert to the RPM value.
		/// </param>
		/// <returns>
		/// The RPM value from the received value.
		/// </returns>
		/// <remarks>
		/// Converts from value received from device (sent as a LONG INT 32bits).
		/// Multiply by 0.1 to convert to decimal value.
		/// </remarks>
		public static double ConvertDeviceIntegerToRPM(int readingInteger) => readingInteger / RpmScaleFactor;

		/// <summary>
		/// Converts an RPM value to a <see cref="int"/> value used for the device.
		/// </summary>
		/// <param name="rpmValue">
		/// The value to convert.
		/// </param>
		/// <returns>
		/// An int that represents the value to be sent to the device.
		/// </returns>
		public static int ConvertRPMToDeviceInteger(double rpmValue) => (int)(rpmValue * RpmScaleFactor);

		/// <summary>
		/// A dictionary that converts a <see cref=" DGUDegasserState"/> to a <see cref="DegasserSystemState" />.
		/// </summary>
		public static readonly Dictionary<DGUDegasserState, DegasserSystemState> DegasserStateDictionary = new()
		{
			{ DGUDegasserState.Off, DegasserSystemState.Off },
			{ DGUDegasserState.Pumpdown, DegasserSystemState.PumpDown },

			{ DGUDegasserState.BelowThreshold, DegasserSystemState.VacuumOK },
			{ DGUDegasserState.AtSetpoint, DegasserSystemState.VacuumOK },
			{ DGUDegasserState.AboveThreshold, DegasserSystemState.PumpDown },

			{ DGUDegasserState.Fault, DegasserSystemState.Error },
			{ DGUDegasserState.ClosedLoopFault, DegasserSystemState.Error }
		};
	}
}
