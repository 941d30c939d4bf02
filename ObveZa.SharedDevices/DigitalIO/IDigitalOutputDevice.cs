using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.DigitalIO;

/// <summary>
/// Provides core access to writing digital output device signals/states.
/// </summary>
public interface IDigitalOutputDevice : IHostDevice
{
    /// <summary>
    /// Sends a digital output state to calling physical device.
    /// </summary>
    /// <param name="signalName">The name of the output signal</param>
    /// <param name="digitalState">The digital state to send to device.</param>
    Result SetDigitalOutput(string signalName, DigitalState digitalState);
}
