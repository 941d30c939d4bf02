namespace ObveZa.UnitModels.FlowModels;

/// <summary>
/// Class representing leak rate, i.e. low fluidic flow rate over a period of time.
/// </summary>
public class LeakRate : FluidicRate
{
    public LeakRate(double rate) : base(rate) { }

    /// <summary>
    /// Lets a plain number be assigned directly, as in LeakRate r = 0.1.
    /// </summary>
    public static implicit operator LeakRate(double rate) => new (rate);
}
