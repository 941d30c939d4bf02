using ObveZa.PressureMeterDevices;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

using NLog;

using PressureSensorViewer.Core.Services;

using Shared = ObveZa.SharedDevices.Shared;

namespace PressureSensorViewer.Core.Models.PressureSensorData;

/// <summary>
/// Represents a pressure sensor that is attached to Porc. It has additional properties to keep track of
/// communication time, sample time, latest pressure reading, and if it has selected data displayed on the 
/// session tab's plot, etc.
/// </summary>
public class TrackedPressureSensor
{
    /// <summary>
    /// NaN stands for "no reading", covering both an inactive sensor and a failed read. Every pass
    /// still gets an entry for every sensor.
    /// </summary>
    private const double DefaultInactiveValue = double.NaN;
    private static readonly PressureUnits DefaultPressureUnits = PressureUnits.PSI;

    public static readonly Pressure NaNPressure = new(DefaultInactiveValue, DefaultPressureUnits);

    private readonly ApplicationMessengerService _messenger;
    private readonly SampleRateTracker _sampleRateTracker = new();
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Pressure sensor that is attached to the CALBEDOR Host.
    /// </summary>
    public IPressureSensor PressureSensor { get; }
    public string SensorName => PressureSensor.Name;
    public string SerialNumber => PressureSensor.SerialNumber;
    public string PortName { get; }

    /// <summary>
    /// Latest pressure reading that has arrived onto PC software from the pressure sensor.
    /// The pressure sensor takes measurements autonomously; it sends the latest one any time a QUERY is received.
    /// For advanced implementations using Porc, the sensor could be queried at a slower or faster rate based
    /// the use's requirements.
    /// </summary>
    public Pressure LatestPressure { get; set; } = NaNPressure;
    /// <summary>
    /// Changes only through SetNewI2CAddress, and only after the device accepts the new address, so
    /// it keeps matching the device.
    /// </summary>
    public DeviceAddress I2CAddress { get; private set; }

    /// <summary>
    /// If the user has chosen to display the latest pressure reading from this sensor on the Session tab's plot.
    /// </summary>
    public bool IsActive { get; set; }

    public bool HasCommunicationError { get; set; }

    /// <summary>
    /// Time for one poll: Writing to I2C, waiting for sensor to sample pressure, and receiving one reading.
    /// </summary>
    public TimeSpan SamplePeriod => this._sampleRateTracker.SamplePeriod;

    /// <summary>
    /// Time to write command and receive reading on the I2C line. A fraction of overall sample period.
    /// </summary>
    public TimeSpan CommunicationTime => this._sampleRateTracker.CommunicationTime;

    public TrackedPressureSensor(ApplicationMessengerService messenger, IPressureSensor pressureSensor,
        DeviceAddress i2cAddress, string portName)
    {
        this._messenger = messenger;
        this.PressureSensor = pressureSensor;
        this.I2CAddress = i2cAddress;
        this.PortName = portName;
    }

    /// <summary>
    /// sampleTimestamp is taken when the reply arrives and roundTripStartTime just before the
    /// request.
    /// </summary>
    public void UpdateSampleRate(DateTime sampleTimestamp, DateTime roundTripStartTime)
    {
        this._sampleRateTracker.Update(sampleTimestamp, roundTripStartTime);
    }

    /// <summary>
    /// Both failure paths log the error and notify the user. A sensor that is not an
    /// IBusAddressedDevice fails without any bus traffic. On a failure I2CAddress keeps its old
    /// value.
    /// </summary>
    public Result SetNewI2CAddress(DeviceAddress i2cAddress)
    {
        if (this.PressureSensor is not IBusAddressedDevice i2CSensor)
        {
            var addressSetError = $"Failed to change device address for pressure sensor " +
                $"{this.PressureSensor.Name}, incorrect device type.";
            var invalidTypeException = new Exception(addressSetError);
            this._logger.Error(invalidTypeException);
            this._messenger.NotifyUserError(addressSetError);
            return new Result(invalidTypeException);
        }

        var changeResult = i2CSensor.SetDeviceAddress(i2cAddress);

        if (changeResult.Failure)
        {
            var addressSetError = $"Failed to change device address for pressure sensor " +
                $"{this.PressureSensor.Name}.";
            this._logger.Error(addressSetError);
            this._messenger.NotifyUserError(addressSetError);
            return changeResult;
        }

        this.I2CAddress = i2cAddress;
        return Result.Ok;
    }

    /// <summary>
    /// Uses the same type test as SetNewI2CAddress, so a true result means the change is at least
    /// attempted.
    /// </summary>
    public bool CanAddressChange()
    {
        return this.PressureSensor is IBusAddressedDevice;
    }
}
