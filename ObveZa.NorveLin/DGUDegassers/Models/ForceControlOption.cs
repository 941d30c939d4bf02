namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// An enum defining the control options of DGU16A board.
    /// </summary>
    public enum ForceControlOption
    {
        /// <summary>
        /// Normal operation, when the control is not in a fault state.
        /// </summary>
        Off = 0x00,

        /// <summary>
        /// When the control is in a fault state, alarms should be activated, and all switched outputs should be forced off.
        /// </summary>
        Alarm = 0x01,

        /// <summary>
        /// When the control is in a fault state, the DAC is set to the value stored in VDAC_offset.
        /// Alarms should be activated, and all switched outputs should be forced off.The DAC must be
        /// written using the P1.1 and 'S' commands.The VDAC_offset value is determined using the Set
        /// Vac_dac (command 49) command and writing it to EEPROM using the Save command.
        /// </summary>
        MV100 = 0x02,

        /// <summary>
        /// When the control is in a fault state, the motor should be set to 100RPM, alarms should be
        /// activated, and all switched outputs should be forced off.
        /// </summary>
        RPM100 = 0x03,
    }
}
