namespace ObveZa.SharedDevices.Configs
{
    /// <summary>
    /// Configuration data for something that is hosted by some device.
    /// </summary>
    public interface IHostedHardwareConfig : IDeviceConfig
    {
        /// <summary>
        /// Host name of the device hosting the thing.
        /// Ex: "DAQ"
        /// </summary>
        string HostName { get; }

        /// <summary>
        /// Signal name on host device that this thing is representing.
        /// Ex: "EthernetSwitchPower"
        /// </summary>
        string HostSignalName { get; }
    }
}
