using System.IO.Ports;
using System.Text.RegularExpressions;

using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;

using NLog;

namespace ObveZa.NorveLin.Calbedor;

/// <summary>
/// Represents a base implementation for a device controlling an Calbedor board. All Calbedor devices must be controlled with
/// this class or derive from it.
/// </summary>
public abstract class BaseCalbedorBoard : BaseDevice, IConnectedDevice
{
    #region Fields

    #region Private

    // Constants
    private const int MinDeviceAddress = 4;
    /// <summary>
    /// This is the inclusive default range for SetDeviceAddress. Derived boards can pass other
    /// limits.
    /// </summary>
    private const int MaxDeviceAddress = 123;

    #endregion

    #region Protected

    // Constants
    protected const int SystemStringMaxLength = 30;
    /// <summary>
    /// This is the default data length for string queries. It is two bytes more than
    /// SystemStringMaxLength allows when writing.
    /// </summary>
    protected const int SystemStringExpectedBytes = 32;
    /// <summary>
    /// This is the default deadline for WaitForPreviousCommandToComplete.
    /// </summary>
    protected static readonly TimeSpan DefaultPreviousCommandTimeout = TimeSpan.FromSeconds(2);
    protected readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    #endregion

    #endregion

    #region Properties

    public ISerialInterface SerialInterface { get; private set; }
    public string SerialNumber { get; protected set; } = string.Empty;
    public DeviceAddress DeviceAddress { get; private set; }
    public bool IsUsingI2C => SerialInterface.IsI2C;
    /// <summary>
    /// Status reflects only IsInitialized, not the live link state in IsConnected.
    /// </summary>
    public string Status => IsInitialized ? "Ready" : "Not Connected";
    public bool IsConnected => SerialInterface.IsConnected;
    public bool IsInitialized { get; protected set; }
    public string ConnectionInfo => SerialInterface.ConnectionInfo + ":" + DeviceAddress.ToString("00");

    public const int DefaultBaudRate = 115200;
    /// <summary>
    /// Commands must be sent to the system controller of 0, setting the device number of a command to anything other
    /// than zero should result in NACK returned.
    /// </summary>
    public const byte SystemCommandDeviceNumber = 0;

    #endregion

    #region Constructors

    public BaseCalbedorBoard(string deviceName, string portName, int deviceAddress, int baudRate)
        : base(deviceName)
    {
        DeviceAddress = deviceAddress;

        SerialInterface = new CALBEDORUartInterface(portName, baudRate);
    }

    public BaseCalbedorBoard(string deviceName, SerialPort serialPort, int deviceAddress)
        : base(deviceName)
    {
        DeviceAddress = deviceAddress;

        SerialInterface = new CALBEDORUartInterface(serialPort);
    }

    public BaseCalbedorBoard(string deviceName, ISerialInterface serialInterface, int deviceAddress)
        : base(deviceName)
    {
        // The interface is used as given. For I2C, Close leaves it untouched.
        SerialInterface = serialInterface;
        DeviceAddress = deviceAddress;
    }

    /// <summary>
    /// Other constructors should be used in preference to this one when possible. This constructor's main use case is
    /// for derived boards allowing them to create the board from custom deviceConfig files.
    /// </summary>
    public BaseCalbedorBoard(IDeviceConfig deviceConfig, ISerialInterface? serialInterface = null) : base(deviceConfig)
    {
        // Unlike the device methods, configuration errors here throw instead of returning a failed
        // Result. Each exception is logged before it is thrown.
        if (deviceConfig.DeviceAddress is null)
        {
            string logMessage = _loggerHeader + "Configuration requires device address but it is not defined.";
            Exception ex = new Exception(logMessage);
            _logger.Error(ex);
            throw ex;
        }

        DeviceAddress = deviceConfig.DeviceAddress ?? null;
        SetSerialInterface(deviceConfig, serialInterface);
    }

