namespace ObveZa.SerialDeviceModels.Shared;

/// <summary>
/// Enumeration for supported device bus comms types
/// </summary>
public enum SerialProtocolType 
{ 
    /// <summary>
    /// Values are implicit: I2C is 0 and the default, UART is 1.
    /// </summary>
    I2C,
    UART 
}
