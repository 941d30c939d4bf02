namespace ObveZa.NorveLin.Atom
{
    /// <summary>
    /// Represents the operating states of the Atom 5065 device.
    /// </summary>
    public enum Atom5065SystemState
    {
        Off = 0,
        LowPressure = 1,
        /// <summary>
        /// Here AtSetpoint is 2 and HighPressure is 3, unlike Atom5063SystemState, so raw values
        /// cannot be shared between the two enums.
        /// </summary>
        AtSetpoint = 2,
        HighPressure = 3,
        VeryHighPressure = 4,
        Fault = 5,
    }
}