    /// <summary>
    /// Helper method used by BaseCalbedorConstructor
    /// </summary>
    private void SetSerialInterface(IDeviceConfig deviceConfig, ISerialInterface? serialInterface)
    {
        string serialProtocolString = deviceConfig.SerialProtocolType;

        if (string.IsNullOrWhiteSpace(serialProtocolString))
        {
            string error = _loggerHeader + "SerialProtocolType is not set in config file, check config file.";
            Exception ex = new Exception(error);
            _logger.Error(ex);
            throw ex;
        }

        // Parsing ignores case, so "uart" is accepted. Enum.TryParse also accepts numeric strings,
        // even ones that match no defined member, and those fall into the non-UART branch.
        bool success = Enum.TryParse(serialProtocolString, true, out SerialProtocolType protocol);

        if (!success)
        {
            string error = _loggerHeader + "SerialProtocolType is invalid, check config file.";
            Exception ex = new Exception(error);
            _logger.Error(ex);
            throw ex;
        }

        if (protocol == SerialProtocolType.UART)
        {
            // For UART, any passed serialInterface is ignored and the baud rate is always
            // DefaultBaudRate (115200).
            SerialInterface = new CALBEDORUartInterface(deviceConfig, BaseCalbedorBoard.DefaultBaudRate);
        }
        else
        {
            // Every protocol other than UART needs a caller-supplied interface, because this class
            // creates none for it.
            if (serialInterface is null)
            {
                string error = _loggerHeader + "I2C devices require an established I2C master passed as an argument.";
                // This throws ArgumentNullException naming the parameter, unlike the general
                // Exception used for the other configuration errors.
                Exception ex = new ArgumentNullException(nameof(serialInterface), error);
                _logger.Error(ex);
                throw ex;
            }

            SerialInterface = serialInterface;
        }
    }

    #endregion

    #region Methods

    #region Public

    public virtual Result Connect()
    {
        // This is cleared up front so a failed reconnect reports "Not Connected" through Status.
        // It becomes true only after Initialize succeeds. If Initialize fails, the serial link
        // stays open.
        IsInitialized = false;

        Result connect = SerialInterface.Connect();
        if (connect.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to connect.");
            return connect;
        }

        // Attempt to initialize device:
        Result initialize = Initialize();
        if (initialize.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to initialize after connecting.");
            return initialize;
        }

        IsInitialized = true;
        return Result.Ok;
    }

    public virtual async Task<Result> ConnectAsync()
    {
        IsInitialized = false;

        Result connect = await SerialInterface.ConnectAsync();
        if (connect.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to connect.");
            return connect;
        }

        // Initialize runs synchronously after the awaited connect.
        Result initialize = Initialize();
        if (initialize.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to initialize after connecting.");
            return initialize;
        }

        IsInitialized = true;
        return Result.Ok;
    }

    // Each derived device classes will need to implement this based on their specific requirements
    public virtual Result Initialize()
    {
        // Returning Ok means a board with nothing to set up counts as initialized as soon as the
        // link connects.
        return Result.Ok;
    }

    public Result Close()
    {
        // If using I2C, this method should return ok immediately since the system controller will not be connecting
        // to other devices and it is the responsibility of the host/master to connect to the I2C device. 
        if (IsUsingI2C)
        {
            string logMessage = _loggerHeader + "Attempted closing I2C connection but no action is required and should be " +
                            "handled on a higher level via host.";
            _logger.Info(logMessage);
            return Result.Ok;
        }

        // Close does not reset IsInitialized, so Status still reads "Ready" afterwards.
        return SerialInterface.Close();
    }

    #region Send

    public Result Send(CALBEDORProtocolMessage message)
    {
        byte[] serialData = message.DataPacket;
        return SerialInterface.Send(DeviceAddress, serialData);
    }

    #endregion
    #region Query

