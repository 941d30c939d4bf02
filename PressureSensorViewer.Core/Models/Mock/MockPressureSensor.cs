using ObveZa.PressureMeterDevices;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using NLog;

using System.Threading.Tasks;

using Shared = ObveZa.SharedDevices.Shared;

namespace PressureSensorViewer.Core.Models.Mock;

/// <summary>
/// This mock pressure sensor is a pressure sensor, but returns simulated values.
/// For true unit tests, use a mock.
/// 
/// For Julia code that is a more sophisticated example of customer applications,
/// use this mock.
/// </summary>
public class MockPressureSensor : BaseDevice, IPressureSensor
{
    private readonly double _offset;

    public CALBEDORDongle I2CHost { get; private set; }

    public string Status => "Connected";
    public string SerialNumber => "Mocked serial";
    public DeviceAddress DeviceAddress { get; private set; }
    public bool IsConnected => true;
    /// <summary>
    /// Status and IsConnected are constant, but the connection info comes from the host.
    /// </summary>
    public string ConnectionInfo => I2CHost.ConnectionInfo;

    public DeviceAddress MinimumI2CAddress => (DeviceAddress) 1;
    public DeviceAddress MaximumI2CAddress => (DeviceAddress) 127;

    private readonly Random _random = new();
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public MockPressureSensor(string deviceName, CALBEDORDongle i2cHost, int deviceAddress, double offset) :
        base(deviceName)
    {
        this.I2CHost = i2cHost;
        this.DeviceAddress = (DeviceAddress) deviceAddress;
        this._offset = offset;
    }

    public Result Connect()
    {
        return this.I2CHost.Connect();
    }

    public Task<Result> ConnectAsync()
    {
        return this.I2CHost.ConnectAsync();
    }

    /// <summary>
    /// Reports success without closing the I2C host.
    /// </summary>
    public Result Close()
    {
        return Result.Ok;
    }

    /// <summary>
    /// Makes a read query and generates a random pressure value to simulate the hardware.
    /// </summary>
    /// <returns></returns>
    public Result<Pressure> GetPressure()
    {
        // The text below demos how to communicate with the pressure sensor using the underlying I2C Host
        // Read a pressure value from the pressure sensor
        var pressureQuery = new byte[] { 1 };
        var randomBytesExpected = 4; // sensors respond with 4 bytes when they are being read
        // The query reply is discarded. The call only exercises the I2C host, and the returned
        // value comes from the generator.
        this.I2CHost.Query(this.DeviceAddress, pressureQuery, randomBytesExpected);

        var randomPressure = this.GenerateRandomPressure();
        return randomPressure;
    }

    public Result<string> GetSerialNumber()
    {
        return this.SerialNumber;
    }

    private Pressure GenerateRandomPressure()
    {
        // NextDouble is in [0, 1), so readings fall in [84 + offset, 96 + offset) PSI. For
        // example, an offset of 2 gives 86 up to just under 98.
        return new Pressure(this._random.NextDouble() * 12 + 84 + this._offset, PressureUnits.PSI);
    }

    public Result SetDeviceAddress(DeviceAddress newDeviceAddress)
    {
        // The accepted range is 1 to 124 inclusive, because the top three addresses below 127 are
        // refused.
        if ((byte) newDeviceAddress < (byte) MinimumI2CAddress ||
            (byte) newDeviceAddress > (byte) MaximumI2CAddress - 3) // Leave a few isolated addresses at the top
        {
            var addressSetError = new Exception(_loggerHeader + "Cannot set device address.");
            this._logger.Error(addressSetError);
            return new Result(addressSetError);
        }

        // Only the stored address changes. Nothing is sent to the host.
        DeviceAddress = newDeviceAddress;
        return Result.Ok;
    }

    public Result<string> GetInternalSerialNumber()
    {
        return this.SerialNumber;
    }
}
