/*
 * Talks to a PS200 with raw I2C writes and reads on the dongle, keeping DeviceAddress as the
 * target of all traffic. Connect sets IsConnected only when opening the host, reading the serial
 * number and entering pressure reading mode all succeed; Close just clears the flag. Every query
 * goes through QueryInt, which checks the reply length before decoding it. GetPressure always
 * reports in the default PS145 units. DeviceAddress changes only after the device has accepted a
 * SetDeviceAddress packet sent to the old address.
 */
using System.Buffers.Binary;
using NLog;
using ObveZa.PressureMeterDevices.PS145.Helpers;
using ObveZa.PressureMeterDevices.PS200.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.PressureMeterDevices.PS200;

/// <summary>
/// A PS200 pressure sensor reached with raw I2C through its host, a CALBEDOR USB-I2C dongle. Each command is a
/// single <see cref="PS200Command"/> byte; a read after it answers with a 4 byte big-endian integer. Pressure
/// follows the integer rule of <see cref="PS145Helpers"/>: thousandths of
/// <see cref="PS145Helpers.DefaultPressureUnits"/>.
/// </summary>
public class PS200PressureSensor : BaseDevice, IPressureSensor, IBusAddressedDevice
{
    /// <summary>
    /// Bounds checked by SetDeviceAddress before any packet is sent, so 0 or 128 are refused
    /// without bus traffic.
    /// </summary>
    public static readonly DeviceAddress MinimumI2CAddress = 1;
    public static readonly DeviceAddress MaximumI2CAddress = 127;

    private const int ResponseDataBytes = 4;
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public CALBEDORDongle I2CHost { get; }
    public DeviceAddress DeviceAddress { get; private set; }
    public string SerialNumber { get; private set; } = string.Empty;
    public bool IsConnected { get; private set; }
    public string Status => IsConnected ? "Connected" : "Not Connected";
    /// <summary>
    /// The address is formatted with "00", after the host's own connection info and a colon.
    /// </summary>
    public string ConnectionInfo => I2CHost.ConnectionInfo + ":" + DeviceAddress.ToString("00");

    public PS200PressureSensor(string deviceName, CALBEDORDongle dongle, int i2cAddress) : base(deviceName)
    {
        I2CHost = dongle;
        DeviceAddress = i2cAddress;
    }

    /// <summary>
    /// Opens the host, reads the serial number and puts the sensor in pressure reading mode; fails where no
    /// device acknowledges.
    /// </summary>
    public Result Connect()
    {
        // Cleared first, so a failed reconnect leaves the sensor reported as not connected even if
        // it was connected before.
        IsConnected = false;
        var connect = I2CHost.Connect();
        if (connect.Failure)
        {
            return connect;
        }

        // This read also serves as the presence check: with nothing answering at DeviceAddress the
        // query fails and Connect stops here.
        var serialNumber = GetSerialNumber();
        if (serialNumber.Failure)
        {
            return serialNumber;
        }

        // Written without reading a reply; GetPressure later sends this same command as its query.
        var send = I2CHost.Send(DeviceAddress, PS200CommandHelpers.BuildWritePacket(PS200Command.EnterPressureReadingMode));
        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to enter pressure reading mode.");
            return send;
        }

        IsConnected = true;
        return Result.Ok;
    }

    /// <summary>
    /// Runs the blocking Connect on the thread pool.
    /// </summary>
    public Task<Result> ConnectAsync() => Task.Run(Connect);

    /// <summary>
    /// The host is closed by its owner, as for other devices on an I2C bus.
    /// </summary>
    public Result Close()
    {
        IsConnected = false;
        return Result.Ok;
    }

    public Result<Pressure> GetPressure()
    {
        // Reuses EnterPressureReadingMode as the query command; the reply to it is taken as the
        // reading.
        var query = QueryInt(PS200Command.EnterPressureReadingMode);
        if (query.Failure)
        {
            return new Result<Pressure>(query.Exception!);
        }

        // Unlike the PS145, nothing about units is read from the device.
        return new Pressure(PS145Helpers.ProcessPressureValue(query.Data), PS145Helpers.DefaultPressureUnits);
    }

    public Result<string> GetSerialNumber()
    {
        var query = QueryInt(PS200Command.GetSerialNumber);
        if (query.Failure)
        {
            return new Result<string>(query.Exception!);
        }

        // Kept as decimal text, so a reply of 1234 becomes "1234"; SerialNumber holds the last
        // value read.
        SerialNumber = query.Data.ToString();
        return SerialNumber;
    }

    public Result<string> GetInternalSerialNumber()
    {
        // Same query as GetSerialNumber; only the formatting by ProcessInternalSerialNumber
        // differs, and SerialNumber is not updated.
        var query = QueryInt(PS200Command.GetSerialNumber);
        if (query.Failure)
        {
            return new Result<string>(query.Exception!);
        }

        return PS145Helpers.ProcessInternalSerialNumber(query.Data);
    }

    public Result SetDeviceAddress(DeviceAddress deviceAddress)
    {
        if (deviceAddress.Address < MinimumI2CAddress.Address || deviceAddress.Address > MaximumI2CAddress.Address)
        {
            var exception = new ArgumentOutOfRangeException(nameof(deviceAddress), _loggerHeader +
                $"Address {deviceAddress} is not within {MinimumI2CAddress}-{MaximumI2CAddress}.");
            _logger.Error(exception);
            return new Result(exception);
        }

        // The packet is the command byte followed by the new address, for example [SetI2CAddress,
        // 32] for address 32.
        byte[] packet = [.. PS200CommandHelpers.BuildWritePacket(PS200Command.SetI2CAddress), deviceAddress.Address];
        // Sent to the address in use; DeviceAddress is updated only once the send succeeds, so
        // later queries go to the new address.
        var send = I2CHost.Send(DeviceAddress, packet);
        if (send.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to set device address.");
            return send;
        }

        DeviceAddress = deviceAddress;
        return Result.Ok;
    }

    private Result<int> QueryInt(byte command)
    {
        // The write and the read of ResponseDataBytes happen in one host query.
        var query = I2CHost.Query(DeviceAddress, PS200CommandHelpers.BuildWritePacket(command), ResponseDataBytes);
        if (query.Failure)
        {
            _logger.Error(_loggerHeader + $"Failed to query command {command}.");
            return new Result<int>(query.Exception!);
        }

        // A short reply is refused here, because ReadInt32BigEndian throws on fewer than 4 bytes;
        // bytes past the fourth are ignored.
        if (query.Data.Length < ResponseDataBytes)
        {
            return new Result<int>(new Exception(_loggerHeader + $"Expected {ResponseDataBytes} bytes for command {command}."));
        }

        // For example, bytes 00 00 30 39 give 12345.
        return BinaryPrimitives.ReadInt32BigEndian(query.Data);
    }
}
