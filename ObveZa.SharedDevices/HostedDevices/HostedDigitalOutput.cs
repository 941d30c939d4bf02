using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.DigitalIO;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.HostedDevices;

/// <summary>
/// Digital output hosted by a device.
/// </summary>
public class HostedDigitalOutput : HostedHardware<IDigitalOutputDevice>
{
    /// <summary>
    /// Indicates whether the on/off state representation is inverted.
    /// </summary>
    public bool InvertedLogic { get; private set; }

    /// <summary>
    /// Current digital state, i.e. last set value.
    /// </summary>
    /// <remarks>Actual state could vary depending on actual hardware.</remarks>
    public DigitalState DigitalState { get; protected set; } = DigitalState.Unknown;

    /// <summary>
    /// C'tor using individual values for info
    /// </summary>
    /// <param name="deviceName">The name of the digital input device.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <param name="hostSignalName">The host signal name.</param>
    /// <param name="invertedLogic">Whether the signal logic is inverted (default: false).</param>
    public HostedDigitalOutput(string deviceName, IDigitalOutputDevice hostDevice,
        string hostSignalName, bool invertedLogic = false)
        : base(deviceName, hostSignalName, hostDevice)
    {
        // Polarity is fixed at construction and applied to every later SetDigitalState call.
        InvertedLogic = invertedLogic;
    }

    /// <summary>
    /// C'tor using a hardware config object for some info
    /// </summary>
    /// <param name="hardwareConfig">Config object containing the name and signal name.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <param name="invertedLogic">Whether the signal logic is inverted (default: false).</param>
    public HostedDigitalOutput(IHostedHardwareConfig hardwareConfig, IDigitalOutputDevice hostDevice,
        bool invertedLogic = false)
        : base(hardwareConfig, hostDevice)
    {
        InvertedLogic = invertedLogic;
    }

    /// <summary>
    /// Sets a digital state on host device.
    /// </summary>
    /// <param name="digitalState">The digital state to set.</param>
    /// <returns></returns>
    public Result SetDigitalState(DigitalState digitalState)
    {
        // Callers pass the logical state, and the host receives the polarity-adjusted physical
        // state. With inverted logic a logical on is sent as the opposite level.
        var physicalState = DigitalStateHelpers.GetDigitalStateForPolarity(digitalState, InvertedLogic);
        var result = _hostDevice.SetDigitalOutput(SignalName, physicalState);
        if (result.Failure)
        {
            var message = $"Failed to set digital output for {Name}.";
            _logger.Error(result.Exception, message);
            // After a failed set the output may be in either state, so the stored state becomes
            // Unknown.
            DigitalState = DigitalState.Unknown;
            Status = ErrorStatus;
            return result;
        }

        Status = OkStatus;
        _logger.Debug($"Digital state for {Name} set to {digitalState}.");
        // The stored state is the logical one the caller asked for, not the physical level sent.
        // Reading it back therefore needs no second inversion.
        DigitalState = digitalState;
        return Result.Ok;
    }
}
