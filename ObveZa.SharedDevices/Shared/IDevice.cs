namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Base definition of a device in the unit.
/// </summary>
public interface IDevice
{
    /// <summary>
    /// The name of the device.
    /// </summary>
    /// <remarks>
    /// Should be at least unique within other devices on unit.
    /// </remarks>
    string Name { get; }

    /// <summary>
    /// The status of the device.
    /// </summary>
    string Status { get; }
}
