namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// Represents the status reported by a PS145 device.
/// </summary>
public enum PS145DeviceStatus
{
    /// <summary>
    /// The device reports no error.
    /// </summary>
    NoError = 0,

    /// <summary>
    /// The device reports an error.
    /// </summary>
    DeviceError = 1,
}
