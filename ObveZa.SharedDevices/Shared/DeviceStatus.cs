namespace ObveZa.SharedDevices.Shared;
/// <summary>
/// Constant values of device statuses.
/// </summary>
public static class DeviceStatus
{
    /// <summary>
    /// Constant value of device status.
    /// </summary>
    public const string NotConnected = "Not Connected";
    /// <summary>
    /// Constant value of device status.
    /// </summary>
    public const string Initializing = "Initializing";
    /// <summary>
    /// Constant value of device status.
    /// </summary>
    public const string Ready = "Ready";
}
