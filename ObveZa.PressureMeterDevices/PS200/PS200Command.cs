namespace ObveZa.PressureMeterDevices.PS200;

/// <summary>
/// Represents the command protocol for the PS200 device.
/// </summary>
/// <remarks>
/// Based of the document <c>PS200 Host Communication.pdf</c>
/// </remarks>
public static class PS200Command
{
    /// <summary>
    /// Value is used as a command value in a PS200Instructions.
    /// Sets the <see cref="PS200Device.IsConnected"/> and mode without returning any values.
    /// </summary>
    public const byte EnterPressureReadingMode = 0;

    /// <summary>
    /// Reads the device's <see cref="PS200Device.SerialNumber"/> - <see cref="PS200Device.InternalSerialNumber"/>
    /// </summary>
    public const byte GetSerialNumber = 1;

    /// <summary>
    /// Used to reset the I2C address of the device.
    /// </summary>
    public const byte SetI2CAddress = 2;

    /// <summary>
    /// Gets the firmware version.
    /// </summary>
    public const byte GetFirmwareVersion = 4;
}
