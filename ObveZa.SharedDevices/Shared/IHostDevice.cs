using System.Collections.Generic;

namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Represents a device that acts as a host, providing available signal names.
/// </summary>
public interface IHostDevice : IConnectedDevice
{
    /// <summary>
    /// Gets the collection of available signal names.
    /// </summary>
    IEnumerable<string> SignalNames { get; }
}
