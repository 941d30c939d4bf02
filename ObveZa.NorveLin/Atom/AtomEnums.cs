namespace ObveZa.NorveLin.Atom
{
    /// <summary>
    /// Sets the Standby Mode for the Atom devices
    /// </summary>
    public enum AtomStandbyMode
    {
        /// <summary>
        /// Drive pump when the device state is not operating or re-gazing
        /// </summary>
        Off = 0x00,

        /// <summary>
        /// Drive pump to 100 RPM when the device is off or faulted
        /// </summary>
        On = 0x01,
    }

    /// <summary>
    /// No member has value 0x02. Force100RPM is 0x03, the same value as ForceControlOption.RPM100,
    /// where 0x02 is MV100.
    /// </summary>
    public enum AtomForceOption
    {
        /// <summary>
        /// Normal operation, when the controller does not detect conditions for the device to be faulted.
        /// </summary>
        Off = 0x00,

        /// <summary>
        /// When the controller detects the device should be faulted, set all of the outputs to their error state.
        /// </summary>
        ErrorOutputOn = 0x01,

        /// <summary>
        /// Set the motor speed to 100RPM for the device.
        /// </summary>
        Force100RPM = 0x03,
    }
}
