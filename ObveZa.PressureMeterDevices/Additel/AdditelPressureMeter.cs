/*
 * Drives an Additel pressure meter over a serial port. A constructor fixes the name, address,
 * sample rate and units, and Connect opens the port and runs Initialize, which reads the serial
 * number and then writes units and rate. Every command goes through Query, which writes the built
 * instruction and reads reply lines under a lock on the port, skipping lines that parse as
 * pressure samples; QueryOk also requires an ok reply. StartDataCollection turns on continuous
 * output and hooks DataReceived, whose handler keeps the newest sample; while collecting, Query
 * refuses to send, so StopDataCollection must come before any other command.
 */
using ObveZa.PressureMeterDevices.Additel.Config;
using ObveZa.PressureMeterDevices.Additel.Helpers;
using ObveZa.PressureMeterDevices.Additel.Instructions;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using NLog;
using System.IO.Ports;

namespace ObveZa.PressureMeterDevices.Additel
{
    public class AdditelPressureMeter
    {
        private const int DefaultBaudRate = 9600;
        /// <summary>
        /// Set as the port's NewLine, so ReadLine returns each reply up to a null character,
        /// without that character.
        /// </summary>
        private static readonly string LineTerminator = "\0";
        private static readonly StopBits DefaultStopBits = StopBits.Two;
        /// <summary>
        /// Applied as the port's read timeout; a ReadLine that waits longer throws
        /// TimeoutException, which Query turns into a failed result.
        /// </summary>
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(5);
        private static readonly int DefaultSamplesPerSecond = 10;
        private static readonly PressureUnits DefaultPressureUnit = PressureUnits.PSI;
        private readonly SerialPort _serialPort;

        /// <summary>
        /// Set only after continuous output is confirmed and cleared before it is turned off; Query
        /// and the DataReceived handler both read it to decide whether the port belongs to commands
        /// or to samples.
        /// </summary>
        private bool _isCollecting = false;

        private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        public SerialPort SerialPort { get => _serialPort; }
        public string Name { get; private set; }
        public string SerialNumber { get; private set; } = string.Empty;
        public Pressure LatestPressure { get; private set; } = null;
        public string Status { get; private set; }
        public bool IsConnected { get => _serialPort.IsOpen; }
        public string ConnectionInfo { get => SerialPort.PortName + ":" + DeviceAddress.ToString("00"); }

        public DeviceAddress DeviceAddress { get; private set; }
        public int SamplesPerSecond { get; private set; }
        public PressureUnits PressureUnits { get; private set; }
        public DateTime? LatestTimestamp { get; protected set; } = null;

        /// <summary>
        /// Creates its own port at 9600 baud and gives it the null-character terminator, two stop
        /// bits and the five-second timeout; a null rate or unit falls back to 10 samples per
        /// second and PSI.
        /// </summary>
        public AdditelPressureMeter(string deviceName, string portName, DeviceAddress deviceAddress,
            int? samplesPerSecond = null, PressureUnits? pressureUnits = null)
        {
            SetName(deviceName);
            _serialPort = SerialPortHelpers.CreateSerialPort(portName, DefaultBaudRate);
            DeviceAddress = deviceAddress;
            SamplesPerSecond = samplesPerSecond ?? DefaultSamplesPerSecond;
            PressureUnits = pressureUnits ?? DefaultPressureUnit;

            _serialPort.NewLine = LineTerminator;
            _serialPort.StopBits = DefaultStopBits;
            _serialPort.ReadTimeout = (int)ReadTimeout.TotalMilliseconds;
        }

        /// <summary>
        /// Uses the given port as it is: its NewLine, stop bits and timeout are not changed here,
        /// so the caller must configure them to match the device.
        /// </summary>
        public AdditelPressureMeter(string deviceName, SerialPort serialPort, DeviceAddress deviceAddress,
            int? samplesPerSecond = null, PressureUnits? pressureUnits = null)
        {
            SetName(deviceName);
            _serialPort = serialPort;
            DeviceAddress = deviceAddress;
            SamplesPerSecond = samplesPerSecond ?? DefaultSamplesPerSecond;
            PressureUnits = pressureUnits ?? DefaultPressureUnit;
        }

