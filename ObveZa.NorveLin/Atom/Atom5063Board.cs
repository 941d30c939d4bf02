using System;
using System.IO.Ports;
using System.Linq;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Degassers;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.NorveLin.Atom
{
	/// <summary>
	/// Atom Board device model.
	/// </summary>
	public class Atom5063Board : AtomBoard
	{
		/// <summary>
		/// Default address for a generic Atom Board. Hardware switches will change the address at runtime.
		/// </summary>
		public new const int DefaultAddress = 0x09;

		// Atom 5063 status array lengths
		private const int MinStatusIndex = 0;
		/// <summary>
		/// Indices 0..11 address the twelve status items. MaxStatusLength must stay equal to
		/// MaxStatusIndex + 1, because GetStatus uses it to reject reads that run past the last
		/// item.
		/// </summary>
		private const int MaxStatusIndex = 11;
		private const int MinStatusLength = 1;
		/// <summary>
		/// This value is also the byte count requested for the firmware and PCB part number
		/// strings. Changing it to resize the status table also changes those two requests.
		/// </summary>
		private const int MaxStatusLength = 12;

		// Atom 5063 Device address
		private const int MinDeviceAddress = 1;
		/// <summary>
		/// The range is inclusive, 1 to 127. It is narrower than a byte, so values 0 and 128..255
		/// are rejected by the base SetDeviceAddress bounds.
		/// </summary>
		private const int MaxDeviceAddress = 127;
		/// <summary>
		/// Constructs an instance of <see cref="Atom5063Board"/>.
		/// </summary>
		/// <param name="deviceName">
		/// The name of the instance of the Atom Board. This name is different from the Atom Board Part Number.
		/// </param>
		/// <param name="portName">
		/// The Com Port name that the instance of the Atom Board communicates on.
		/// </param>
		/// <param name="deviceAddress">
		/// Optional device address indicating the switch address of the hardware, which defaults to <see cref="DefaultAddress"/>.
		/// This argument refers to the switch address of the hardware, not the protocol address.
		/// </param>
		/// <param name="baudRate">
		/// Optional argument specifying the baud rate, defaults to 115200.
		/// </param>
		public Atom5063Board(string deviceName, string portName, int deviceAddress = DefaultAddress, int baudRate = DefaultBaudRate)
			: base(deviceName, portName, deviceAddress, baudRate)
		{
		}

		/// <summary>
		/// Constructs an instance of <see cref="Atom5063Board"/>.
		/// </summary>
		/// <param name="deviceName">
		/// The name of the instance of the Atom Board. This name is different from the Atom Board Part Number.
		/// </param>
		/// <param name="serialPort">
		/// The serial port to use for the Atom Board.
		/// </param>
		/// <param name="deviceAddress">
		/// Optional device address indicating the switch address of the hardware, which defaults to <see cref="DefaultAddress"/>.
		/// This argument refers to the switch address of the hardware, not the protocol address.
		/// </param>
		public Atom5063Board(string deviceName, SerialPort serialPort, int deviceAddress = DefaultAddress)
			: base(deviceName, serialPort, deviceAddress)
		{
		}

		/// <summary>
		/// Constructs an instance of <see cref="Atom5063Board"/>.
		/// </summary>
		/// <param name="deviceName">
		/// The name of the instance of the Atom Board. This name is different from the Atom Board Part Number.
		/// </param>
		/// <param name="serialInterface">
		/// The interface through which serial communications are conducted.
		/// </param>
		/// <param name="deviceAddress">
		/// Optional device address indicating the switch address of the hardware, which defaults to <see cref="DefaultAddress"/>.
		/// This argument refers to the switch address of the hardware, not the protocol address.
		/// </param>
		public Atom5063Board(string deviceName, ISerialInterface serialInterface, int deviceAddress = DefaultAddress)
			: base(deviceName, serialInterface, deviceAddress)
		{
		}

		/// <summary>
		/// Constructs an overloaded instance of <see cref="Atom5063Board"/> version 5063.
		/// </summary>
		/// <param name="deviceConfig">
		/// The device configuration element that describes the device.
		/// </param>
		/// <param name="serialInterface">
		/// Optional serial interface used to construct the device. When not supplied, this will
		/// default to <see langword="null"/>, and the device's serial interface will be constructed
		/// directly from the device in question.
		/// </param>
		public Atom5063Board(IDeviceConfig deviceConfig, ISerialInterface serialInterface = default)
			: base(deviceConfig, serialInterface)
		{
		}

		/// <summary>
		/// Gets the firmware part number of the Atom Board 5063.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, with a successful result containing the firmware part number.
		/// </returns>
		public override Result<string> GetFirmwarePartNumber()
		{
			// Get the part number of the firmware of the 5063 that is loaded onto the PCB from the queryable parameter.
			var requestedDataBytes = MaxStatusLength;
			// Asks for 12 bytes (MaxStatusLength), not for a status item. The string length
			// follows that constant.
			return GetFirmwarePartNumber(requestedDataBytes);
		}
		/// <summary>
		/// Gets the PCB part Number of the 5063 board.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, with a successful result containing the PCB part number.
		/// </returns>
		public override Result<string> GetPCBPartNumber()
		{
			// Get the part number of the PCB of the 5063 from the queryable parameter.
			var requestedDataBytes = MaxStatusLength;
			// Requests the same 12-byte length as the firmware part number, taken from
			// MaxStatusLength.
			return GetPCBPartNumber(requestedDataBytes);
		}

		/// <summary>
		/// Set the atom board device address.
		/// </summary>
		/// <param name="deviceAddr">
		/// Valid device address: 1 - 127.
		/// </param>
		/// <returns>
		/// Command response success or error.
		/// </returns>
		public Result SetDeviceAddress(byte deviceAddr)
		{
			// Set the address for the 5063 via a constant parameter.
			return SetDeviceAddress(deviceAddr, MinDeviceAddress, MaxDeviceAddress);
		}

		/// <summary>
		/// Get the selected process data with the given inputs.
		/// </summary>
		/// <param name="startIndex">
		/// The first status item to retrieve. Inclusive.
		/// </param>
		/// <param name="numberOfValues">
		/// The number of process data items to retrieve.
		/// </param>
		/// <returns>
		/// The process data (as an array of int), or an error if the query failed.
		/// </returns>
		public Result<int[]> GetStatus(int startIndex, int numberOfValues = 1)
		{
			// Check the lower and upper bounds for the parameters.
			bool isParamError;
			// This check is the only range guard on a status read. AtomBoard.GetStatus is not
			// virtual and sends whatever it is given, so callers holding an AtomBoard reference
			// bypass these bounds.
			isParamError = (startIndex < MinStatusIndex) || (startIndex > MaxStatusIndex);
			// A count of zero is rejected, so a successful read always returns at least one value
			// for First() below.
			isParamError |= (numberOfValues < MinStatusLength) || (numberOfValues > MaxStatusLength);
			// The window must end inside the table. Start 11 with count 1 ends at 12 and is
			// accepted; start 11 with count 2 ends at 13 and is rejected. Start 0 with count 12
			// reads the whole table.
			isParamError |= (startIndex + numberOfValues) > MaxStatusLength;
			if (isParamError)
			{
				// Bad arguments are reported through the Result, not thrown, so callers see them
				// the same way as a communication failure.
				var ex = new ArgumentException(_loggerHeader + "Parameter Error: Get Status parameter is invalid");
				_logger.Error(ex);
				return new Result<int[]>(ex);
			}

			// Do the command with the useful info.
			return base.GetStatus(startIndex, numberOfValues);
		}
		/// <summary>
		/// Gets the current state of the Atom Board.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, With a successful result containing an <see cref="Atom5063SystemState"/>.
		/// </returns>
		public Result<Atom5063SystemState> GetAtom5063SystemState()
		{
			// Get the first status bit.
			var startIndex = 0;
			// Reads one value at index 0, which holds the board state code.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the status bit.
				return new Result<Atom5063SystemState>(statusResult.Exception);
			}

			// Get the Atom Board state from the first array element of the status result.
			var atom5063SystemState = (Atom5063SystemState)statusResult.Data.First();
			// Casting an int to an enum never fails in C#, so a code with no named member still
			// comes back as success here. GetSystemState is where unmapped codes are caught.
			return atom5063SystemState;
		}

		/// <summary>
		/// Gets the current state of the Atom Board.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, containing an <see cref="DegasserSystemState"/> on success.
		/// </returns>
		public override Result<DegasserSystemState> GetSystemState()
		{
			// The 5063-specific state is read first and then translated. A failed read skips the
			// translation and forwards its exception unchanged.
			var result = GetAtom5063SystemState();
			if (result.Failure)
			{
				// Return the exception if we failed at getting the atom 5063 system state.
				return new Result<DegasserSystemState>(result.Exception);
			}

			var atomSystemState = result.Data;
			// Only codes present in Atom5063ToDegasserState produce a DegasserSystemState. Any
			// other code, including one the enum does not name, ends in the failure below.
			var hasValidValue = AtomBoardHelpers.Atom5063ToDegasserState
				.TryGetValue(atomSystemState, out var degasserState);

			// Return result failure if the state can't be mapped.
			if (!hasValidValue)
			{
				// The message includes the raw enum value, so an unnamed code shows up as its
				// number.
				var error = new Exception($"Atom 5063 state {atomSystemState} cannot be mapped to degasser system state.");
				_logger.Error(error);
				return new Result<DegasserSystemState>(error);
			}

			// Return the result.
			return degasserState;
		}

		/// <summary>
		/// Gets the ADC Counts of the Atom Board.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result with an <see cref="int"/>.
		/// </returns>
		public override Result<int> GetAdcCounts()
		{
			// This is the index for ADC Counts in the Atom Board's process data.
			var startIndex = 1;
			// Index 1 holds the raw ADC value. It is converted by the helper, not returned as-is
			// as on the 5065.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the ADC Counts.
				return new Result<int>(statusResult.Exception);
			}

			// Convert device integer to ADC counts.
			var adcCounts = AtomBoardHelpers.ConvertDeviceIntegerToADCCounts(statusResult.Data.First());

			// Return the result.
			return adcCounts;
		}

		/// <summary>
		/// Get the delta pressure in degasser as a pressure with millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="Pressure"/>.
		/// </returns>
		public Result<Pressure> GetPressureDelta()
		{
			// This is the index for pressure delta in the atom board's process data.
			var startIndex = 2;
			// Index 2 holds the pressure delta. It uses the same device-integer-to-Pressure
			// conversion as the vacuum readings at indices 3 and 11.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the pressure delta.
				return new Result<Pressure>(statusResult.Exception);
			}

			// Convert device integer to actual Pressure value.
			var pressureDelta = AtomBoardHelpers.ConvertDeviceIntegerToPressure(statusResult.Data.First());

			// Return the result.
			return pressureDelta;
		}

		/// <summary>
		/// Get the internal vacuum pressure in the degasser in millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="Pressure"/>.
		/// </returns>
		public override Result<Pressure> GetActualVacuum()
		{
			// This is the index for pressure in the atom board's process data.
			var startIndex = 3;
			// Index 3 holds the vacuum reading that the IDegasserFirmware members expose as the
			// actual vacuum.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the actual vacuum.
				return new Result<Pressure>(statusResult.Exception);
			}

			// Convert device integer to actual pressure value.
			var actualVacuum = AtomBoardHelpers.ConvertDeviceIntegerToPressure(statusResult.Data.First());

			// Return the result.
			return actualVacuum;
		}

		/// <summary>
		/// Gets the actual motor speed in RPM.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public override Result<double> GetActualMotorSpeed()
		{
			// This is the index for motor speed in the atom board's process data.
			var startIndex = 4;
			// Index 4 holds the actual motor speed. Index 9 holds the target speed, and both go
			// through the same RPM conversion.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the actual motor speed.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual RPM value.
			var actualMotorSpeed = AtomBoardHelpers.ConvertDeviceIntegerToRPM(statusResult.Data.First());

			// Return the result.
			return actualMotorSpeed;
		}
		/// <summary>
		/// Gets the proportional value for PID Controls in millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public Result<double> GetPidProportional()
		{
			// This is the index for PID proportional in the atom board's process data.
			var startIndex = 5;
			// Indices 5, 6, 7 and 8 hold the PID proportional, integral, derivative and error
			// terms. All four share ConvertDeviceIntegerToPIDValue.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the PID Proportional.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual mmHg value.
			var pidResult = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResult.Data.First());

			// Return the result.
			return pidResult;
		}
		/// <summary>
		/// Gets the integral value for PID Controls in millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public Result<double> GetPidIntegral()
		{
			// This is the index for PID integral in the atom board's process data.
			var startIndex = 6;
			// Index 6 holds the PID integral term.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the PID Integral.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual mmHg value.
			var pidResult = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResult.Data.First());

			// Return the result.
			return pidResult;
		}
		/// <summary>
		/// Gets the derivative value for PID Controls in millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public Result<double> GetPidDerivative()
		{
			// This is the index for PID derivative in the atom board's process data.
			var startIndex = 7;
			// Index 7 holds the PID derivative term. The 5065 table has no derivative slot.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the PID Derivative.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual mmHg value.
			var pidResult = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResult.Data.First());

			// Return the result.
			return pidResult;
		}
		/// <summary>
		/// Gets the PID error in millimeters of mercury.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public Result<double> GetPidError()
		{
			// This is the index for PID Error in the atom board's process data.
			var startIndex = 8;
			// Index 8 holds the PID error. Here it is scaled by the shared PID helper, whereas the
			// 5065 divides by its own factor of 100.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the PID Error.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual mmHg value.
			var pidResult = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResult.Data.First());

			// Return the result.
			return pidResult;
		}

		/// <summary>
		/// Gets the target motor speed in RPM.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="double"/>.
		/// </returns>
		public Result<double> GetTargetMotorSpeed()
		{
			// This is the index for the target motor speed in the atom board's process data.
			var startIndex = 9;
			// Index 9 holds the target motor speed.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the target motor speed.
				return new Result<double>(statusResult.Exception);
			}

			// Convert device integer to actual RPM value.
			var targetMSpeed = AtomBoardHelpers.ConvertDeviceIntegerToRPM(statusResult.Data.First());

			// Return the result.
			return targetMSpeed;
		}

		/// <summary>
		/// Gets the voltage of the power supply connected to the Atom Board. This value indicates
		/// the voltage between the 24 VDC pin and the ground.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="Voltage"/>.
		/// </returns>
		public Result<Voltage> GetPowerSupply()
		{
			// This is the index for the power supply check in the atom board's process data.
			var startIndex = 10;
			// Index 10 holds the supply voltage reading. It is the only item converted to a
			// Voltage.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the power supply.
				return new Result<Voltage>(statusResult.Exception);
			}

			// Convert device integer to actual voltage value.
			var powerSupply = AtomBoardHelpers.ConvertDeviceIntegerToVoltage(statusResult.Data.First());

			// Return the result.
			return powerSupply;
		}

		/// <summary>
		/// Gets the filtered value of the actual degasser vacuum pressure.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, bearing a successful result containing a <see cref="Pressure"/>.
		/// </returns>
		public Result<Pressure> GetMotorFilteredPressure()
		{
			// This is the index for the filtered pressure value in the atom board's process data.
			var startIndex = MaxStatusIndex;
			// The filtered pressure is the last slot. It is tied to MaxStatusIndex, so adding
			// items after it means moving this reading or the constant.
			var statusResult = GetStatus(startIndex);
			if (statusResult.Failure)
			{
				// Return the exception if we failed at getting the motor filtered Pressure.
				return new Result<Pressure>(statusResult.Exception);
			}

			// Convert device integer to actual mmHg value.
			var filteredPressure = AtomBoardHelpers.ConvertDeviceIntegerToPressure(statusResult.Data.First());

			// Return the result.
			return filteredPressure;
		}

		/// <summary>
		/// Gets the vacuum ready threshold on the Atom Board.
		/// If the difference of vacuum readings between the controlling
		/// sensor and the monitoring sensor is less than or equal to the
		/// threshold value, the degasser system is ready for loading.
		/// </summary>
		/// <returns>
		/// A <see cref="Result{TData}"/> object, with a successful result containing a <see cref="Pressure"/>.
		/// </returns>
		public override Result<Pressure> GetVacuumReadyThreshold()
		{
			// This threshold is a stored board parameter read with GetParameter, not a status
			// item. It uses the same pressure conversion as the status readings.
			var sensorValueResult = GetParameter(CalbedorParameter.VacuumThreshold);
			if (sensorValueResult.Failure)
			{
				// Unlike the status getters, this logs on failure itself, because GetParameter's
				// own logging is not relied on here.
				_logger.Error(_loggerHeader + "Query Command Error: Get Vacuum Ready Threshold.");
				return new Result<Pressure>(sensorValueResult.Exception);
			}

			// Convert device integer to a pressure.
			var vacuumThreshold = AtomBoardHelpers.ConvertDeviceIntegerToPressure(sensorValueResult.Data);
			return vacuumThreshold;
		}

		/// <summary>
		/// Sets the vacuum ready threshold on the Atom Board.
		/// If the difference of vacuum readings between the controlling
		/// sensor and the monitoring sensor is less than
		/// or equal to the threshold value, the degasser system is ready for loading.
		/// </summary>
		/// <returns>
		/// The exception if the parameter is not set properly.
		/// </returns>
		public Result SetVacuumReadyThreshold(Pressure vacuumThreshold)
		{
			// Convert to device integer.
			var degasserValue = AtomBoardHelpers.ConvertPressureToDeviceInteger(vacuumThreshold);

			// Send the command.
			var result = SetParameter(CalbedorParameter.VacuumThreshold, degasserValue);
			// A failed set is only logged. The same Result is returned either way, so the caller
			// decides whether to retry.
			if (result.Failure)
			{
				_logger.Error(_loggerHeader + "Send Command Error: Set Vacuum Ready Threshold.");
			}

			return result;
		}
	}
}
