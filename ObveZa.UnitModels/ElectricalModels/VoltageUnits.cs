/*
 * Defines voltage units as a scale factor in volts per unit plus a display label. Voltage converts
 * between units through these factors and prints the label after the value.
 */
namespace ObveZa.UnitModels.ElectricalModels;

public class VoltageUnits
{
    public static readonly VoltageUnits nV = new (1E-9, "nV");
    public static readonly VoltageUnits uV = new (1E-6, "uV");
    public static readonly VoltageUnits mV = new (1E-3, "mV");
    public static readonly VoltageUnits V = new (1, "V");
    public static readonly VoltageUnits kV = new (1E3, "kV");

    public double ScaleFactor { get; }
    public string Units { get; }

    /// <param name="scaleFactor">The factor to apply to the current unit to scale it.</param>
    public VoltageUnits(double scaleFactor, string units)
    {
        ScaleFactor = scaleFactor;
        Units = units;
    }
}
