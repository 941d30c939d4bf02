namespace ObveZa.NorveLin.SVM
{
    using System.Collections.Generic;
    using ObveZa.SharedDevices.Configs;

    /// <summary>
    /// SVM conifg of device-specific settings.
    /// </summary>
    public interface ISVMConfig : IDeviceConfig
    {
        /// <summary>
        /// Gets the duty cycle defined for the device.
        /// </summary>
        public int? DutyCycle { get; }

        /// <summary>
        /// Gets the slam time defined for the device.
        /// </summary>
        public int? SlamTime { get; }

        /// <summary>
        /// Gets the SVM device's solenoids.
        /// </summary>
        public IEnumerable<SVMSolenoidConfig> Solenoids { get; }

        /// <summary>
        /// Gets the SVM device's analog inputs.
        /// </summary>
        public IEnumerable<IAnalogSignalConfig> AnalogInputs { get; }

        /// <summary>
        /// Gets the SVM device's analog outputs.
        /// </summary>
        public IEnumerable<IAnalogSignalConfig> AnalogOutputs { get; }
    }
}
