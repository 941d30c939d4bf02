namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Identifies the System State of the Degasser
    /// </summary>
    public enum DGUDegasserState
    {
        /// <summary>
        /// The degasser is not running.
        /// </summary>
        Off = 0,

        /// <summary>
        /// The degasser is operating in Vacuum mode and pressure is greater than 30 kPa.
        /// </summary>
        Pumpdown = 1,

        /// <summary>
        /// The degasser is operating in fixed speed mode and has not reached the mode setpoint.
        /// The degasser is has not reached setpoint pressure or is running outside the range set
        /// as ready in a closed-loop mode.
        /// </summary>
        BelowThreshold = 2,

        /// <summary>
        /// The degasser is operating in fixed speed mode and has reached the mode setpoint.
        /// The degasser is at target pressure setting or is within pressure range of "Ready" in a
        /// closed-loop mode.
        /// </summary>
        AtSetpoint = 3,

        /// <summary>
        /// The degasser has reached the threshold setpoint of pressure during starup in Vacuum mode.
        /// </summary>
        AboveThreshold = 4,

        /// <summary>
        /// A fault has been detected.
        /// </summary>
        Fault = 5,

        /// <summary>
        /// A fault has been detected in Pressure mode due to being unable to achieve the pressure setpoint.
        /// </summary>
        ClosedLoopFault = 6,
    }
}
