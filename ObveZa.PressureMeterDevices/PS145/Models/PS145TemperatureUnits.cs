namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// Represents the temperature units supported by a PS145 device.
/// </summary>
public enum PS145TemperatureUnits
{
    /// <summary>
    /// Values are explicit; changing one changes which unit that code means.
    /// </summary>
    Celsius = 0,
    Fahrenheit = 1,
    Kelvin = 2,
}
