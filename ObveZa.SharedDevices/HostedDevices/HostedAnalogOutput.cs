using ObveZa.SharedDevices.AnalogIO;
using ObveZa.SharedDevices.Configs;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.HostedDevices;

/// <summary>
/// Analog output hosted by a device.
/// </summary>
public class HostedAnalogOutput : HostedHardware<IAnalogOutputDevice>
{
    /// <summary>
    /// Current setting, i.e. last set value.
    /// </summary>
    public Voltage VoltageSetting { get; protected set; } = null;

    /// <summary>
    /// C'tor using individual values for info
    /// </summary>
    /// <param name="deviceName">The name of the analog input device.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <param name="hostSignalName">The host signal name.</param>
    public HostedAnalogOutput(string deviceName, IAnalogOutputDevice hostDevice, string hostSignalName)
        : base(deviceName, hostSignalName, hostDevice)
    {
    }

    /// <summary>
    /// C'tor using a hardware config object for some info
    /// </summary>
    /// <param name="hardwareConfig">Config object containing the name and signal name.</param>
    /// <param name="hostDevice">The host device.</param>
    public HostedAnalogOutput(IHostedHardwareConfig hardwareConfig, IAnalogOutputDevice hostDevice)
        : base(hardwareConfig, hostDevice)
    {
    }

    /// <summary>
    /// Sets an analog voltage on host device.
    /// </summary>
    /// <param name="voltage">The voltage to output.</param>
    /// <returns></returns>
    public Result SetVoltage(Voltage voltage)
    {
        // VoltageSetting changes only after the host answers, so it never shows a value the host
        // has not accepted.
        var result = _hostDevice.SetAnalogOutput(SignalName, voltage);
        if (result.Failure)
        {
            // After a failed set the output level is unknown, so the last setting is cleared to
            // null instead of being kept.
            var message = $"Failed to set analog voltage for {Name}.";
            _logger.Error(result.Exception, message);
            Status = ErrorStatus;
            VoltageSetting = null;
            return result;
        }

        Status = OkStatus;
        _logger.Debug($"Analog voltage for {Name} set to {voltage}.");
        // The requested voltage is recorded as sent; no read-back confirms the level on the
        // hardware.
        VoltageSetting = voltage;
        return Result.Ok;
    }
}