        /// <summary>
        /// Builds from configuration; a newline from the config wins over the null character, and
        /// stop bits are not set here. Construction throws when the address is missing or the units
        /// cannot be translated.
        /// </summary>
        public AdditelPressureMeter(IAdditelConfig deviceConfig)
        {
            SetName(deviceConfig.Name);

            // A config address that is not an int, such as null, leaves deviceAddress null and the
            // check below throws.
            DeviceAddress deviceAddress = deviceConfig.DeviceAddress is int addressValue
                ? (DeviceAddress)addressValue
                : null;

            if (deviceAddress is null)
            {
                throw new Exception("Device address is required for AdditelPressureMeter. Default value is 1.");
            }

            DeviceAddress = deviceAddress;
            _serialPort = SerialPortHelpers.CreateSerialPort(deviceConfig, DefaultBaudRate);
            _serialPort.NewLine = deviceConfig.SerialNewLine ?? LineTerminator;
            _serialPort.ReadTimeout = (int)ReadTimeout.TotalMilliseconds;
            SamplesPerSecond = deviceConfig.SamplesPerSecond ?? DefaultSamplesPerSecond;

            if (deviceConfig.PressureUnits is null)
            {
                PressureUnits = DefaultPressureUnit;
            }
            else
            {
                // A unit the helper cannot translate is logged and thrown, so the object is never
                // built with unknown units.
                var unitsResult = AdditelUnitHelpers.GetPressureUnits(deviceConfig.PressureUnits);

                if (unitsResult.Failure)
                {
                    Exception unitsException = unitsResult.Exception;
                    _logger.Error(unitsException);
                    throw unitsException;
                }

                PressureUnits = unitsResult.Data;
            }
        }

        /// <summary>
        /// Opens the port only when closed, so calling it again just reruns Initialize; exceptions
        /// from Open, such as a busy or missing port, come back as a failed result instead of
        /// escaping.
        /// </summary>
        public Result Connect()
        {
            try
            {
                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open();
                }

                // Guards against Open returning without leaving the port open, so Initialize never
                // writes to a closed port.
                if (!_serialPort.IsOpen)
                {
                    string exceptionMessage = "Base SerialController Open() method worked but device connection is not open.";
                    return new Result(new Exception(exceptionMessage));
                }

                return Initialize();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new Result(ex);
            }
        }

        /// <summary>
        /// Runs Connect synchronously on the calling thread and wraps its result; no I/O happens
        /// asynchronously.
        /// </summary>
        public Task<Result> ConnectAsync()
        {
            var result = Connect();
            return Task.FromResult(result);
        }

        public Result Close()
        {
            if (!_serialPort.IsOpen)
                return Result.Ok;

            try
            {
                _serialPort.Close();
                _logger.Debug("Serial port connection closed.");
                return Result.Ok;
            } catch (Exception ex)
            {
                _logger.Error(ex, "Failed to close serial port connection.");
                return new Result(ex);
            }
        }

        /// <summary>
        /// The serial number is read first, so a device that does not answer at this address fails
        /// before any setting is written; each step returns its own failed result and later steps
        /// are skipped.
        /// </summary>
        public Result Initialize()
        {
            var serialNumberResult = GetSerialNumber();
            if (serialNumberResult.Failure)
            {
                return serialNumberResult;
            }

            var unitsResult = SetPressureUnits(PressureUnits);
            if (unitsResult.Failure)
            {
                return unitsResult;
            }

            var sampleRateResult = SetMeasurementRate(SamplesPerSecond);
            if (sampleRateResult.Failure)
            {
                return sampleRateResult;
            }

            return Result.Ok;
        }


