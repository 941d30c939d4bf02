using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using System.Collections.Generic;

namespace ObveZa.SharedDevices.DigitalIO;

/// <summary>
/// Provides core access to device's digital input signals/states.
/// </summary>
public interface IDigitalInputDevice : IHostDevice
{
    /// <summary>
    /// Gets the available names for all digital input signals.
    /// </summary>
    IEnumerable<string> DigitalInputSignalNames { get; }

    /// <summary>
    /// Gets the current state of a digital input, by signal name.
    /// </summary>
    /// <returns>State.</returns>
    /// <remarks>
    /// It is recommended to lock on the calling side for proper thread safety.
    /// </remarks>
    Result<DigitalState> GetDigitalInput(string signalName);
}
