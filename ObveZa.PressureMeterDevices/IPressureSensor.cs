using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.PressureMeterDevices;

/// <summary>
/// Represents an IPressureSensor interface for interacting with pressure sensing devices.
/// </summary>
public interface IPressureSensor : IConnectedDevice
{
    /// <summary>
    /// Gets the serial number of the device.
    /// </summary>
    string SerialNumber { get; }

    /// <summary>
    /// Gets the serial number.
    /// </summary>
    /// <returns>The serial number.</returns>
    Result<string> GetSerialNumber();

    /// <summary>
    /// Gets the internal serial number.
    /// </summary>
    /// <returns>The internal serial number.</returns>
    Result<string> GetInternalSerialNumber();

    /// <summary>
    /// Gets the pressure.
    /// </summary>
    /// <returns>The pressure.</returns>
    Result<Pressure> GetPressure();
}
