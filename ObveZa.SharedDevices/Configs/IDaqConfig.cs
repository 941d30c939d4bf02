using ObveZa.SharedDevices.Configs;
using System.Collections.Generic;

namespace ObveZa.SharedDevices.Configs
{
    /// <summary>
    /// Configuration info for a data acquisition device (DAQ)
    /// </summary>
    public interface IDaqConfig : IDeviceConfig
    {
        /// <summary>
        /// Analog input configuration
        /// </summary>
        IEnumerable<IAnalogSignalConfig> AnalogInputs { get; }

        /// <summary>
        /// Analog output configuration
        /// </summary>
        IEnumerable<IAnalogSignalConfig> AnalogOutputs { get; }

        /// <summary>
        /// Digital input configuration
        /// </summary>
        IEnumerable<IDigitalSignalConfig> DigitalInputs { get; }

        /// <summary>
        /// Digital output configuration
        /// </summary>
        IEnumerable<IDigitalSignalConfig> DigitalOutputs { get; }
    }
}
