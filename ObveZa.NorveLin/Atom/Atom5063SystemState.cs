namespace ObveZa.NorveLin.Atom
{
    /// <summary>
    /// Represents the operating states of the Atom 5063 device.
    /// </summary>
    public enum Atom5063SystemState
    {
        Off = 0,
        PumpDown = 1,
        /// <summary>
        /// No member has value 2, so casting a raw 2 gives an undefined state.
        /// </summary>
        AtSetpoint = 3,
        HighPressure = 4,
        Fault = 5,
    }
}
