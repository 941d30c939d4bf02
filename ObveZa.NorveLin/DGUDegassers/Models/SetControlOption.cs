namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Callable Options on the DGU16A
    /// </summary>
    public enum SetControlOption
    {
        /// <summary>
        /// Normal operation.
        /// </summary>
        Off = 0x00,

        /// <summary>
        /// The device will run at fixed speed, will not run closed loop.
        /// </summary>
        On = 0x01,
    }
}