        /// <summary>
        /// Sends the read instruction, lets the helper check the reply against that instruction and
        /// extract the value, and stores it; the returned string converts to a successful result.
        /// </summary>
        public Result<string> GetSerialNumber()
        {
            var instruction = AdditelCommunicationHelpers.CreateGetSerialNumberInstruction(DeviceAddress);
            var responseResult = Query(instruction);

            if (responseResult.Failure)
            {
                _logger.Error(responseResult.Exception, $"Failed to get serial number for {Name}.");
                return new Result<string>(responseResult.Exception);
            }

            var deviceSerialNumber = AdditelCommunicationHelpers.ProcessResponse(instruction, responseResult.Data);
            if (deviceSerialNumber.Failure)
            {
                return deviceSerialNumber;
            }

            // Updated only on success, so after a failure SerialNumber keeps its previous value,
            // which is empty on a new object.
            SerialNumber = deviceSerialNumber.Data;

            _logger.Info($"Serial number for {Name} is {SerialNumber}.");
            return SerialNumber;
        }

        /// <summary>
        /// Continuous output is switched on before _isCollecting is set, because Query refuses to
        /// send while collecting; a second call therefore fails in Query and the handler is never
        /// attached twice.
        /// </summary>
        public Result StartDataCollection()
        {
            var prepResult = SetContinousDataSetting(true);
            if (prepResult.Failure)
            {
                string failMessage = "Failed to start data collection.";
                _logger.Error(prepResult.Exception, failMessage);
                return prepResult;
            }

            // Collect data on new line (present after each sample is returned)
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            _isCollecting = true;
            return Result.Ok;
        }

        public Result StopDataCollection()
        {
            _serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            // The flag is cleared before the buffer is discarded and the off command sent, so the
            // handler stops reading and Query is allowed to run; sample lines that still arrive
            // are skipped by Query's loop.
            _isCollecting = false;
            _serialPort.DiscardInBuffer(); // readings already received are not the reply
            return SetContinousDataSetting(false);
        }

        /// <summary>
        /// Runs on the serial port's event thread and reads one line per event; lines beyond the
        /// first stay buffered for the next event.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string dataString;

            try
            {
                // The same lock Query holds, so a sample read cannot take part of a command's
                // reply.
                lock (_serialPort)
                {
                    // Once collection stops, the lines left belong to the stop command's reply.
                    if (!_isCollecting) return;
                    dataString = _serialPort.ReadLine();
                }
            }
            catch (Exception ex)
            {
                string failMessage = "Failed to read data from device in SerialPort_DataReceived callback.";
                _logger.Error(ex, failMessage);
                return;
            }

            // Parsing happens outside the lock; a line that does not parse is logged and leaves
            // LatestPressure unchanged.
            var dataResult = AdditelCommunicationHelpers.GetPressureFromSampleData(dataString);
            if (dataResult.Failure)
            {
                string failMessage = "Failed to parse data string from device.";
                _logger.Error(dataResult.Exception, failMessage);
                return;
            }

