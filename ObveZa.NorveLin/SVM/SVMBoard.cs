using System.IO.Ports;
using ObveZa.NorveLin.Calbedor;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.AnalogIO;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.DigitalIO;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;
using ObveZa.UnitModels.PressureModels;
using System.Collections.Concurrent;

namespace ObveZa.NorveLin.SVM;

/// <summary>
/// A class to communicate with an SVM Calbedor board, intended for controller slider valve manifolds.
/// </summary>
public class SVMBoard : BaseCalbedorBoard, IAnalogInputDevice, IAnalogOutputDevice, IDigitalOutputDevice
{

	/// <summary>
	/// The default SVM board address.
	/// </summary>
	/// <remarks>
	/// This is updatable at runtime via <see cref="BaseCalbedorBoard.SetAddress"/>.
	/// </remarks>
	public const int DefaultAddress = 0x20;

	/// <summary>
	/// Slam time (ms) to use during initialization, or null to skip setting during initialization.
	/// </summary>
	private int? _configurationSlamTime = null;

	/// <summary>
	/// Duty cycle (%) to use during initialization, or null to skip setting during initialization.
	/// </summary>
	private int? _configurationDutyCycle = null;


	/// <summary>
	/// A list of all signal names of analog inputs and outputs.
	/// </summary>
	/// <remarks>
	/// Duplicates are not allowed.
	/// </remarks>
	protected readonly List<string> _signalNames = new();

	/// <summary>
	/// Maps solenoid names to corresponding physical channels on the SVM Calbedor board.
	/// </summary>
	private readonly SortedDictionary<string, byte> _solenoidChannelMap = new(StringComparer.OrdinalIgnoreCase);

	private readonly SortedDictionary<string, IAnalogSignal> _analogInputByName = new(StringComparer.OrdinalIgnoreCase);
	private readonly SortedDictionary<string, IAnalogSignal> _analogOutputsByName = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// A collection of every solenoid name configured for this SVM.
	/// </summary>
	public IEnumerable<string> SolenoidNames => _solenoidChannelMap.Keys;

	/// <summary>
	/// A collection of every AO/AI signal name configured for this SVM.
	/// </summary>
	public IEnumerable<string> SignalNames => _signalNames;




	/// <summary>
	/// Constructor
	/// </summary>
	public SVMBoard(string deviceName, string portName, int deviceAddress = DefaultAddress, int baudRate = DefaultBaudRate)
			: base(deviceName, portName, deviceAddress, baudRate)
	{ }

	/// <summary>
	/// Constructor
	/// </summary>
	public SVMBoard(string deviceName, SerialPort serialPort, int deviceAddress = DefaultAddress)
			: base(deviceName, serialPort, deviceAddress)
	{ }

	/// <summary>
	/// Constructor
	/// </summary>
	public SVMBoard(string deviceName, ISerialInterface serialInterface, int deviceAddress = DefaultAddress)
			: base(deviceName, serialInterface, deviceAddress)
	{ }



	/// <summary>
	/// Constructor, uses board settings from config.
	/// </summary>
	public SVMBoard(ISVMConfig svmConfig, ISerialInterface? serialInterface = null) : base(svmConfig, serialInterface)
	{
		// These values are only stored here and sent to the board later by Initialize. A null
		// value means that setting is left as it is on the board.
		_configurationSlamTime = svmConfig.SlamTime;
		_configurationDutyCycle = svmConfig.DutyCycle;

		// Inputs are added first, then outputs, then solenoids. The first failure throws out of
		// the constructor. A name reused across these groups fails on whichever entry comes later.
		Setup(svmConfig);
	}


	/// <summary>
	/// Adds the analog inputs, analog outputs and solenoids of the given configuration.
	/// </summary>
	private void Setup(ISVMConfig svmConfig)
	{
		foreach (var analogInputConfig in svmConfig.AnalogInputs)
		{
			Result initializeInputResult = AddAnalogInput(analogInputConfig);
			if (initializeInputResult.Failure)
				throw initializeInputResult.Exception;
		}

		foreach (var analogOutputConfig in svmConfig.AnalogOutputs)
		{
			Result initializeInputResult = AddAnalogOutput(analogOutputConfig);
			if (initializeInputResult.Failure)
				throw initializeInputResult.Exception;
		}

		foreach (var solenoid in svmConfig.Solenoids)
		{
			var setSolenoidResult = AssignSolenoid(solenoid);
			if (setSolenoidResult.Failure)
				throw setSolenoidResult.Exception;
		}
	}


