using System.Xml.Serialization;

namespace ObveZa.SharedDevices.Configs;

/// <summary>
/// Configuration info for an analog signal, such as a solenoid, valve, light, or sensor
/// </summary>
public interface IAnalogSignalConfig : ICalibratableConfig
{
    string SignalName { get; }
    /// <summary>
    /// Nullable values here mean the setting may be absent from configuration.
    /// </summary>
    int? Channel { get; }
    double? MaxVoltage { get; }
    double? MinVoltage { get; }
}
