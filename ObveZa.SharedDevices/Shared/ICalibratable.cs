namespace ObveZa.SharedDevices.Shared;
/// <summary>
/// Calibratable sensor
/// </summary>
public interface ICalibratable
{
    /// <summary>
    /// The calibrated offset of the device
    /// </summary>
    double CalibratedOffset { get; }
    /// <summary>
    /// The calibrated slope of the device
    /// </summary>
    double CalibratedSlope { get; }
}
