namespace ObveZa.SharedDevices.DigitalIO;

/// <summary>
/// An abstraction of a device's bit in a given data byte (essentially a bit).
/// </summary>
public interface IDigitalSignal
{
    /// <summary>
    /// The 'friendly' name to refer to this signal by.
    /// </summary>
    /// <example>
    /// "Bowl Deaerator Solenoid", "System State Output Status", "System State Input"
    /// </example>
    string SignalName { get; }

    /// <summary>
    /// The bit offset of the signal.
    /// </summary>
    int Bit { get; }

    /// <summary>
    /// Whether on/off state representation is inverted from a logical standpoint.
    /// </summary>
    bool Inverted { get; }
}
