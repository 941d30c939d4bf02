using ObveZa.SharedDevices.AnalogIO;
using ObveZa.SharedDevices.Configs;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.HostedDevices;

/// <summary>
/// Analog input hosted by a device.
/// </summary>
public class HostedAnalogInput : HostedHardware<IAnalogInputDevice>
{
    /// <summary>
    /// C'tor using individual values for info
    /// </summary>
    /// <param name="deviceName">The name of the analog input device.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <param name="hostSignalName">The host signal name.</param>
    public HostedAnalogInput(string deviceName, IAnalogInputDevice hostDevice, string hostSignalName)
        : base(deviceName, hostSignalName, hostDevice)
    {
    }

    /// <summary>
    /// C'tor using a hardware config object for some info
    /// </summary>
    /// <param name="hardwareConfig">Config object containing the name and signal name.</param>
    /// <param name="hostDevice">The host device.</param>
    public HostedAnalogInput(IHostedHardwareConfig hardwareConfig, IAnalogInputDevice hostDevice)
        : base(hardwareConfig, hostDevice)
    {
    }

    /// <summary>
    /// Attempts to get the current analog input voltage from host device.
    /// </summary>
    /// <returns>
    /// Result of physical voltage.
    /// </returns>
    public Result<Voltage> GetVoltage()
    {
        // The host is asked by signal name, so SignalName must match a signal the host device
        // knows.
        var result = _hostDevice.GetAnalogInput(SignalName);
        if (result.Failure)
        {
            // The host's failed result is returned unchanged, so the caller still gets the host's
            // exception. Status is set to error before returning.
            var message = $"Failed to get analog voltage for {Name}.";
            _logger.Error(result.Exception, message);
            Status = ErrorStatus;
            return result;
        }

        Status = OkStatus;
        Voltage voltage = result.Data;
        _logger.Debug($"Analog voltage for {Name} is {voltage}.");
        // The Voltage converts implicitly to a successful Result<Voltage>.
        return voltage;
    }
}