    public Result<byte[]> Query(CALBEDORProtocolMessage message, int requestedDataBytes,
        TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        /* GARRALIN Requests: There should be a requested data byte input but we must also account for the device's response
         * here. Specifically, the device address, response status, and CRC are censored by driver assuming the user is
         * not concerned with directly susubscribing to this part of the protocol. Therefore, we must add an additional
         * four bytes of length to the total expected number of read bytes here. (Add four to the request) */
        int expectedTotalLength = requestedDataBytes + 4;

        byte[] serialData = message.DataPacket;
        // The read length includes four framing bytes, so a 5-byte status request reads 9 bytes
        // and a 1-byte request reads 5.
        Result<byte[]> query = SerialInterface.Query(DeviceAddress, serialData, expectedTotalLength,
            readDelay, timeout);

        if (query.Failure) { return query; }

        // Only processed data reaches the caller. A processing failure is logged and passed on
        // unchanged.
        Result<byte[]> processData = CALBEDORProtocolHelpers.ProcessResponseData(query.Data);

        if (processData.Failure)
        {
            _logger.Error(processData.Exception, _loggerHeader + "Failed to process query.");
        }
        else
        {
            byte[] data = processData.Data;
            string strByte = ByteToStringHelpers.ByteArrayToDisplayString(data);
            string logMessage = $"Query bytes after processing = {strByte}.";
            _logger.Trace(logMessage);
        }

        return processData;
    }

    public Result<string> QueryString(CALBEDORProtocolMessage message, int requestedDataBytes,
        TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        Result<byte[]> query = Query(message, requestedDataBytes, readDelay, timeout);
        // The failure is rewrapped so the string result carries the same exception.
        if (query.Failure) { return new Result<string>(query.Exception); }

        // Successful, parse response into a string:
        Result<string> decode = CALBEDORProtocolHelpers.DecodeStringQuery(query.Data);

        return decode;
    }

    public Result<int> QueryInt(CALBEDORProtocolMessage message, int requestedDataBytes,
        TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        Result<byte[]> query = Query(message, requestedDataBytes, readDelay, timeout);
        if (query.Failure) { return new Result<int>(query.Exception); }

        // Successful, parse response into an integer:
        Result<int> decode = CALBEDORProtocolHelpers.DecodeIntegerQuery(query.Data);

        return decode;
    }

    #region Command Overloads:

