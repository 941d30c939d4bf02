namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// Represents the pressure units supported by a PS145 device.
/// </summary>
public enum PS145PressureUnits
{
    /// <summary>
    /// Values are explicit; changing one changes which unit that code means.
    /// </summary>
    mbar = 0,
    PSI = 1,
    kPa = 2,
}
