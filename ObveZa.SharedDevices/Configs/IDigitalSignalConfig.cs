using System.Xml.Serialization;

namespace ObveZa.SharedDevices.Configs
{
    /// <summary>
    /// Configuration for a type of digital signal
    /// </summary>
    public interface IDigitalSignalConfig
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
        int? Bit { get; }

        /// <summary>
        /// Whether on/off state representation is inverted from a logical standpoint.
        /// </summary>
        bool? Inverted { get; }

        /// <summary>
        /// Additional 'type' indication, either 'input' or 'output'.
        /// </summary>
        /// <remarks>
        /// Provided for distinction between signal type when sharing the same byte(s)
        /// data structure.
        /// </remarks>
        string SignalType { get; }
    }

}
