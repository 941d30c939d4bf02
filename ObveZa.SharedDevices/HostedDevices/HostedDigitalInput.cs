using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.DigitalIO;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.HostedDevices;

/// <summary>
/// Digital input hosted by a device.
/// </summary>
public class HostedDigitalInput : HostedHardware<IDigitalInputDevice>
{
    /// <summary>
    /// C'tor using individual values for info
    /// </summary>
    /// <param name="deviceName">The name of the digital input device.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <param name="hostSignalName">The host signal name.</param>
    public HostedDigitalInput(string deviceName, IDigitalInputDevice hostDevice, string hostSignalName)
        : base(deviceName, hostSignalName, hostDevice)
    {
    }

    /// <summary>
    /// C'tor using a hardware config object for some info
    /// </summary>
    /// <param name="hardwareConfig">Config object containing the name and signal name.</param>
    /// <param name="hostDevice">The host device.</param>
    public HostedDigitalInput(IHostedHardwareConfig hardwareConfig, IDigitalInputDevice hostDevice)
        : base(hardwareConfig, hostDevice)
    {
    }

    /// <summary>
    /// Attempts to get the current digital state from host device.
    /// </summary>
    /// <returns>
    /// Result of physical state.
    /// </returns>
    public Result<DigitalState> GetCurrentState()
    {
        // The host is asked by signal name, so SignalName must match a signal the host device
        // knows.
        var result = _hostDevice.GetDigitalInput(SignalName);
        if (result.Failure)
        {
            // The host's failed result goes back unchanged, which keeps its exception for the
            // caller. Status is set to error first.
            var message = $"Failed to get current digital state for {Name}.";
            _logger.Error(result.Exception, message);
            Status = ErrorStatus;
            return result;
        }

        Status = OkStatus;
        DigitalState state = result.Data;
        _logger.Debug($"Current digital state for {Name} is {state}.");
        // The state converts implicitly to a successful Result<DigitalState>.
        return state;
    }
}
