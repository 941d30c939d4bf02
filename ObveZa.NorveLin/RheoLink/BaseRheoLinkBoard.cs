/*
 * Base class for a RheoLink valve board reached through a serial interface shared by address,
 * either a UART port it builds itself or an I2C-style interface passed in. Connect and
 * ConnectAsync open the interface and then run the overridable Initialize, and they set
 * IsInitialized only when both steps succeed. Send and Query wrap a command byte in a
 * RheoLinkProtocolMessage that carries the board address and the I2C flag, then pass its packet to
 * the interface. GetStatus, IsValveMoving and WaitForValveMove are built on the GetStatus query,
 * and WaitForValveMove polls until the reply's last byte stops being '*' or its deadline passes.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using ObveZa.NorveLin.RheoLink.CommandSet;
using ObveZa.NorveLin.RheoLink.Helpers;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using NLog;

namespace ObveZa.NorveLin.RheoLink
{
    public abstract class BaseRheoLinkBoard : BaseDevice, IConnectedDevice
    {
        protected readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public const int RheoLinkDefaultAddress = 32; // =0x20
        public const int DefaultBaudRate = 19200;

        /// <summary>
        /// Deadline WaitForValveMove uses when its caller passes no timeout.
        /// </summary>
        private static readonly TimeSpan WaitForMovementTimeout = TimeSpan.FromSeconds(10);

        public ISerialInterface SerialInterface { get; private set; }
        public DeviceAddress DeviceAddress { get; private set; }
        /// <summary>
        /// This flag is built into every message made by Send(byte, byte) and Query(byte, int), and
        /// it makes Close skip closing the interface.
        /// </summary>
        public bool IsUsingI2C => SerialInterface.IsI2C;

        string IDevice.Name => base.Name;

        /// <summary>
        /// This reflects IsInitialized, not the port state, so a board whose port is open but whose
        /// Initialize failed still reads "Not Connected".
        /// </summary>
        public string Status => IsInitialized ? "Ready" : "Not Connected";

        public bool IsConnected => SerialInterface.IsConnected;
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// The interface's own connection text, a colon, then the address formatted with "00".
        /// </summary>
        public string ConnectionInfo => SerialInterface.ConnectionInfo + ":" + DeviceAddress.ToString("00");

        /// <summary>
        /// Both UART constructors always build their own RheoLinkUartInterface, and the int address
        /// converts to DeviceAddress on assignment.
        /// </summary>
        public BaseRheoLinkBoard(
            string deviceName,
            string portName,
            int deviceAddress,
            int baudRate)
            : base(deviceName)
        {
            DeviceAddress = deviceAddress;
            SerialInterface = new RheoLinkUartInterface(portName, baudRate);
        }

        public BaseRheoLinkBoard(
            string deviceName,
            SerialPort serialPort,
            int deviceAddress)
            : base(deviceName)
        {
            SerialInterface = new RheoLinkUartInterface(serialPort);
            DeviceAddress = deviceAddress;
        }

        /// <summary>
        /// Takes any interface as is, such as one already opened and shared with other boards, so
        /// its lifetime belongs to the caller.
        /// </summary>
        public BaseRheoLinkBoard(
            string deviceName,
            ISerialInterface serialInterface,
            int deviceAddress)
            : base(deviceName)
        {
            SerialInterface = serialInterface;
            DeviceAddress = deviceAddress;
        }

        public BaseRheoLinkBoard(
            IDeviceConfig deviceConfig,
            ISerialInterface? serialInterface = null) : base(deviceConfig)
        {
            // The address is checked before any interface is chosen, so a config without an
            // address never opens or builds a port.
            if (!deviceConfig.DeviceAddress.HasValue)
            {
                var errorMessage = _loggerHeader + "Configuration requires device address but it is not defined.";
                var exception = new Exception(errorMessage);
                _logger.Error(exception);
                throw exception;
            }

            DeviceAddress = deviceConfig.DeviceAddress.HasValue ? deviceConfig.DeviceAddress.Value : null;

            SetSerialInterface(deviceConfig, serialInterface);
        }

        /// <summary>
        /// Parses SerialProtocolType case-insensitively, so "uart" and "UART" both pick UART. UART
        /// builds a port from the config, with DefaultBaudRate passed as the fallback rate, and
        /// ignores serialInterface. Any other parsed value needs serialInterface to be non-null, or
        /// an ArgumentNullException is logged and thrown.
        /// </summary>
        private void SetSerialInterface(IDeviceConfig deviceConfig, ISerialInterface? serialInterface)
        {
            var serialProtocolTypeString = deviceConfig.SerialProtocolType;
            if (string.IsNullOrWhiteSpace(serialProtocolTypeString))
            {
                var errorMessage = _loggerHeader + "SerialProtocolType is not set in config file, check config file.";
                var exception = new Exception(errorMessage);
                _logger.Error(exception);
                throw exception;
            }

            var success = Enum.TryParse(serialProtocolTypeString, true, out SerialProtocolType serialProtocolType);
            if (!success)
            {
                var errorMessage = _loggerHeader + "SerialProtocolType is invalid, check config file.";
                var exception = new Exception(errorMessage);
                _logger.Error(exception);
                throw exception;
            }

            if (serialProtocolType == SerialProtocolType.UART)
            {
                SerialInterface = new RheoLinkUartInterface(deviceConfig, DefaultBaudRate);
            }
            else
            {
                if (serialInterface is null)
                {
                    var errorMessage =
                        _loggerHeader + "I2C devices require an established I2C master passed as an argument.";
                    var exception = new ArgumentNullException("serialInterface", errorMessage);
                    _logger.Error(exception);
                    throw exception;
                }

                SerialInterface = serialInterface;
            }
        }

        /// <summary>
        /// IsInitialized is cleared first so that a failed reconnect does not leave Status at
        /// "Ready". On success this returns Initialize's own result, while ConnectAsync returns
        /// Result.Ok.
        /// </summary>
        public Result Connect()
        {
            IsInitialized = false;
            var result = SerialInterface.Connect();
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to connect.");
                return result;
            }

            var initialize = Initialize();
            if (initialize.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to initialize after connecting.");
                return initialize;
            }

            IsInitialized = true;
            return initialize;
        }

        public async Task<Result> ConnectAsync()
        {
            IsInitialized = false;
            // Only the connect step is awaited; Initialize then runs synchronously on the
            // continuation.
            var connect = await SerialInterface.ConnectAsync();
            if (connect.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to connect.");
                return connect;
            }

            var initialize = Initialize();
            if (initialize.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to initialize after connecting.");
                return initialize;
            }

            IsInitialized = true;
            return Result.Ok;
        }

        /// <summary>
        /// Hook for derived boards, run after each successful Connect or ConnectAsync. The base
        /// version does nothing and succeeds.
        /// </summary>
        public virtual Result Initialize()
        {
            return Result.Ok;
        }

        public Result Close()
        {
            // On I2C the shared interface is left open and Ok is returned, because its owner
            // closes it.
            if (IsUsingI2C)
            {
                var alert = _loggerHeader +
                            "Attempted closing I2C connection but no action is required and should be handled on a higher level via host.";
                _logger.Info(alert);
                return Result.Ok;
            }

            return SerialInterface.Close();
        }

        public Result Send(RheoLinkProtocolMessage message)
        {
            var packet = message.DataPacket;
            // The address is passed alongside the packet; the UART interface ignores it and relies
            // on the address inside the packet.
            return SerialInterface.Send(DeviceAddress, packet);
        }

        public Result<byte[]> Query(RheoLinkProtocolMessage message, int requestedDataBytes = RheoLinkResponseHelpers.DefaultBytesToRequest)
        {
            // Data returned from device should be:
            //
            // [0] => opening '*'
            // [...] => N Data bytes
            // [N] => \x0D
            //
            //  This means the request should be N + 2

            var expectedResponseSize = requestedDataBytes + 2;
            // For example, requesting 1 data byte asks the interface for 3 bytes. The UART
            // interface ignores this size and instead reads until its termination byte.
            var packet = message.DataPacket;
            Result<byte[]> result = SerialInterface.Query(DeviceAddress, packet, expectedResponseSize);
            if (result.Failure)
            {
                // Transport failures come back as they are, without a log here, because the
                // interface logs its own errors.
                return result;
            }

            // Only failures of this second framing step are logged here; the processed result goes
            // back to the caller either way.
            var processed = RheoLinkResponseHelpers.ProcessResponseData(result.Data);
            if (processed.Failure)
            {
                _logger.Error(processed.Exception, _loggerHeader + "Failed to process query.");
            }

            return processed;
        }

        /// <summary>
        /// The argument defaults to 0x00 for commands that take none, such as Home.
        /// </summary>
        public Result Send(byte command, byte argument = 0x00)
        {
            var message = new RheoLinkProtocolMessage(DeviceAddress, command, IsUsingI2C, argument);
            return Send(message);
        }

        public Result<byte[]> Query(byte command, int requestedDataBytes)
        {
            var message = new RheoLinkProtocolMessage(DeviceAddress, command, IsUsingI2C);
            return Query(message, requestedDataBytes);
        }

        /// <summary>
        /// Fails at three stages: the query, decoding a single status byte, or a decoded error
        /// status other than NoError. On success the raw status byte is returned as an int.
        /// </summary>
        public Result<int> GetStatus()
        {
            var result = Query(RheoLinkCommand.GetStatus, RheoLinkResponseHelpers.DefaultBytesToRequest);
            if (result.Failure)
            {
                var errorMessage = _loggerHeader + "Failed to get status, query to device failed.";
                _logger.Error(errorMessage);
                return new Result<int>(result.Exception);
            }

            var decodedByte = RheoLinkResponseHelpers.GetSingleStatusByte(result.Data);
            if (decodedByte.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get status, unable to decode status byte.");
                return new Result<int>(decodedByte.Exception);
            }

            var statusByte = decodedByte.Data;
            var errorStatus = RheoLinkResponseHelpers.DecodeStatus(statusByte);
            if (errorStatus != RheoLinkErrorStatus.NoError)
            {
                var exception = new Exception($"{_loggerHeader}Rheolink error status = {errorStatus}.");
                _logger.Error(exception);
                return new Result<int>(exception);
            }

            _logger.Trace($"{_loggerHeader}Current status is {statusByte}.");

            return statusByte;
        }

        /// <summary>
        /// The cast keeps only the low 8 bits, so 300 sends 44 and -1 sends 255. The call returns
        /// once the command is sent and does not wait for the movement.
        /// </summary>
        public Result SetPosition(int position)
        {
            return Send(RheoLinkCommand.Position, (byte)position);
        }

        public Result HomePosition()
        {
            return Send(RheoLinkCommand.Home);
        }

        /// <summary>
        /// Meant for derived boards after SetPosition or HomePosition. The deadline is fixed once
        /// from DateTime.Now and checked before each poll, and polls follow each other with no
        /// pause, so each loop is one full query round trip. A failed status query ends the wait at
        /// once with that failure.
        /// </summary>
        protected Result WaitForValveMove(TimeSpan? timeout = null)
        {
            var currentTimeout = timeout ?? WaitForMovementTimeout;

            bool isMoving;
            var endTime = DateTime.Now + currentTimeout;
            
            do
            {
                if (DateTime.Now > endTime)
                {
                    var errorMessage = _loggerHeader + $"Timeout for valve move reached.";
                    var exception = new TimeoutException(errorMessage);
                    _logger.Error(exception);
                    return new Result(exception);
                }
                
                var checkResult = IsValveMoving();
                if (checkResult.Failure)
                {
                    return checkResult;
                }

                isMoving = checkResult.Data;
            } while (isMoving);

            return Result.Ok;
        }

        /// <summary>
        /// Sends the same query as GetStatus but does not decode an error status. It only checks
        /// whether the last byte of the processed reply is '*', and an empty reply is treated as an
        /// error.
        /// </summary>
        public Result<bool> IsValveMoving()
        {
            var getStatusResult = Query(RheoLinkCommand.GetStatus, RheoLinkResponseHelpers.DefaultBytesToRequest);
            if (getStatusResult.Failure)
            {
                return new Result<bool>(getStatusResult.Exception);
            }

            var response = getStatusResult.Data;

            if (!response.Any())
            {
                var errorMessage = _loggerHeader + "No response from device.";
                var exception = new Exception(errorMessage);
                _logger.Error(exception);
                return new Result<bool>(exception);
            }

            var responseDisplayString = ByteToStringHelpers.ByteArrayToDisplayString(response);
            var methodName = nameof(IsValveMoving);
            _logger.Debug($"{_loggerHeader}{methodName} check received bytes: [{responseDisplayString}].");

            var statusByte = response.Last();

            const byte movingChar = (byte)'*';
            if (statusByte == movingChar)
            {
                _logger.Debug(_loggerHeader + "Valve is still moving.");
                return true;
            }

            _logger.Debug(_loggerHeader + "Valve is not moving.");
            return false;
        }
    }
}
