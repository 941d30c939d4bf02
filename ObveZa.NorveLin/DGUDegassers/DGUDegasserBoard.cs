#region Using Statements

using ObveZa.NorveLin.DGUDegassers.Helpers;
using ObveZa.NorveLin.DGUDegassers.Models;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Degassers;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using NLog;
using System.Diagnostics;
using System.IO.Ports;

#endregion
namespace ObveZa.NorveLin.DGUDegassers;

/// <summary>
/// Hardware controller for interacting with TCU DGU Serial Degasser.
/// The DGU uses Modbus RTU over RS-485 with the following settings 9600 baud, no parity, 1 stop bit.
/// </summary>
public class DGUDegasserBoard
    : BaseDevice, IConnectedDevice, IDegasserFirmware
{
    public const int DefaultBaudRate = 9600;
    /// <summary>
    /// Receive keeps reading until this many bytes arrive or the timeout passes. It does not detect
    /// the end of a frame, so a shorter reply holds the call for the full timeout.
    /// </summary>
    public const int MaxResponseSize = 50;
    /// <summary>
    /// Polling interval inside Receive, so the loop does not spin on BytesToRead.
    /// </summary>
    private static readonly TimeSpan WaitTimeBetweenReceiveChecks = TimeSpan.FromMilliseconds(1);
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);
    private const int DefaultQueryCount = 1;
    private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
    public SerialPort SerialPort { get; private set; }
    public string Status => IsConnected ? "Ready" : "Not Connected";
    /// <summary>
    /// Reflects only whether the port is open, not whether the degasser answers.
    /// </summary>
    public bool IsConnected => SerialPort.IsOpen;
    public string ConnectionInfo => SerialPort.PortName;
    /// <summary>
    /// Used by Receive whenever a caller passes no timeout. It defaults to 2 s, so each ordinary
    /// query takes about 2 s.
    /// </summary>
    public TimeSpan ReceiveTimeout { get; set; } = DefaultTimeout;
    string IDevice.Name => base.Name;
    public DGUDegasserBoard(string deviceName, string portName, int baudRate = DefaultBaudRate)
        : base(deviceName)
    {
        //Configure serial port
        SerialPort = SerialPortHelpers.CreateSerialPort(portName, baudRate);
    }
    /// <summary>
    /// The supplied port is used as is. Its baud rate, parity and timeouts are left to the caller.
    /// </summary>
    public DGUDegasserBoard(string deviceName, SerialPort serialPort)
        : base(deviceName)
    {
        //Configure serial port
        SerialPort = serialPort;
    }
    public DGUDegasserBoard(IDeviceConfig deviceConfig)
        : base(deviceConfig)
    {
        // Create SerialPort instance
        SerialPort = SerialPortHelpers.CreateSerialPort(deviceConfig, DefaultBaudRate);
        
        // Set frame-received timeout if necessary
        if (deviceConfig.ReceiveTimeoutInSeconds.HasValue)
        {
            // Replaces the 2 s default only when the config provides a value.
            ReceiveTimeout = TimeSpan.FromSeconds(deviceConfig.ReceiveTimeoutInSeconds.Value);
        }
    }
    /// <summary>
    /// Runs the blocking Connect on the thread pool. Failures come back in the Result, not as
    /// exceptions.
    /// </summary>
    public async Task<Result> ConnectAsync()
        => await Task.Run(() => Connect());
    public Result Connect()
    {
        try
        {
            //Only connect if not already connected
            if (IsConnected) { return Result.Ok; }

            //Open port
            SerialPort.Open();

            //Validate port is open
            if (!IsConnected)
            {
                // Open returned without throwing, yet IsOpen is false.
                string msg = _loggerHeader + "SerialPort.Open() was successful but device connection did not open.";
                return new Result(new Exception(msg));
            }
            return Result.Ok;
        }
        catch (Exception ex)
        {
            // Exceptions from Open, such as a missing or busy port, are logged and returned rather
            // than thrown.
            _logger.Error(ex, _loggerHeader + "Failed to connect.");
            return new Result(ex);
        }
    }
    public Result Close()
    {
        try
        {
            SerialPort.Close();
            return Result.Ok;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, _loggerHeader + "Failed to close serial port.");
            return new Result(ex);
        }
    }
    public Result<string> GetPCBPartNumber()
    {
        var responseResult = GetPCBPartNumberData();
        if (responseResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to get PCB part number.");
            return responseResult;
        }
        // GetPCBPartNumber and GetPCBPartNumberRevision read the same field and each split it with
        // a different helper. Each call is its own device round trip.
        var partNumberResult = DGUModbusResponseHelpers.GetPartNumberString(responseResult.Data);
        if (partNumberResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to process PCB part number.");
        }
        return partNumberResult;
    }
    public Result<string> GetPCBSerialNumber()
    {
        int field = EEPROMField.PCBSerialNumber;
        int numberOfValues = 2;
        var result = QueryEEPROMString(field, numberOfValues);
        if (result.Failure)
        {
            string logMessage = "Failed to get PCB serial number.";
            _logger.Error(logMessage);
        }
        else
        {
            string logMessage = $"PCB serial number is '{result.Data}'.";
            _logger.Trace(logMessage);
        }
        return result;
    }
    public Result<string> GetFirmwarePartNumber()
    {
        var responseResult = GetFirmwareData();
        if (responseResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to get firmware part number.");
            return responseResult;
        }
        var partNumberResult = DGUModbusResponseHelpers.GetPartNumberString(responseResult.Data);
        if (partNumberResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to process firmware part number.");
        }
        return partNumberResult;
    }
    public Result<string> GetFirmwareRevision()
    {
        var responseResult = GetFirmwareData();
        if (responseResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to get firmware revision.");
            return responseResult;
        }
        var result = DGUModbusResponseHelpers.GetRevisionString(responseResult.Data);
        if (result.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to process firmware revision.");
        }
        return result;
    }
    /// <summary>
    /// Starts DGU Pump.
    /// </summary>
    public Result StartPump()
    {
        var parameter = OperatingParameter.SetControl;
        // StartPump and StopPump write the SetControl coil. The Force* methods write the separate
        // ForceControl coil.
        byte newValue = (byte)SetControlOption.On;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to start pump.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Stops DGU Pump.
    /// </summary>
    public Result StopPump()
    {
        var parameter = OperatingParameter.SetControl;
        byte newValue = (byte)SetControlOption.Off;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to stop pump.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Forces DGU to run at 100mV.
    /// </summary>
    public Result Force100Millivolt()
    {
        var parameter = OperatingParameter.ForceControl;
        byte newValue = (byte)ForceControlOption.MV100;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to force 100 mV output.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Forces DGU to output error signal.
    /// </summary>
    public Result ForceErrorOutput()
    {
        var parameter = OperatingParameter.ForceControl;
        byte newValue = (byte)ForceControlOption.Alarm;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to force error output.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Forces DGU Pump off.
    /// </summary>
    public Result ForceOff()
    {
        var parameter = OperatingParameter.ForceControl;
        byte newValue = (byte)ForceControlOption.Off;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to force degasser off.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Forces DGU Pump to run at 100 RPM.
    /// </summary>
    public Result Force100RPM()
    {
        var parameter = OperatingParameter.ForceControl;
        byte newValue = (byte)ForceControlOption.RPM100;
        var result = WriteSingleCoil(parameter, newValue);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to force run at 100 RPM.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Gets DGU Pump status.
    /// </summary>
    public Result<int[]> GetStatus(int startIndex, int numberOfValues = DefaultQueryCount)
    {
        return this.QueryOperatingParameters();
    }
    /// <summary>
    /// Gets the DGU system state.
    /// </summary>
    public Result<DegasserSystemState> GetSystemState()
    {
        var result = GetDegasserSystemState();
        if (result.Failure)
        {
            return new Result<DegasserSystemState>(result.Exception);
        }
        else
        {
            DGUDegasserState dguState = result.Data;
            // A DGU state without an entry in DegasserStateDictionary fails instead of falling
            // back to a default.
            bool isMapped = DGUDegasserHelpers.DegasserStateDictionary.TryGetValue(dguState, out var mappedState);
            if (!isMapped)
            {
                Exception ex = new($"{_loggerHeader}DGU system state {dguState} cannot be mapped to degasser system state.");
                _logger.Error(ex);
                return new Result<DegasserSystemState>(ex);
            }
            return mappedState;
        }
    }
    /// <summary>
    /// Gets the DGU system state.
    /// </summary>
    public Result<DGUDegasserState> GetDegasserSystemState()
    {
        // Each single-value read fetches all five input registers and indexes one. Reading several
        // values costs one round trip per value.
        var result = QueryOperatingParameter(OperatingParameterIndex.SystemStateIndex);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get system state device.";
            _logger.Error(msg);
            return new Result<DGUDegasserState>(result.Exception);
        }
        else
        {
            int stateValue = result.Data;
            // The cast below would accept any int, so values outside DGUDegasserState are rejected
            // first.
            if (!Enum.IsDefined(typeof(DGUDegasserState), stateValue))
            {
                string msg = $"{_loggerHeader}Failed to get system state device, state {stateValue} is not defined.";
                _logger.Error(msg);
                return new Result<DGUDegasserState>(new Exception(msg));
            }
            return (DGUDegasserState)stateValue;
        }
    }
    /// <summary>
    /// Gets the current vacuum set point.
    /// </summary>
    public Result<Pressure> GetSetPoint()
    {
        int dguField = EEPROMField.VacuumSetpoint;
        int numberOfValues = 1;
        var responseResult = QueryEEPROMWords(dguField, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to get vacuum setpoint.";
            _logger.Error(msg);
            return new Result<Pressure>(responseResult.Exception);
        }
        // First() throws InvalidOperationException if no words came back, and this method does not
        // catch it.
        var fieldValue = responseResult.Data.First();
        var pressure = DGUDegasserHelpers.ConvertDeviceIntegerToPressure(fieldValue);
        return pressure;
    }
    /// <summary>
    /// Gets the actual pressure.
    /// </summary>
    public Result<Pressure> GetActualVacuum()
    {
        var result = QueryOperatingParameter(OperatingParameterIndex.ActualVacuumIndex);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get actual vacuum from device.";
            _logger.Error(msg);
            return new Result<Pressure>(result.Exception);
        }
        var pressureCounts = result.Data;
        var pressure = DGUDegasserHelpers.ConvertDeviceIntegerToPressure(pressureCounts);
        return pressure;
    }
    /// <summary>
    /// Gets the actual motor speed.
    /// </summary>
    public Result<double> GetActualMotorSpeed()
    {
        var result = QueryOperatingParameter(OperatingParameterIndex.MotorSpeedIndex);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get actual motor speed from device.";
            _logger.Error(msg);
            return new(result.Exception);
        }
        var rpmCounts = result.Data;
        var rpm = DGUDegasserHelpers.ConvertDeviceIntegerToRPM(rpmCounts);
        return rpm;
    }
    /// <summary>
    /// Gets the maximum RPM.
    /// </summary>
    public Result<double> GetMaximumRpm()
    {
        int dguField = EEPROMField.MaximumRPM;
        int numberOfValues = 1;
        var responseResult = QueryEEPROMWords(dguField, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to get maximum RPM.";
            _logger.Error(msg);
            return new Result<double>(responseResult.Exception);
        }
        var rpmCounts = responseResult.Data.First();
        var rpm = DGUDegasserHelpers.ConvertDeviceIntegerToRPM(rpmCounts);
        return rpm;
    }
    /// <summary>
    /// Gets the ADC counts.
    /// </summary>
    public Result<int> GetAdcCounts()
    {
        var result = QueryOperatingParameter(OperatingParameterIndex.ADCCountsIndex);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get ADC counts from device.";
            _logger.Error(msg);
            return new Result<int>(result.Exception);
        }
        return result.Data;
    }
    /// <summary>
    /// Gets the vacuum ready threshold.
    /// </summary>
    public Result<Pressure> GetVacuumReadyThreshold()
    {
        int dguField = EEPROMField.ReadyThreshold;
        int numberOfValues = 1;
        var responseResult = QueryEEPROMWords(dguField, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to get ready threshold setpoint.";
            _logger.Error(msg);
            return new Result<Pressure>(responseResult.Exception);
        }
        var pressureCounts = responseResult.Data.First();
        var pressure = DGUDegasserHelpers.ConvertDeviceIntegerToPressure(pressureCounts);
        return pressure;
    }
    /// <summary>
    /// Sets the vacuum pump down timeout.
    /// </summary>
    public Result SetPumpDownTimeout(TimeSpan timeout)
    {
        int dguField = EEPROMField.PumpdownTime;
        // Fractional seconds are truncated: 90.7 s is written as 90.
        int timeoutInSeconds = (int)timeout.TotalSeconds;
        var result = WriteEEPROM(dguField, timeoutInSeconds);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to set pumpdown timeout.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Gets the current vacuum pump down timeout.
    /// </summary>
    public Result<TimeSpan> GetPumpDownTimeout()
    {
        int dguField = EEPROMField.PumpdownTime;
        int numberOfValues = 1;
        var responseResult = QueryEEPROMWords(dguField, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to get pumpdown timeout.";
            _logger.Error(msg);
            return new Result<TimeSpan>(responseResult.Exception);
        }
        var timeoutCounts = responseResult.Data.First();
        // The register holds whole seconds, matching what SetPumpDownTimeout writes.
        var time = TimeSpan.FromSeconds(timeoutCounts);
        return time;
    }
    /// <summary>
    /// Sets the current pump error timeout.
    /// </summary>
    public Result SetErrorTimeout(TimeSpan timeout)
    {
        int dguField = EEPROMField.ErrorTimeout;
        int timeoutInSeconds = (int)timeout.TotalSeconds;
        var result = WriteEEPROM(dguField, timeoutInSeconds);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to set error timeout.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Gets the current pump error timeout.
    /// </summary>
    public Result<TimeSpan> GetErrorTimeout()
    {
        int dguField = EEPROMField.ErrorTimeout;
        int numberOfValues = 1;
        var responseResult = QueryEEPROMWords(dguField, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to get error timeout.";
            _logger.Error(msg);
            return new Result<TimeSpan>(responseResult.Exception);
        }
        var timeoutCounts = responseResult.Data.First();
        var time = TimeSpan.FromSeconds(timeoutCounts);
        return time;
    }
    /// <summary>
    /// Gets PCB part number revision.
    /// </summary>
    public Result<string> GetPCBPartNumberRevision()
    {
        var responseResult = GetPCBPartNumberData();
        if (responseResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to get PCB part number revision.");
            return responseResult;
        }
        var revisionResult = DGUModbusResponseHelpers.GetRevisionString(responseResult.Data);
        if (revisionResult.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to process PCB part number revision.");
        }
        return revisionResult;
    }
    /// <summary>
    /// Gets PCB part number and revision.
    /// </summary>
    public Result<string> GetPCBPartNumberData()
    {
        // Part number and revision share one 5-value read. The part-number and revision helpers
        // each take their piece from the same string.
        int numberOfBytes = 5;
        var result = QueryEEPROMString(EEPROMField.PCBPartNumber, numberOfBytes);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get PCB part number data.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Gets firmware part number and revision.
    /// </summary>
    public Result<string> GetFirmwareData()
    {
        int numberOfBytes = 5;
        var result = QueryEEPROMString(EEPROMField.FirmwarePartNumber, numberOfBytes);
        if (result.Failure)
        {
            string msg = _loggerHeader + "Failed to get firmware data.";
            _logger.Error(msg);
        }
        return result;
    }
    /// <summary>
    /// Queries the EEPROM and returns response data as 16-bit integers.
    /// </summary>
    /// <param name="field">EEPROM field to query.</param>
    /// <param name="numberOfValues">Number of values to be read.</param>
    /// <returns>The requested response is successful, otherwise an exception is returned.</returns>
    private Result<int[]> QueryEEPROMWords(int field, int numberOfValues = 1)
    {
        var responseResult = QueryEEPROM(field, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to read EEPROM data from device.";
            _logger.Error(msg);
            return new Result<int[]>(responseResult.Exception);
        }
        byte[] responseData = responseResult.Data;
        var responseWords = DGUModbusResponseHelpers.GetResponseWords(responseData);
        if (responseWords.Failure)
        {
            string msg = _loggerHeader + "Failed to read EEPROM data from device, could not convert response bytes.";
            _logger.Error(msg);
        }
        return responseWords;
    }
    /// <summary>
    /// Queries the EEPROM and returns response data as an ASCII string.
    /// </summary>
    /// <param name="field">EEPROM field to query.</param>
    /// <param name="numberOfValues">Number of ASCII values to be read.</param>
    /// <returns>The requested response is successful, otherwise an exception is returned.</returns>
    private Result<string> QueryEEPROMString(int field, int numberOfValues = 1)
    {
        var responseResult = QueryEEPROM(field, numberOfValues);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to read string parameter.";
            _logger.Error(msg);
            return new Result<string>(responseResult.Exception);
        }
        byte[] responseData = responseResult.Data;
        var responseString = DGUModbusResponseHelpers.GetResponseString(responseData);
        if (responseString.Failure)
        {
            string msg = _loggerHeader + "Failed to read string parameter, could not convert response bytes to string.";
            _logger.Error(msg);
        }
        return responseString;
    }
    /// <summary>
    /// Performs a Modbus Read of the EEPROM at the specified field and length
    /// something like: 05 03 03 00 04 37 A2.
    /// </summary>
    /// <param name="field">Address of EEPROM field.</param>
    /// <param name="numberOfValues">Number of data values that will be read.</param>
    /// <param name="timeout">Amount of time to wait for response or null to use default timeout.</param>
    /// <returns>The byte array of the EEPROM response or an error message.</returns>
    public Result<byte[]> QueryEEPROM(int field, int numberOfValues = 1, TimeSpan? timeout = null)
    {
        // Create command packet
        var function = ModbusFunction.ReadHoldingRegisters;
        // The field is cast to byte, so addresses above 255 wrap.
        var commandPacket = new DGUModbusCommandPacket(function, (byte)field, numberOfValues);
        byte[] commandBytes = commandPacket.CommandData;

        // Send query request and receive response
        var responseResult = QueryData(commandBytes, timeout);
        return responseResult;
    }
    /// <summary>
    /// Writes a value to the DGU's EEPROM
    /// </summary>
    /// <param name="field">Field to be written</param>
    /// <param name="value">Value to be written</param>
    public Result WriteEEPROM(int field, int value)
    {
        // Create command packet from specifics
        var function = ModbusFunction.WriteMultipleRegisters;
        // One int value is written with the multiple-registers function.
        var commandPacket = new DGUModbusCommandPacket(function, (byte)field, value);
        byte[] commandBytes = commandPacket.CommandData;

        // Send write request and receive response
        var result = WriteData(commandBytes);
        return result;
    }
    /// <summary>
    /// Gets the value of the requested operation parameter.
    /// </summary>
    /// <param name="index">Index of value list.</param>
    /// <param name="timeout">Amount of time to wait for response or null to use default timeout.</param>
    /// <returns>Value of operating parameter or error message.</returns>
    public Result<int> QueryOperatingParameter(int index, TimeSpan? timeout = null)
    {
        var result = QueryOperatingParameters(timeout);
        if (result.Failure)
        {
            return new Result<int>(result.Exception);
        }
        int[] valueList = result.Data;
        // Guards against a response with fewer words than the OperatingParameterIndex constants
        // expect.
        if (index >= valueList.Length)
        {
            string msg = $"Cannot access data at index {index}, data length is {valueList.Length}.";
            Exception ex = new(msg);
            _logger.Error(ex);
            return new Result<int>(ex);
        }
        int value = valueList[index];
        return value;
    }
    /// <summary>
    /// Gets the array of integer values of operating parameters.
    /// </summary>
    /// <param name="timeout">Amount of time to wait for response or null to use default timeout.</param>
    public Result<int[]> QueryOperatingParameters(TimeSpan? timeout = null)
    {
        // Query operating parameters
        var function = ModbusFunction.ReadInputRegisters;
        // Reads input registers 0–4 in one request. The OperatingParameterIndex values index into
        // these five words.
        byte starting1X = 0;
        byte quantityOf1X = 5;
        var commandPacket = new DGUModbusCommandPacket(function, starting1X, quantityOf1X);
        byte[] commandBytes = commandPacket.CommandData;

        // Send query request and receive response
        var responseResult = QueryData(commandBytes, timeout);
        if (responseResult.Failure)
        {
            string msg = _loggerHeader + "Failed to read operating parameters from device.";
            _logger.Error(msg);
            return new Result<int[]>(responseResult.Exception);
        }

        // Convert response into array of integers
        byte[] responseData = responseResult.Data;
        Result<int[]> valueResult = DGUModbusResponseHelpers.GetResponseWords(responseData);
        if (valueResult.Failure)
        {
            string msg = _loggerHeader + "Failed to read operating parameters from device, could not convert response bytes to integers.";
            _logger.Error(msg);
        }
        return valueResult;
    }
    /// <summary>
    /// Writes a value to one of the single coil operating parameters.
    /// </summary>
    /// <param name="parameter">Operation parameter field.</param>
    /// <param name="value">Value to be written to field.</param>
    /// <returns>Result success or exception.</returns>
    public Result WriteSingleCoil(OperatingParameter parameter, byte value)
    {
        // Create command packet from specifics
        var function = ModbusFunction.WriteSingleCoil;
        byte field = (byte)parameter;
        var commandPacket = new DGUModbusCommandPacket(function, field, value);
        byte[] commandBytes = commandPacket.CommandData;

        // Send write request and receive response
        var result = WriteData(commandBytes);
        return result;
    }
    /// <summary>
    /// Returns the response when querying specified data.
    /// </summary>
    /// <param name="commandBytes">Byte array of PSE command.</param>
    /// <returns>Data requested data or an error message.</returns>
    public Result<byte[]> QueryData(byte[] commandBytes, TimeSpan? timeout = null)
    {
        // Send query command
        var result = SendRequest(commandBytes, timeout);
        if (result.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to send query command.");
            return result;
        }
        // Process response
        byte[] responseBytes = result.Data;
        // Any response framing problem surfaces here, after the serial exchange itself succeeded.
        Result<byte[]> dataResult = DGUModbusResponseHelpers.ProcessReadResponse(responseBytes);
        if (dataResult.Failure)
        {
            _logger.Error(dataResult.Exception, _loggerHeader + "Failed to process query response.");
        }
        return dataResult;
    }
    /// <summary>
    /// Executes a write request and validates the response by performing boundary checking.
    /// </summary>
    /// <param name="commandBytes">Byte array of PSE request.</param>
    /// <returns>Result success or exception.</returns>
    public Result WriteData(byte[] commandBytes, TimeSpan? timeout = null)
    {
        // Send command
        var result = SendRequest(commandBytes, timeout);
        if (result.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to write message.");
            return result;
        }
        // Process response
        byte[] responseBytes = result.Data;
        // The write reply is checked against the command bytes that were sent, so both arrays must
        // be passed.
        var acknowledgeResult = DGUModbusResponseHelpers.ProcessWriteResponse(responseBytes, commandBytes);
        if (acknowledgeResult.Failure)
        {
            _logger.Error(acknowledgeResult.Exception, _loggerHeader + "Failed to process write response.");
        }
        return acknowledgeResult;
    }
    /// <summary>
    /// Sends the specified Modbus request to the device.
    /// </summary>
    /// <param name="requestBytes">The modbus command info as bytes.</param>
    /// <param name="timeout">Amount of time to wait for response or null to use default timeout.</param>
    /// <returns>The response information as bytes.</returns>
    public Result<byte[]> SendRequest(byte[] requestBytes, TimeSpan? timeout = null)
    {
        // Send Modbus command and return response info
        try
        {
            // Send request
            lock (SerialPort.BaseStream)
            {
                // The lock on BaseStream keeps each write and its receive together across threads,
                // so a reply pairs with its request. Only output is flushed: bytes already waiting
                // in the input buffer are read as the start of this response.
                SerialPort.BaseStream.Flush(); // Clear output buffer
                string displayString = ByteToStringHelpers.ByteArrayToDisplayString(requestBytes);
                _logger.Trace(_loggerHeader + "Sent Packet: " + displayString);
                SerialPort.Write(requestBytes, 0, requestBytes.Length);
                var receiveResult = Receive(timeout);
                if (receiveResult.Failure)
                {
                    return receiveResult;
                }
                byte[] responseBytes = receiveResult.Data;
                string rcvDisplayString = ByteToStringHelpers.ByteArrayToDisplayString(responseBytes);
                _logger.Trace(_loggerHeader + "Received Packet: " + rcvDisplayString);
                return responseBytes;
            }
        }
        catch (InvalidOperationException ex)
        {
            // BaseStream and Write throw InvalidOperationException when the port is not open.
            _logger.Error(ex, _loggerHeader + $"Serial port not connected.");
            return new Result<byte[]>(ex);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, _loggerHeader + $"Failed to send Modbus request.");
            return new Result<byte[]>(ex);
        }
    }
    /// <summary>
    ///     Receives a response from the device.
    /// </summary>
    /// <param name="timeout">Amount of time to wait for response or null to use default timeout.</param>
    /// <returns>The byte array of the response received from the device or an error message.</returns>
    private Result<byte[]> Receive(TimeSpan? timeout = default)
    {
        var readList = new List<byte>();
        using CancellationTokenSource cancellationTokenSource = new();
        var stream = SerialPort.BaseStream;
        int bytesReceived = 0;
        var timer = new Stopwatch();
        timer.Start();
        TimeSpan effectiveTimeout = timeout ?? ReceiveTimeout;
        _logger.Trace($"{_loggerHeader}Used timeout = {effectiveTimeout.TotalMilliseconds}ms.");
        // The token acts only as a timer. The loop polls IsCancellationRequested, so the read
        // itself is never cancelled.
        cancellationTokenSource.CancelAfter((int)effectiveTimeout.TotalMilliseconds);
        try
        {
            // While the device is still sending data, check for cancellation request and concatenate readList
            do
            {
                // Reads only what is already buffered, so Read does not block waiting. A zero-byte
                // pass just sleeps and polls again.
                int dataSize = SerialPort.BytesToRead;
                Byte[] data = new Byte[dataSize];
                int amountRead = stream.Read(data, 0, dataSize);
                readList.AddRange(data.Take(amountRead));
                // One large read can push the total past MaxResponseSize. Everything read is kept.
                bytesReceived += amountRead;

                // Give time for more bytes received
                Thread.Sleep(WaitTimeBetweenReceiveChecks);
            }
            while (bytesReceived < MaxResponseSize && !cancellationTokenSource.IsCancellationRequested);
        }
        catch(Exception ex)
        {
            _logger.Error(ex);
            return new Result<byte[]>(ex);
        }
        finally
        {
            timer.Stop();
        }
        string trace = $"{_loggerHeader}Bytes received: {bytesReceived}," +
            $" time taken to complete: {timer.ElapsedMilliseconds}ms.";
        _logger.Trace(trace);

        // An empty array is returned without error when nothing arrived. ProcessReadResponse or
        // ProcessWriteResponse must reject it.
        return readList.ToArray();
    }
}