            LatestPressure = dataResult.Data;
            // Local time at which this handler finished parsing the line, not a time reported by
            // the device.
            LatestTimestamp = DateTime.Now;
        }

        /// <summary>
        /// Fails in three ways: the transport fails, the reply cannot be processed for this
        /// instruction, or it is processed but is not ok; the last case names the command in its
        /// message.
        /// </summary>
        public Result QueryOk(IAdditelInstruction instruction)
        {
            var queryResult = Query(instruction);
            if (queryResult.Failure)
            {
                return queryResult;
            }

            string responseString = queryResult.Data;

            var okResult = AdditelCommunicationHelpers.ProcessOkResponse(instruction, responseString);

            if (okResult.Failure)
            {
                _logger.Error(okResult.Exception);
                return okResult;
            }

            bool gotOk = okResult.Data;

            if (!gotOk)
            {
                string commandString = instruction.Command;
                string failMessage = $"Device {Name} did not return ok after sending command '{commandString}'.";
                _logger.Error(failMessage);

                return new Result(new Exception(failMessage));
            }

            return Result.Ok;
        }

        /// <summary>
        /// Fails at once while collecting. Otherwise writes the command and reads lines until one
        /// does not parse as a pressure sample, so if two streamed readings precede the reply, both
        /// are dropped and the third line is returned; a wait longer than the timeout raises
        /// TimeoutException, caught below.
        /// </summary>
        public Result<string> Query(IAdditelInstruction instruction)
        {
            if (_isCollecting)
            {
                string failMessage = "Currently collecting data, stop collecting before sending command.";
                _logger.Error(failMessage);
                return new Result<string>(new Exception(failMessage));
            }

            // Built outside the try, so an exception from Build reaches the caller instead of
            // becoming a failed result.
            string commandString = instruction.Build();

            try
            {
                string response;

                lock (_serialPort)
                {
                    _logger.Debug($"Message sent: " + commandString);
                    _serialPort.Write(commandString);
                    // Readings streamed before the device took the command are not its reply.
                    do
                    {
                        response = _serialPort.ReadLine();
                    }
                    while (AdditelCommunicationHelpers.GetPressureFromSampleData(response).Success);
                }

                return response;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send instruction to device.");
                return new Result<string>(ex);
            }
        }

        public Result SetMeasurementRate(int samplesPerSecond)
        {
            var scanRateInstruction = AdditelCommunicationHelpers.CreateSetSampleRateInstruction(
                DeviceAddress, samplesPerSecond);

            var response = QueryOk(scanRateInstruction);
            if (response.Failure)
            {
                _logger.Error("Failed to set scan rate.");
            }

            return response;
        }

        /// <summary>
        /// Returns scan rate (in Hertz).
        /// </summary>
        public Result<double> GetMeasurementRate()
        {
            // Reads the rate in three stages, each able to fail: the query, the helper's check of
            // the reply for this instruction, and parsing the extracted string as a number.
            var scanRateInstruction = AdditelCommunicationHelpers.CreateGetSampleRateInstruction(DeviceAddress);

            var response = Query(scanRateInstruction);
            if (response.Failure)
            {
                return new Result<double>(response.Exception);
            }

            var responseString = AdditelCommunicationHelpers.ProcessResponse(scanRateInstruction, response.Data);
            if (responseString.Failure)
            {
                return new Result<double>(responseString.Exception);
            }

            var scanRateResult = AdditelCommunicationHelpers.ParseStringForScanRate(responseString.Data);

            if (scanRateResult.Failure)
            {
                string failMessage = "Failed to get current measurement rate.";
                _logger.Error(scanRateResult.Exception, failMessage);
            }

            return scanRateResult;
        }

        /// <summary>
        /// Used by StartDataCollection and StopDataCollection; because it goes through Query, it
        /// only reaches the device while _isCollecting is false.
        /// </summary>
        public Result SetContinousDataSetting(bool enabled)
        {
            var dataSettingInstruction = AdditelCommunicationHelpers.CreateSetContinuousDataSettingInstruction(
                DeviceAddress, enabled);
            var response = QueryOk(dataSettingInstruction);

            if (response.Failure)
            {
                _logger.Error($"Failed to set continuous data setting.");
            }

            return response;
        }

        public Result SetPressureUnits(PressureUnits units)
        {
            // When the helper cannot build an instruction for these units, nothing is sent and its
            // failure is returned.
            var instructionResult = AdditelCommunicationHelpers.CreateSetPressureUnitsInstruction(
                DeviceAddress, units);

            if (instructionResult.Failure)
            {
                _logger.Error(instructionResult.Exception, $"Failed to build pressure setting instruction for {Name}.");
                return instructionResult;
            }

            var instruction = instructionResult.Data;
            var okResult = QueryOk(instruction);

            if (okResult.Failure)
            {
                _logger.Error(okResult.Exception, $"Failed to set units for {Name}");
            }

            return okResult;
        }

        /// <summary>
        /// Called first in every constructor, so a null, empty or whitespace name throws
        /// ArgumentNullException before any port is created.
        /// </summary>
        private void SetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                string failMessage = "AdditelPressureMeter requires a valid name in order to be used.";
                throw new ArgumentNullException(nameof(name), failMessage);
            }

            this.Name = name;
        }
    }

}
