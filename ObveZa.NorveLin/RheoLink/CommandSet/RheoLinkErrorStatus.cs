namespace ObveZa.NorveLin.RheoLink.CommandSet
{
    /// <summary>
    /// Error statuses for the RheoLink device.
    /// </summary>
    public enum RheoLinkErrorStatus : byte
    {
        NoError = 0x00,
        /// <summary>
        /// Nonzero codes rise in steps of 0x0B, from 0x2C up to 0x63.
        /// </summary>
        CrcError = 0x2C,
        DataIntegrityError = 0x37,
        ValvePositionError = 0x42,
        ValveConfigurationError = 0x4D,
        NonVolatileMemoryError = 0x58,
        ValveFailureError = 0x63,
    }
}
