namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Represents the parameters which can be controlled on the DGU16A board.
    /// </summary>
    public enum OperatingParameter
    {
        /// <summary>
        /// Sets the degasser to a known precalibrated RPM value.
        /// </summary>
        SetControl = 0x00,

        /// <summary>
        /// Sets the degasser to run at a specified RPM setting ignoring all pressure sensors.
        /// This feature is useful for troubleshooting the device to force it into mores states.
        /// </summary>
        ForceControl = 0x01,
    }
}
