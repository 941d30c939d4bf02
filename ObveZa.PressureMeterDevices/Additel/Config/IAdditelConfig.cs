using ObveZa.SharedDevices.Configs;

namespace ObveZa.PressureMeterDevices.Additel.Config;

/// <summary>
/// Represents the configuration interface for an Additel device.
/// </summary>
public interface IAdditelConfig : IDeviceConfig
{
    /// <summary>
    /// Both settings are nullable, so callers must handle an absent value.
    /// </summary>
    int? SamplesPerSecond { get; }
    string? PressureUnits { get; }
}
