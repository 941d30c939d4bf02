/*
 * Defines angular speed units by how many hertz one unit equals, for example 1/60 for RPM. The
 * step-based units carry NaN, so they have no conversion to the others.
 */
namespace ObveZa.UnitModels.MovementModels;

public class AngularSpeedUnits
{
    public static readonly AngularSpeedUnits Hz = new(1, "Hz");

    public static readonly AngularSpeedUnits RadiansPerSecond = new(1 / (2*Math.PI), "rad/s");
    public static readonly AngularSpeedUnits RPM = new(1 / 60d, "RPM");

    public static readonly AngularSpeedUnits FullStepsPerSecond = new(double.NaN, "Full Steps Per Second");
    public static readonly AngularSpeedUnits Internal = new(double.NaN, "Internal");
    
    public double HertzPerSecondConversionFactor { get; }
    public string Units { get; }

    public AngularSpeedUnits(double hertzConversionFactor, string units)
    {
        HertzPerSecondConversionFactor = hertzConversionFactor;
        Units = units;
    }
}
