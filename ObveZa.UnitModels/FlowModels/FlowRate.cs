namespace ObveZa.UnitModels.FlowModels;

/// <summary>
/// Class representing fluidic flow.
/// </summary>
public class FlowRate : FluidicRate
{
    public FlowRate(double rate) : base(rate) { }

    /// <summary>
    /// Lets a plain number be assigned directly, as in FlowRate f = 2.5.
    /// </summary>
    public static implicit operator FlowRate(double rate) => new (rate);
}
