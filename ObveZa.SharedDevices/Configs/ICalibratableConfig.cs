namespace ObveZa.SharedDevices.Configs;
/// <summary>
/// Configuration info using a calibratable sensor
/// </summary>
public interface ICalibratableConfig
{
    /// <summary>
    /// The calibrated offset of the device
    /// </summary>
    double? CalibratedOffset { get; }
    /// <summary>
    /// The calibrated slope of the device
    /// </summary>
    double? CalibratedSlope { get; }
}