	/// <inheritdoc cref="ICalbedorBoard.Initialize()"/>
	public override Result Initialize()
	{
		// Slam time is applied before duty cycle. If the slam time fails, the method returns early
		// and the duty cycle is not attempted.
		if (_configurationSlamTime is not null)
		{
			Result setSlamTimeResult = SetSolenoidSlamTime(_configurationSlamTime.Value);
			if (setSlamTimeResult.Failure)
			{
				_logger.Error(setSlamTimeResult.Exception);
				return setSlamTimeResult;
			}
		}

		if (_configurationDutyCycle is not null)
		{
			Result setDutyCycleResult = SetDutyCycle(_configurationDutyCycle.Value);
			if (setDutyCycleResult.Failure)
			{
				_logger.Error(setDutyCycleResult.Exception);
				return setDutyCycleResult;
			}
		}

		// When neither value was configured, this succeeds without any communication with the
		// board.
		return Result.Ok;
	}

	/// <summary>
	/// Issues a command the to SVM Calbedor board to read its status.
	/// </summary>
	/// <returns>
	/// An SVM status byte representing the current state of the SVM module.
	/// </returns>
	public Result<CalbedorStatusByte> GetStatus()
	{
		Result<byte[]> deviceStatusResult = GetDeviceStatus();
		if (deviceStatusResult.Failure)
			return new Result<CalbedorStatusByte>(deviceStatusResult.Exception);

		byte[] bytes = deviceStatusResult.Data;

		// The first byte is a ready flag. Zero returns NotReady without reading the error-code
		// byte.
		byte statusBit = bytes[0];
		if (statusBit == 0) return CalbedorStatusByte.NotReady;

		try
		{
			// A response too short to hold the error code raises IndexOutOfRangeException, which
			// the first catch turns into a failed Result. The cast to the enum does not check the
			// byte. Any value, including one that is not a named member, is returned as it is.
			byte errorCode = bytes[SVMBoardHelpers.ErrorCodeIndex];
			return (CalbedorStatusByte)errorCode;
		}
		catch (IndexOutOfRangeException e)
		{
			_logger.Error(e, $"{_loggerHeader}Failed to get status, not enough bytes received from device.");
			return new Result<CalbedorStatusByte>(e);
		}
		catch (Exception ex)
		{
			_logger.Error(ex, $"{_loggerHeader}Failed to get status.");
			return new Result<CalbedorStatusByte>(ex);
		}
	}

