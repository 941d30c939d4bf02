namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// Represents the error codes that can be returned by a PS145 device.
/// </summary>
/// <remarks>
/// Taken from the <c>PS145_Host_Communications_Protocol.pdf</c> document.
/// </remarks>
public enum PS145ErrorCode
{
    /// <summary>
    /// This code value is used to represent that no error has occurred.
    /// </summary>
    NoError = 0,

    /// <summary>
    /// This indicates that the device failed to communicate with the pressure sensor or sensor did not respond.
    /// </summary>
    ErrorSensor = 13,

    /// <summary>
    /// Returned when the <see cref="PS145.Instructions.PS145ResetI2CAddressInstruction"/> failed because the PS145 failed to read the I2C bus.
    /// </summary>
    ErrorI2CAddressWrite = 17,

    /// <summary>
    /// Returned when the parameters given for a <see cref="PS145.Instructions.PS145ResetI2CAddressInstruction"/> are incorrect.
    /// This could be caused by incorrectly built/calculated values.
    /// </summary>
    ErrorI2CData = 18,

    /// <summary>
    /// Returned when the <see cref="PS145.Instructions.PS145ResetI2CAddressInstruction"/> failed because the PS145 failed to write the new I2C address.
    /// </summary>
    ErrorI2CAddressRead = 19,

    /// <summary>
    /// Returned when the <see cref="PS145.Instructions.PS145ResetI2CAddressInstruction"/> failed because the I2C bus is locked.
    /// </summary>
    ErrorI2CBusLocked = 25,
}