    /// <summary>
    /// This overload has no default device number, so callers pass SystemCommandDeviceNumber
    /// themselves, as ResetFirmware does. The other overloads default to it.
    /// </summary>
    public Result Send(byte command, byte deviceNumber)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber);
        return Send(message);
    }
    public Result Send(byte command, byte deviceNumber, byte argument)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, argument);
        return Send(message);
    }
    public Result Send(byte command, IEnumerable<byte> arguments, byte deviceNumber = SystemCommandDeviceNumber)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, arguments);
        return Send(message);
    }
    public Result Send(byte command, string argument, byte deviceNumber = SystemCommandDeviceNumber)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, argument);
        return Send(message);
    }
    public Result<byte[]> Query(byte command, int requestedDataBytes, byte deviceNumber = SystemCommandDeviceNumber,
        TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber);
        return Query(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<byte[]> Query(byte command, byte[] arguments, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, arguments);
        return Query(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<byte[]> Query(byte command, byte parameter, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, int? value = null, TimeSpan? readDelay = null,
        TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, parameter, value);
        return Query(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<string> QueryString(byte command, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber);
        return QueryString(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<int> QueryInt(byte command, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber);
        return QueryInt(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<int> QueryInt(byte command, byte argument, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, argument);
        return QueryInt(message, requestedDataBytes, readDelay, timeout);
    }
    public Result<int> QueryInt(byte command, IEnumerable<byte> arguments, int requestedDataBytes,
        byte deviceNumber = SystemCommandDeviceNumber, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        CALBEDORProtocolMessage message = new(DeviceAddress, command, deviceNumber, arguments);
        return QueryInt(message, requestedDataBytes, readDelay, timeout);
    }

    #endregion
    #endregion
    #region Base Commands

    /// <summary>
    /// The "Get Device Status" command can be used to return detailed device status information.
    /// </summary>
    public Result<byte[]> GetDeviceStatus()
    {
        /* Answer: The device status queried is returned in a byte array, bits are sent encoded per definition in
         * documentation: */
        int numBytes = 5;
        // Five data bytes are requested, which is nine bytes on the wire.
        Result<byte[]> deviceStatus = this.Query(CalbedorCommand.GetDeviceStatus, numBytes);

        if (deviceStatus.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query device status.");
        }

        return deviceStatus;
    }

    /// <summary>
    /// The "Get Vendor Name" command is used to get the vendor name that the board is distributed by.
    /// </summary>
    /// <returns>Returns a result containing the vendor name as a string ("GARRALIN" in most cases).</returns>
    public Result<string> GetVendorName()
    {
        /* Answer: The vendor name is transmitted MSB to LSB in ASCII, padded with NUL characters: */
        int numBytes = 4;

        // Four data bytes are requested.
        Result<string> vendorName = this.QueryString(CalbedorCommand.GetVendor, numBytes);
        if (vendorName.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query vendor name.");
        }

        return vendorName;
    }

    /// <summary>
    /// The "Get Firmware Part Number" command is used to query the firmware part number. The firmware part number 
    /// may be useful for debugging purposes.
    /// </summary>
    /// <returns>
    /// Returns the firmware part number as a string, containing information about the part number, PCBA 
    /// number, and revision information.
    /// </returns>
    public Result<string> GetFirmwarePartNumber(int requestedDataBytes = SystemStringExpectedBytes)
    {
        /* Answer: The firmware part number is transmitted in ASCII, padded with NUL characters */
        Result<string> deviceFirmwarePartNumber =
            this.QueryString(CalbedorCommand.GetFirmware, requestedDataBytes);

        if (deviceFirmwarePartNumber.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query firmware part number.");
        }

        return deviceFirmwarePartNumber;
    }

    /// <summary>
    /// The "Get Firmware Revision" command is used to get the revision, or version, of the firmware. The firmware
    /// version may be useful for debugging purposes.
    /// </summary>
    public Result<string> GetFirmwareRevision()
    {
        /* Answer: Since the firmware revision is a two character ASCII string the Data part of the answer is two
         * bytes: */
        int numBytes = 2;

        Result<string> deviceFirmwareRevision = this.QueryString(CalbedorCommand.GetFirmwareRevision, numBytes);

        if (deviceFirmwareRevision.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query firmware revision.");
        }

        return deviceFirmwareRevision;
    }

    /// <summary>
    /// The "Get System Model Number" command is used to get the model number of the system, the value stored in
    /// using the "Set System Model Number" command.
    /// </summary>
    public Result<string> GetSystemModelNumber(int requestedDataBytes = SystemStringExpectedBytes)
    {
        /* Answer: The system model number is transmitted in ASCII, padded with NUL characters */
        Result<string> modelNumber = this.QueryString(CalbedorCommand.GetPartNumber, requestedDataBytes);

        if (modelNumber.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query the system model number.");
        }

        return modelNumber;
    }

    /// <summary>
    /// The "Set System Model Number" command is used to set the model number of the system, which can be retrieved 
    /// using the "Get System Model Number" command.
    /// </summary>
    public Result SetSystemModelNumber(string modelNumber)
    {
        /* Send: Convert the model number string to a byte array padded to the maximum length by a NUL character: */
        if (modelNumber.Length > SystemStringMaxLength)
        {
            string logMessage = _loggerHeader + "Failed to set system model number, model number too long.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result(ex);
        }

        // This is reached only for 0 to 30 characters, and an empty string passes. A null
        // modelNumber throws at the Length check instead of returning a failed Result.
        Result send = this.Send(CalbedorCommand.SetPartNumber, modelNumber);

        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set system model number.");
        }

        return send;
    }

    /// <summary>
    /// The "Get Serial Number" command is used to get the serial number of the board, the value stored using the 
    /// "Set Serial Number" command.
    /// </summary>
    /// <param name="requestedDataBytes">Number of data bytes expected.</param>
    /// <returns>Returns a result containing the serial number as a string.</returns>
    public Result<string> GetSerialNumber(int requestedDataBytes = SystemStringExpectedBytes)
    {
        /* Answer: The system serial number is transmitted in ASCII, padded with NUL characters */
        Result<string> serialNumber = this.QueryString(CalbedorCommand.GetSerialNumber, requestedDataBytes);
        if (serialNumber.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query serial number.");
            return new Result<string>(serialNumber.Exception);
        }

        // The value is cached only on success. A failed query leaves the previous SerialNumber in
        // place.
        SerialNumber = serialNumber.Data;
        return SerialNumber;
    }

    /// <summary>
    /// The "Set System Serial Number" command is used to set the serial number of the system, which can be 
    /// retrieved using the "Get Serial Number" command.
    /// </summary>
    public Result SetSerialNumber(string serialNumber)
    {
        /* Send: Convert the serial number string to a byte array padded to the maximum length by a NUL character: */
        if (serialNumber.Length > SystemStringMaxLength)
        {
            string logMessage = _loggerHeader + "Failed to set serial number, serial number too long.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result(ex);
        }

        // The same limits apply as for the model number: at most 30 characters, and null throws at
        // the Length check.
        Result send = this.Send(CalbedorCommand.SetSerialNumber, serialNumber);

        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set system serial number.");
        }

        return send;
    }

    /// <summary>
    /// The "Get System Revision" command is used to get the revision, or version, of the system.
    /// </summary>
    public Result<string> GetSystemRevision()
    {
        /* Answer: Since the system revision is a two character ASCII string the Data part of the answer is two
         * bytes: */
        int numBytes = 2;
        Result<string> systemRevision = this.QueryString(CalbedorCommand.GetRevision, numBytes);

        if (systemRevision.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query system revision.");
        }

        return systemRevision;
    }

    /// <summary>
    /// The "Set System Revision" command is used to set the hardware revision of the system, which can be retrieved 
    /// using the "Get System Revision" command.
    /// </summary>
    public Result SetSystemRevision(string systemRevision)
    {
        // Validate system revision string
        string pattern = @"^[A-Z0-9]*$";

        // This is checked first because the pattern's * also matches an empty string. Whitespace
        // would fail the pattern anyway, but this gives a clearer message.
        if (string.IsNullOrWhiteSpace(systemRevision))
        {
            string logMessage = _loggerHeader + "Failed to set system revision, revision is empty or blank.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result(ex);
        }

        // Only uppercase letters and digits pass, so "A1" is accepted and "a1" or "A-1" is not.
        if (!Regex.IsMatch(systemRevision, pattern))
        {
            string logMessage = _loggerHeader + "Failed to set system revision, revision is invalid.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result(ex);
        }

        Result send = this.Send(CalbedorCommand.SetRevision, systemRevision);

        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set system revision.");
        }

        return send;
    }

    /// <summary>
    /// The "Get Manufacturing Date" command is used to get the manufacturing date of the device. This
    /// value is set using the "Set Manufacturing Date" command.
    /// </summary>
    public Result<DateTime> GetManufacturingDate()
    {
        int numBytes = 3;

        // Three data bytes are requested, carrying the same fields that SetManufacturingDate
        // writes.
        Result<byte[]> response = this.Query(CalbedorCommand.GetManufactureDate, numBytes);
        if (response.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query manufacturing date.");
            return new Result<DateTime>(response.Exception);
        }

        Result<DateTime> parse = CalbedorBoardHelpers.GetDateFromByteArray(response.Data);

        if (parse.Failure)
        {
            _logger.Error(parse.Exception);
            return new Result<DateTime>(parse.Exception);
        }

        DateTime date = parse.Data;
        return new Result<DateTime>(date);
    }

    /// <summary>
    /// The "Set Manufacturing Date" command is used to set the manufacturing date of the device. The manufacturing
    /// date can later be retrieved using the "Get Manufacturing Date" command.
    /// </summary>
    public Result SetManufacturingDate(DateTime manufactureDate)
    {
        /* Send: Create 3 byte arguments for year (with a 2000 offset), month, and day: */
        byte[] arguments = CalbedorBoardHelpers.CreateArgumentsFromDate(manufactureDate);
        // The byte[] selects the IEnumerable<byte> overload, so the command goes to device number
        // 0.
        Result metaData = this.Send(CalbedorCommand.SetManufactureDate, arguments);

        if (metaData.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set manufactured date.");
        }

        return metaData;
    }

    /// <summary>
    /// The "Reset Firmware" command causes the device to reset itself.   
    /// </summary>
    public Result ResetFirmware()
    {
        Result reset = this.Send(CalbedorCommand.Reset, SystemCommandDeviceNumber);

        if (reset.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to reset firmware.");
        }

        return reset;
    }

    /// <summary>
    /// The "Set Device Address" command sets the I2C address of the device.
    /// </summary>
    public virtual Result SetDeviceAddress(byte deviceAddress, int minDeviceAddress = MinDeviceAddress, int maxDeviceAddress = MaxDeviceAddress)
    {
        // The range is inclusive, so with the defaults 4 and 123 pass while 3 and 124 fail.
        if ((deviceAddress < minDeviceAddress) || (deviceAddress > maxDeviceAddress))
        {
            string logMessage = _loggerHeader + $"Failed to set device address, new address not " +
                $"within {minDeviceAddress}-{maxDeviceAddress} range.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result(ex);
        }

        // The new address is the single argument, sent to the system controller while the board is
        // still reached at the old address.
        var send = this.Send(CalbedorCommand.SetAddress, SystemCommandDeviceNumber, deviceAddress);

        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set device address.");
            return send;
        }

        // The address is switched only after the device accepted the command. It is switched
        // before waiting because the completion status is polled at the new address. If the wait
        // then fails, DeviceAddress still holds the new value.
        DeviceAddress = deviceAddress;
        // Wait for previous command to complete:
        Result deviceAddressTimeout = this.WaitForPreviousCommandToComplete();
        return deviceAddressTimeout;
    }

    /// <summary>
    /// Certain commands take a significant amount of time to complete their request, such as commands used to control 
    /// EEPROM, these commands can prevent other commands from being successfully executed and can cause the device
    /// to drop off the I2C bus. As such this utility is provided for this use case. After using one of the commands 
    /// which requires extra attention from the user, the user can use the following command to check and avoid the
    /// issue related to timeout:
    /// </summary>
    public Result WaitForPreviousCommandToComplete(TimeSpan? timeout = null)
    {
        TimeSpan totalTime = timeout ?? DefaultPreviousCommandTimeout;

        DateTime endTime = DateTime.Now + totalTime;

        // The do-while polls at least once, so a zero or negative timeout still checks the status
        // one time. Queries run back to back with no pause between them.
        do
        {
            Result<CalbedorStatusByte> statusByte = GetPreviousCommandStatus();
            if (statusByte.Failure) { return statusByte; }

            CalbedorStatusByte status = statusByte.Data;

            // Handle bad status:
            if (CalbedorStatusHelpers.BadStatusBytes.ContainsKey(status))
            {
                // A bad status ends the wait at once. Any other status that is not Completed keeps
                // polling until the deadline, including a byte value outside the enum.
                string error = CalbedorStatusHelpers.BadStatusBytes[status];
                Exception ex = new Exception(error);
                _logger.Error(ex);
                return new Result<byte[]>(ex);
            }

            // Return success:
            if (status == CalbedorStatusByte.Completed)
            {
                return Result.Ok;
            }
        } while (DateTime.Now < endTime);

        // Otherwise, log and return failure:
        string logMessage = _loggerHeader + "Timeout occurred while waiting for previous command to complete.";
        Exception timeoutEx = new TimeoutException(logMessage);
        _logger.Error(timeoutEx);
        return new Result(timeoutEx);
    }

    /// <summary>
    /// Returns the command status of the last written command packet. If the status of the last written command 
    /// packet is a 0x00 | 'Completed' status, then we can safely be certain that the last command was sent 
    /// successfully. Otherwise, the application firmware will send a NACK error status message in response to any 
    /// following command given a minimum frequency is not met. This command abides by the standard command packet 
    /// serial protocol.
    /// </summary>
    public Result<CalbedorStatusByte> GetPreviousCommandStatus()
    {
        int numBytes = 1;
        // One status byte is requested, so the read length with framing is 5.
        Result<byte[]> statusByte = this.Query(CalbedorCommand.GetCommandStatus, numBytes);

        if (statusByte.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query previous command status.");
            return new Result<CalbedorStatusByte>(statusByte.Exception);
        }

        byte[] data = statusByte.Data;

        // This guards First(), which throws on an empty array.
        if (!data.Any())
        {
            Exception error = new Exception(_loggerHeader + "Failed to set device address, status byte is empty");
            _logger.Error(error);
            return new Result<CalbedorStatusByte>(error);
        }

        // The first byte is cast without checking that it is a defined CalbedorStatusByte, and any
        // extra bytes are ignored.
        CalbedorStatusByte lastStatus = (CalbedorStatusByte)data.First();
        return new Result<CalbedorStatusByte>(lastStatus);
    }

    /// <summary>
    /// The SET BAUD RATE command is used to configure the UART interface baud rate.
    /// 
    /// Remarks:
    /// 1. If the baud-rate change is not accepted then the device will respond with an error message.
    /// 2. A firmware reset is required for the changes to take effect.
    /// </summary>
    public virtual Result SetBaudRate(CalbedorBaud baudRate)
    {
        // Send: Convert the enum to a byte
        byte baudRateByte = (byte)baudRate;
        // Only the device's setting changes here; SerialInterface keeps its own baud rate. The new
        // rate applies only after a firmware reset.
        Result setBaudRate = this.Send(CalbedorCommand.SetBaudRate, SystemCommandDeviceNumber, baudRateByte);

        if (setBaudRate.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set baud rate.");
            return setBaudRate;
        }

        return Result.Ok;
    }

    /// <summary>
    /// The GET BAUD RATE command is used to get the current baud rate of the device.
    /// </summary>
    public Result<CalbedorBaud> GetBaudRate()
    {
        int numBytes = 1;
        Result<byte[]> baudRate = this.Query(CalbedorCommand.GetBaudRate, numBytes);

        if (baudRate.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query baud rate.");
            return new Result<CalbedorBaud>(baudRate.Exception);
        }

        byte[] data = baudRate.Data;

        if (!data.Any())
        {
            string logMessage = _loggerHeader + "Failed to query baud rate, no baud rate response.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
            return new Result<CalbedorBaud>(ex);
        }

        int intBaudRate = data.First();
        // The byte is cast without checking that it names a defined CalbedorBaud.
        CalbedorBaud baud = (CalbedorBaud)intBaudRate;

        return new Result<CalbedorBaud>(baud);
    }

    #region Parameters

    public Result<int> GetParameter(byte parameter)
    {
        int numBytes = 4;
        // The parameter id is one byte, and the four data bytes returned are decoded into an int.
        byte[] arguments = new byte[] { parameter };

        Result<int> parameterQuery = this.QueryInt(CalbedorCommand.GetParameter, arguments, numBytes);

        if (parameterQuery.Failure)
        {
            _logger.Error($"{_loggerHeader}Failed to query parameter {parameter}.");
        }

        return parameterQuery;
    }

    public Result SetParameter(int parameter, int value)
    {
        /* Send: Convert values to bytes using byte array helper methods, create new byte array with length of 
         * parameter id and then parameter itself (which should be 4 bytes long); */
        byte[] arguments = CalbedorBoardHelpers.CreateParameterArguments(parameter, value);

        // This goes to device number 0 through the default of the IEnumerable<byte> overload.
        Result send = this.Send(CalbedorCommand.SetParameter, arguments);

        if (send.Failure)
        {
            _logger.Error($"{_loggerHeader}Failed to set parameter {parameter}.");
        }

        return send;
    }

    public Result<int> GetDeviceParameter(byte parameter)
    {
        int numBytes = 4;
        byte[] arguments = new byte[] { parameter };

        // This uses the same layout as GetParameter but with the GetDeviceParameter command.
        Result<int> parameterQuery = this.QueryInt(CalbedorCommand.GetDeviceParameter, arguments, numBytes);

        if (parameterQuery.Failure)
        {
            _logger.Error($"{_loggerHeader}Failed to query device parameter {parameter}.");
        }

        return parameterQuery;
    }

    public Result SetDeviceParameter(int parameter, int value)
    {
        byte[] arguments = CalbedorBoardHelpers.CreateParameterArguments(parameter, value);

        Result send = this.Send(CalbedorCommand.SetDeviceParameter, arguments);

        if (send.Failure)
        {
            _logger.Error($"{_loggerHeader}Failed to set device parameter {parameter}.");
        }

        return send;
    }

    public Result LoadDefaults()
    {
        Result send = this.Send(CalbedorCommand.LoadDefaults, SystemCommandDeviceNumber);

        if (send.Failure)
        {
            string logMessage = _loggerHeader + "Failed to load defaults.";
            Exception ex = new(logMessage);
            _logger.Error(ex);
        }

        return send;
    }

    #endregion
    #endregion

    #endregion
    #endregion
}