	/// <summary>
	/// Assigns a solenoid valve signal name to a specific SVM channel.
	/// </summary>
	/// <param name="config">SVM solenoid configuration which contains channel number and signal name.</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result AssignSolenoid(SVMSolenoidConfig config)
	{
		// A config without a channel or signal name is rejected before any name is reserved.
		int? channel = config.Channel;
		if (channel is null)
		{
			string errorMessage = $"{_loggerHeader}Solenoid channel config is not set, cannot assign solenoid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		// This only confirms the channel fits in a byte. The string/int overload then applies the
		// narrower solenoid channel range.
		if (channel < byte.MinValue || channel > byte.MaxValue)
		{
			string errorMessage = $"{_loggerHeader}Solenoid channel must be an 8 bit value, cannot assign solenoid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		string? signalName = config.SignalName;
		if (signalName is null)
		{
			string errorMessage = $"{_loggerHeader}Solenoid channel signal name is not set, cannot assign solenoid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		return AssignSolenoid(signalName, channel.Value);
	}

	/// <summary>
	/// Assigns a solenoid valve signal name to a specific SVM channel.
	/// </summary>
	/// <param name="signalName">
	/// The name to associate with the given solenoid channel.
	/// </param>
	/// <param name="channel">The solenoid channel to associate with the given signal name, [1, 10]</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result AssignSolenoid(string signalName, int channel)
	{
		// The range is checked before AddSignalName. An invalid channel therefore fails without
		// reserving the signal name.
		if (channel < SVMBoardHelpers.SolenoidChannelMin || channel > SVMBoardHelpers.SolenoidChannelMax)
		{
			string errorMessage = $"{_loggerHeader}Solenoid number {channel}, is not valid, cannot assign solenoid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		// The name must be unique across every signal. A solenoid name that is already assigned
		// fails here, so it cannot be moved to another channel by calling this again.
		Result addSignalResult = AddSignalName(signalName);
		if (addSignalResult.Failure)
		{
			_logger.Error($"{_loggerHeader}Failed to assign solenoid.");
			return addSignalResult;
		}

		// Because AddSignalName rejects names already in use, this indexer write only ever adds a
		// new entry and never replaces one.
		_solenoidChannelMap[signalName] = (byte)channel;
		return Result.Ok;
	}

	/// <summary>
	/// Deactivates all solenoids.
	/// </summary>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result DeactivateAllSolenoids()
	{
		// This reuses the single-solenoid deactivate command, with a special argument in place of
		// a channel number. That argument is outside the solenoid channel range, which is why it
		// does not go through DeactivateSolenoidValve(byte).
		Result sendResult = Send(CalbedorCommand.DeactivateSolenoidValve, 0, SVMBoardHelpers.DeactivateAllSolenoidsArgument);

		if (sendResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to deactivate all solenoids.";
			_logger.Error(errorMessage);
			return sendResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Activates the solenoid of the given number.
	/// </summary>
	/// <param name="solenoidValveNumber">A solenoid channel number, [1, 10]</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result ActivateSolenoidValve(byte solenoidValveNumber)
	{
		// The range is also checked here, because callers can pass a raw channel number without
		// going through the solenoid map.
		if (solenoidValveNumber is < SVMBoardHelpers.SolenoidChannelMin or > SVMBoardHelpers.SolenoidChannelMax)
		{
			string errorMessage = $"{_loggerHeader}Failed to activate solenoid, " +
				$"solenoid number {solenoidValveNumber} is not valid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		Result sendResult = Send(CalbedorCommand.ActivateSolenoidValve, 0, solenoidValveNumber);

		if (sendResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to activate solenoid.";
			_logger.Error(errorMessage);
			return sendResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Activates the solenoid with the given signal name.
	/// </summary>
	/// <param name="signalName">A solenoid signal name.</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result ActivateSolenoidValve(string signalName)
	{
		// The lookup is case-insensitive, matching the comparer of the solenoid map.
		if (!_solenoidChannelMap.ContainsKey(signalName))
		{
			string errorMessage = $"{_loggerHeader}Failed to activate solenoid, " +
				$"solenoid name '{signalName}' not found.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		byte channel = _solenoidChannelMap[signalName];
		return ActivateSolenoidValve(channel);
	}

	/// <summary>
	/// Deactivates the solenoid of the given number.
	/// </summary>
	/// <param name="solenoidValveNumber">A solenoid channel number, [1, 10]</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result DeactivateSolenoidValve(byte solenoidValveNumber)
	{
		// Same range rule as activation. Out-of-range numbers fail before anything is sent.
		if (solenoidValveNumber is < SVMBoardHelpers.SolenoidChannelMin or > SVMBoardHelpers.SolenoidChannelMax)
		{
			string errorMessage = $"{_loggerHeader}Failed to deactivate solenoid, " +
				$"solenoid number {solenoidValveNumber} is not valid.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		Result sendResult = Send(CalbedorCommand.DeactivateSolenoidValve, 0, solenoidValveNumber);

		if (sendResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to deactivate solenoid.";
			_logger.Error(errorMessage);
			return sendResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Deactivates the solenoid with the given signal name.
	/// </summary>
	/// <param name="signalName">A solenoid signal name.</param>
	/// <returns>
	/// An  <see cref="Result"/> which is a success if no exceptions occur.
	/// </returns>
	public Result DeactivateSolenoidValve(string signalName)
	{
		if (!_solenoidChannelMap.ContainsKey(signalName))
		{
			string errorMessage = $"{_loggerHeader}Failed to deactivate solenoid, " +
				$"solenoid name '{signalName}' not found.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		byte channel = _solenoidChannelMap[signalName];
		return DeactivateSolenoidValve(channel);
	}

	#region Analog Input / Output

	/// <summary>
	/// Adds an analog signal to the system's list of analog inputs.
	/// </summary>
	/// <param name="config">The configuration of the signal to add.</param>
	public Result AddAnalogInput(IAnalogSignalConfig config)
	{
		try
		{
			// Any exception from building the signal is returned as a failed Result rather than
			// thrown. Setup then rethrows it.
			AnalogSignal analogSignal = new(config);
			return AddAnalogInput(analogSignal);
		}
		catch (Exception e)
		{
			_logger.Error(e, $"{_loggerHeader}Failed to add analog input from config.");
			return new Result(e);
		}
	}

	/// <summary>
	/// Adds an analog signal to the system's list of analog inputs.
	/// </summary>
	/// <param name="analogSignal">The signal to add.</param>
	public Result AddAnalogInput(IAnalogSignal analogSignal)
	{
		string signalName = analogSignal.SignalName;

		// The name is reserved in the shared list before the signal is stored. It is checked
		// against outputs and solenoids as well as inputs.
		Result addSignalResult = AddSignalName(signalName);
		if (addSignalResult.Failure)
		{
			_logger.Error($"{_loggerHeader}Failed to add analog input.");
			return addSignalResult;
		}

		try
		{
			// Uniqueness is already enforced by AddSignalName, so this write only adds and never
			// replaces an existing input.
			_analogInputByName[signalName] = analogSignal;
			return Result.Ok;
		}
		catch (Exception e)
		{
			_logger.Error(e, $"{_loggerHeader}Failed to add analog input.");
			return new Result(e);
		}
	}

	/// <summary>
	/// Adds an analog signal to the system's list of analog outputs.
	/// </summary>
	/// <param name="config">The configuration of the signal to add.</param>
	public Result AddAnalogOutput(IAnalogSignalConfig config)
	{
		try
		{
			// Same as for inputs: construction errors become a failed Result.
			AnalogSignal analogSignal = new(config);
			return AddAnalogOutput(analogSignal);
		}
		catch (Exception e)
		{
			_logger.Error(e, $"{_loggerHeader}Failed to add analog output from config.");
			return new Result(e);
		}
	}

	/// <summary>
	/// Adds an analog signal to the system's list of analog outputs.
	/// </summary>
	/// <param name="analogSignal">The signal to add.</param>
	public Result AddAnalogOutput(IAnalogSignal analogSignal)
	{
		string signalName = analogSignal.SignalName;

		Result addSignalResult = AddSignalName(signalName);
		if (addSignalResult.Failure)
		{
			_logger.Error($"{_loggerHeader}Failed to add analog input.");
			return addSignalResult;
		}

		try
		{
			// Same as for inputs: the name was reserved just above, so this only adds a new entry.
			_analogOutputsByName[signalName] = analogSignal;
			return Result.Ok;
		}
		catch (Exception e)
		{
			_logger.Error(e, $"{_loggerHeader}Failed to add analog input.");
			return new Result(e);
		}
	}

	/// <inheritdoc cref="IAnalogInputDevice.GetAnalogInput(int)"/>
	public Result<Voltage> GetAnalogInput(int channel)
	{
		if (channel is < SVMBoardHelpers.AnalogInputChannelMin or > SVMBoardHelpers.AnalogInputChannelMax)
		{
			string errorMessage = $"{_loggerHeader}Failed to get analog input, channel is {channel} but must be between " +
				$"[{SVMBoardHelpers.AnalogInputChannelMin},{SVMBoardHelpers.AnalogInputChannelMax}]";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result<Voltage>(exception);
		}

		// The ADC reference is read on every call, because decoding the raw count depends on it.
		// Each reading therefore needs two exchanges with the board, and the reference is read
		// first.
		Result<SVMVoltageReference> getReferenceResult = GetADCReferenceLevel();
		if (getReferenceResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get analog input, cannot get DAC reference level.";
			_logger.Error(failureMessage);
			return new Result<Voltage>(getReferenceResult.Exception);
		}

		Result<int> getValueResult = GetADCChannelValue(channel);
		if (getValueResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get analog input, cannot get ADC channel value.";
			_logger.Error(failureMessage);
			return new Result<Voltage>(getValueResult.Exception);
		}

		int value = getValueResult.Data;
		SVMVoltageReference reference = getReferenceResult.Data;
		// The same raw count decodes to a different voltage under a different reference level.
		return SVMBoardHelpers.DecodeADCValue(value, reference);
	}

	/// <inheritdoc cref="IAnalogInputDevice.GetAnalogInput(string)"/>
	public Result<Voltage> GetAnalogInput(string signalName)
	{
		bool found = _analogInputByName.TryGetValue(signalName, out var signal);
		if (!found)
		{
			string errorMessage = $"{_loggerHeader}Failed to get analog input, " +
				$"signal name '{signalName}' is not configured.";
			_logger.Error(errorMessage);
			Exception exception = new KeyNotFoundException(errorMessage);
			return new Result<Voltage>(exception);
		}

		// TryGetValue returned true, so the signal is not null here. The stored channel is
		// range-checked again by the channel overload.
		int channel = signal!.Channel;
		return GetAnalogInput(channel);
	}

	/// <inheritdoc cref="IAnalogOutputDevice.SetAnalogOutput(int, Voltage)"/>
	public Result SetAnalogOutput(int channel, Voltage voltage)
	{
		if (channel is < SVMBoardHelpers.AnalogOutputChannelMin or > SVMBoardHelpers.AnalogOutputChannelMax)
		{
			string errorMessage = $"{_loggerHeader}Failed to set analog output, channel is {channel} but must be between " +
				$"[{SVMBoardHelpers.AnalogOutputChannelMin},{SVMBoardHelpers.AnalogOutputChannelMax}]";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		// The DAC reference is read on every call, because the encoded output bytes depend on it.
		Result<SVMVoltageReference> getReferenceResult = GetDACReferenceLevel();
		if (getReferenceResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to set analog output, cannot get DAC reference level.";
			Exception exception = new Exception(failureMessage);
			_logger.Error(exception);
			return getReferenceResult;
		}

		SVMVoltageReference reference = getReferenceResult.Data;
		Result<byte[]> encodeVoltageResult = SVMBoardHelpers.BuildAnalogVoltageArguments(voltage, reference);
		if (encodeVoltageResult.Failure)
		{
			Exception exception = encodeVoltageResult.Exception;
			_logger.Error(exception, $"{_loggerHeader}Failed to calculate analog output setting.");
			return encodeVoltageResult;
		}

		byte[] encodedVoltageData = encodeVoltageResult.Data;
		// The payload is the channel byte followed by the encoded voltage bytes. The range check
		// above keeps the channel within the allowed output channels before the cast.
		Result sendResult = Send(CalbedorCommand.SetAnalogOutput, [(byte)channel, .. encodedVoltageData]);
		if (sendResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set analog output.";
			_logger.Error(errorMessage);
			return sendResult;
		}

		return Result.Ok;
	}

	/// <inheritdoc cref="IAnalogOutputDevice.SetAnalogOutput(string, Voltage)"/>
	public Result SetAnalogOutput(string signalName, Voltage voltage)
	{
		bool found = _analogOutputsByName.TryGetValue(signalName, out var signal);
		if (!found)
		{
			string errorMessage = $"{_loggerHeader}Failed to set analog input, " +
				$"signal name '{signalName}' is not configured.";
			_logger.Error(errorMessage);
			Exception exception = new KeyNotFoundException(errorMessage);
			return new Result<Voltage>(exception);
		}

		// The stored channel is range-checked again by SetAnalogOutput(int, Voltage).
		int channel = signal!.Channel;
		return SetAnalogOutput(channel, voltage);
	}
	#endregion Analog Input / Output

	#region Digital Output

	/// <inheritdoc cref="IDigitalOutputDevice.SetDigitalOutput(string, DigitalState)"/>
	public Result SetDigitalOutput(string signalName, DigitalState digitalState)
	{
		// Only solenoid names are accepted as digital outputs. Analog signal names are not found
		// here.
		if (!_solenoidChannelMap.ContainsKey(signalName))
		{
			string errorMessage = _loggerHeader + $"Signal name {signalName} is not configured.";
			_logger.Error(errorMessage);
			Exception exception = new KeyNotFoundException(errorMessage);
			return new Result(exception);
		}

		// Unknown is rejected. High activates the solenoid, and every other state deactivates it.
		if (digitalState == DigitalState.Unknown)
		{
			string errorMessage = $"{_loggerHeader}Cannot set digital output to Unknown.";
			ArgumentException exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		var solenoidId = _solenoidChannelMap[signalName];
		// The channel comes from the solenoid map, and the number overloads check its range again
		// before sending.
		if (digitalState == DigitalState.High)
		{
			return ActivateSolenoidValve(solenoidId);
		}
		else
		{
			return DeactivateSolenoidValve(solenoidId);
		}
	}

	#endregion Digital Output

	#region Pressure Configuration

	/// <summary>
	/// Sets the full scale range of the pressure sensor.
	/// </summary>
	public Result SetPressureSensorRange(Pressure pressureRange)
	{
		// The cast to int drops any fraction. For example, 99.7 in DefaultPressureUnits is stored
		// as 99, and a range below 1 unit is stored as 0.
		int pressureMax = (int)pressureRange.GetValueForUnits(SVMBoardHelpers.DefaultPressureUnits);
		Result setParameterResult = SetParameter(CalbedorParameter.AnalogPressureRange, pressureMax);
		if (setParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set pressure sensor range.";
			_logger.Error(errorMessage);
		}

		return setParameterResult;
	}

	/// <summary>
	/// Gets the full scale range of the pressure sensor.
	/// </summary>
	public Result<Pressure> GetPressureSensorRange()
	{
		var getParameterResult = GetParameter(CalbedorParameter.AnalogPressureRange);

		if (getParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to get pressure sensor range.";
			_logger.Error(errorMessage);
			return new Result<Pressure>(getParameterResult.Exception);
		}

		int pressureMax = getParameterResult.Data;
		// The range is always rebuilt in DefaultPressureUnits, whatever units were passed to
		// SetPressureSensorRange. A fractional range therefore reads back as a whole number.
		Pressure pressure = new Pressure(pressureMax, SVMBoardHelpers.DefaultPressureUnits);
		return pressure;
	}

	/// <summary>
	/// Sets the pressure sensor reading (mV) at the maximum of its range.
	/// </summary>
	public Result SetPressureSensorMax(int millivoltMaxReading)
	{
		// The millivolt value is passed through unchanged. No range check is done here.
		Result setParameterResult = SetParameter(CalbedorParameter.AnalogPressureSensorFullScale, millivoltMaxReading);
		if (setParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set pressure sensor max.";
			_logger.Error(errorMessage);
		}

		return setParameterResult;
	}

	/// <summary>
	/// Gets the pressure sensor reading (mV) at the maximum of its range.
	/// </summary>
	public Result<int> GetPressureSensorMax()
	{
		var getParameterResult = GetParameter(CalbedorParameter.AnalogPressureSensorFullScale);

		if (getParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to get pressure sensor max.";
			_logger.Error(errorMessage);
		}

		return getParameterResult;
	}

	/// <summary>
	/// Sets the pressure sensor reading (mV) at zero pressure.
	/// </summary>
	public Result SetPressureSensorZero(int millivoltZeroReading)
	{
		// The millivolt value is passed through unchanged. No range check is done here.
		Result setParameterResult = SetParameter(CalbedorParameter.AnalogPressureSensorZero, millivoltZeroReading);
		if (setParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set pressure sensor zero.";
			_logger.Error(errorMessage);
		}

		return setParameterResult;
	}

	/// <summary>
	/// Gets the pressure sensor reading (mV) at zero pressure.
	/// </summary>
	public Result<int> GetPressureSensorZero()
	{
		var getParameterResult = GetParameter(CalbedorParameter.AnalogPressureSensorZero);

		if (getParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to get pressure sensor zero.";
			_logger.Error(errorMessage);
		}

		return getParameterResult;
	}
	#endregion Pressure Configuration

	#region Solenoid Configuration

	/// <summary>
	/// Sets the time used for an accelerated solenoid activation during initial solenoid actuation.
	/// </summary>
	/// <remarks>
	/// Voltage slamming during an accelerated solenoid activation is required to fully energize solenoids that can draw
	/// up to ~20 watts of power (2 Amps at 12 Volts).
	/// Because not all solenoids require slam activation, this parameter is global for all solenoids and is separate from the
	/// solenoid duty cycle which is also global for all solenoids.  This time should be set to approximately 50 ms to 200
	/// milliseconds above the maximum coil rise time of the electric solenoids.  This means that the solenoid will not be
	/// held at the reduced duty cycle until the solenoid has had enough time to the plunger inside the coil.
	/// </remarks>
	///  <param name="slamTime">The slam time in milliseconds, [1, 1000]</param>
	public Result SetSolenoidSlamTime(int slamTime)
	{
		// Out-of-range values fail before any communication, so the board is never queried for
		// them.
		if (slamTime is < SVMBoardHelpers.SolenoidSlamTimeMin or > SVMBoardHelpers.SolenoidSlamTimeMax)
		{
			string failureMessage = $"{_loggerHeader}Solenoid Slam Time of {slamTime} is outside the range of " +
				$"[{SVMBoardHelpers.SolenoidSlamTimeMin},{SVMBoardHelpers.SolenoidSlamTimeMax}]";
			Result result = new Result(new ArgumentException(failureMessage));
			_logger.Error(result);
			return result;
		}

		// The current value is read first, and the write is skipped when it already matches. If
		// that read fails, the set fails too, and nothing is sent.
		var getSlamTimeResult = GetSolenoidSlamTime();
		if (getSlamTimeResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get slam time, cannot set slam time.";
			_logger.Error(failureMessage);
			return new Result(getSlamTimeResult.Exception);
		}

		int readSlamTime = getSlamTimeResult.Data;
		if (readSlamTime == slamTime)
		{
			return Result.Ok;
		}


		// This is reached only when the board's value differs from the requested one.
		Result setSlamTimeResult = SetParameter(CalbedorParameter.SolenoidSlamTime, slamTime);
		if (setSlamTimeResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set solenoid slam time.";
			_logger.Error(errorMessage);
			return setSlamTimeResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Gets the current time used for an accelerated solenoid activation during initial solenoid actuation.
	/// </summary>
	/// <returns>A <see cref="Result{T}"/> with the data as the current slam time in milliseconds.</returns>
	/// <inheritdoc cref="SetSolenoidSlamTime(int)"/>
	public Result<int> GetSolenoidSlamTime()
	{
		var getSlamTimeResult = GetParameter(CalbedorParameter.SolenoidSlamTime);
		if (getSlamTimeResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get slam time.";
			_logger.Error(failureMessage);
		}

		return getSlamTimeResult;
	}

	/// <summary>
	/// Sets the duty cycle at which the electric solenoids are held after the accelerated solenoid activation has ended.
	/// </summary>
	/// <remarks>
	/// To achieve the maximum solenoid plunger pull force when the solenoid has reached its saturation current,
	/// solenoids with higher power requirements (ie multi-pin solenoids with power requirements of 20 watts) must be held at
	/// a lower duty cycle to avoid coil resistance heating.
	/// The duty cycle required to hold the solenoid coil is different for each solenoid and is dependent on the application.
	/// Because not all solenoids require slam activation, this parameter is global for all solenoids and is independent of
	/// the solenoid slam time which is also global for all solenoids.
	/// This duty cycle is typically held at 35% .
	/// </remarks>
	/// <param name="dutyCycle">The duty cycle as a percentage, [1, 100]</param>
	public Result SetDutyCycle(int dutyCycle)
	{
		// Out-of-range values fail before the current duty cycle is read from the board.
		if (dutyCycle is < SVMBoardHelpers.SolenoidDutyCyclePercentMin or > SVMBoardHelpers.SolenoidDutyCyclePercentMax)
		{
			string failureMessage = $"{_loggerHeader}Failed to set solenoid duty cycle, duty cycle of {dutyCycle} is outside " +
				$"the range of [{SVMBoardHelpers.SolenoidDutyCyclePercentMin},{SVMBoardHelpers.SolenoidDutyCyclePercentMax}]";
			Result result = new Result(new ArgumentException(failureMessage));
			_logger.Error(result);
			return result;
		}

		// As with the slam time, the value is read before writing, and the write is skipped when
		// unchanged. A failed read stops the set before any write is attempted.
		var getDutyCycleResult = GetDutyCycle();
		if (getDutyCycleResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to set duty cycle time, could not get current duty cycle.";
			_logger.Error(failureMessage);
			return new Result(getDutyCycleResult.Exception);
		}

		int readDutyCycle = getDutyCycleResult.Data;
		if (readDutyCycle == dutyCycle)
		{
			return Result.Ok;
		}

		// This is reached only when the board's value differs from the requested one.
		Result setDutyCycleResult = SetParameter(CalbedorParameter.SolenoidHoldDutyCycle, dutyCycle);
		if (setDutyCycleResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set duty cycle.";
			_logger.Error(errorMessage);
			return setDutyCycleResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Gets the current duty cycle at which the electric solenoids are held after the accelerated solenoid activation has
	/// ended.
	/// </summary>
	/// <returns><see cref="Result{T}"/> with the data property loaded with the current duty cycle as a percentage.</returns>
	/// <inheritdoc cref="SetDutyCycle(int)"/>
	public Result<int> GetDutyCycle()
	{
		Result<int> getDutyCycleResult = GetParameter(CalbedorParameter.SolenoidHoldDutyCycle);

		if (getDutyCycleResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get duty cycle.";
			_logger.Error(failureMessage);
		}

		return getDutyCycleResult;
	}


	#endregion Solenoid Configuration

	#region ADC Configuration

	/// <summary>
	/// Sets the analog voltage level that equals max count on the ADC.
	/// </summary>
	/// <param name="adcReferenceLevel">An <see cref="SVMVoltageReference"/> voltage level.</param>
	/// <returns>
	/// A success if the reference level is set.
	/// </returns>
	public Result SetADCReferenceLevel(SVMVoltageReference adcReferenceLevel)
	{
		// The reference level's underlying value is what gets written to the board.
		Result setParameterResult = SetParameter(CalbedorParameter.ADCReferenceVoltage, adcReferenceLevel.Value);

		if (setParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set ADC reference level.";
			_logger.Error(errorMessage);
		}

		return setParameterResult;
	}


	/// <summary>
	/// Gets the current analog voltage level that equals max count on the ADC.
	/// </summary>
	/// <returns><see cref="SVMVoltageReference"/> containing the reference level.</returns>
	public Result<SVMVoltageReference> GetADCReferenceLevel()
	{
		Result<int> getReadLevelResult = GetParameter(CalbedorParameter.ADCReferenceVoltage);
		if (getReadLevelResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get ADC reference level.";
			_logger.Error(failureMessage);
			return new Result<SVMVoltageReference>(getReadLevelResult.Exception);
		}

		int readReferenceLevel = getReadLevelResult.Data;

		// A stored value that matches no known reference level becomes a failed Result, so callers
		// never get an undefined reference.
		if (!SVMVoltageReference.TryFromValue(readReferenceLevel, out var referenceLevel))
		{
			string failureMessage = $"{_loggerHeader}Value: {readReferenceLevel} : is not a known reference voltage.";
			Exception exception = new Exception(failureMessage);
			_logger.Error(exception);
			return new Result<SVMVoltageReference>(exception);
		}

		return referenceLevel;
	}

	/// <summary>
	/// Gets the encoded 16 bit number of the ADC value on the given channel.
	/// </summary>
	/// <param name="channel">The ADC channel to read, [0, 4]</param>
	/// <returns><see cref="Result{T}"/> with the data containing the encoded ADC reading.</returns>
	public Result<int> GetADCChannelValue(int channel)
	{
		// The reply is read as a 2-byte integer. No channel range check is done here;
		// GetAnalogInput(int) does that check before calling this.
		const int responseParameterSize = 2;
		Result<int> readResult = QueryInt(
				CalbedorCommand.GetADCChannelValue,
				(byte)channel,
				responseParameterSize);
		if (readResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to read ADC value.";
			_logger.Error(failureMessage);
		}

		return readResult;
	}

	#endregion ADC Configuration

	#region DAC Configuration

	/// <summary>
	/// Sets the analog voltage level that sets 1.0 on the DACs inside the AO module of the SVM.
	/// </summary>
	/// <param name="dacReferenceLevel">An <see cref="SVMVoltageReference"/> voltage level.</param>
	/// <returns>
	/// A success if the reference level is set.
	/// </returns>
	public Result SetDACReferenceLevel(SVMVoltageReference dacReferenceLevel)
	{
		// The reference level's underlying value is what gets written to the board.
		Result setParameterResult = SetParameter(CalbedorParameter.DACReferenceVoltage, dacReferenceLevel.Value);

		if (setParameterResult.Failure)
		{
			string errorMessage = $"{_loggerHeader}Failed to set DAC reference level.";
			_logger.Error(errorMessage);
			return setParameterResult;
		}

		return Result.Ok;
	}

	/// <summary>
	/// Gets the current analog voltage level that sets 1.0 on the DACs inside the AO module of the SVM.
	/// </summary>
	/// <returns><see cref="SVMVoltageReference"/> containing the reference level.</returns>

	public Result<SVMVoltageReference> GetDACReferenceLevel()
	{
		Result<int> getReadLevelResult = GetParameter(CalbedorParameter.DACReferenceVoltage);
		if (getReadLevelResult.Failure)
		{
			string failureMessage = _loggerHeader + "Failed to get DAC reference level.";
			_logger.Error(failureMessage);
			return new Result<SVMVoltageReference>(getReadLevelResult.Exception);
		}

		int readReferenceLevel = getReadLevelResult.Data;

		// Same rule as for the ADC: an unknown stored value is returned as a failure.
		if (!SVMVoltageReference.TryFromValue(readReferenceLevel, out var referenceLevel))
		{
			string failureMessage = $"{_loggerHeader}Value: {readReferenceLevel} is not a known reference voltage.";
			Exception exception = new Exception(failureMessage);
			_logger.Error(exception);
			return new Result<SVMVoltageReference>(exception);
		}

		return referenceLevel;
	}


	#endregion DAC Configuration

	/// <summary>
	/// Adds a signal name and if it doesn't already exist.
	/// </summary>
	/// <param name="signalName">A unique signal name.</param>
	/// <returns>
	/// A success if the name is added, or fails if the name already exists.
	/// </returns>
	private Result AddSignalName(string signalName)
	{
		// Null, empty and whitespace-only names are rejected before the duplicate check.
		if (string.IsNullOrWhiteSpace(signalName))
		{
			string errorMessage = $"{_loggerHeader}Signal name is empty, cannot add signal.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		// The duplicate check uses the same ordinal, case-insensitive comparer as the lookup
		// dictionaries, so "Valve1" and "VALVE1" count as the same name. One list covers analog
		// inputs, analog outputs and solenoids together, so a name can be used by only one of
		// them.
		if (_signalNames.Contains(signalName, StringComparer.OrdinalIgnoreCase))
		{
			string errorMessage = $"{_loggerHeader}Signal already exists, cannot add '{signalName}'.";
			Exception exception = new ArgumentException(errorMessage);
			_logger.Error(exception);
			return new Result(exception);
		}

		// The name is kept with the casing it was given. The duplicate check ignores case, but
		// SignalNames lists the names as they were added.
		_signalNames.Add(signalName);
		return Result.Ok;
	}

	//IDevice.Name exists in base class but is not definitively IDevice.Name
	string IDevice.Name => base.Name;
}
