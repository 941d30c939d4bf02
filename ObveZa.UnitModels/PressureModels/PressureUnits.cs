/*
 * Defines pressure units by how many millibar one unit equals, for example 10 for kPa. Pressure
 * converts by multiplying by the source factor and dividing by the target's.
 */
namespace ObveZa.UnitModels.PressureModels;

public class PressureUnits
{
    public static readonly PressureUnits PSI = new(68.94757293, "PSI");
    public static readonly PressureUnits mbar = new(1d, "mbar");
    public static readonly PressureUnits mmHg = new(1.33322387415, "mmHg");
    public static readonly PressureUnits inH2O = new(2.4884, "inH2O");
    public static readonly PressureUnits kPa = new(10d, "kPa");
    public static readonly PressureUnits MPa = new(10000d, "MPa");
    public static readonly PressureUnits cmH2O = new(0.980665, "cmH2O");

    public static readonly PressureUnits bar = new(1000d, "bar");
    public static readonly PressureUnits inHg = new(33.8638866667, "inHg");
    public static readonly PressureUnits atm = new(1013.25, "atm");

    
    public double MillibarConversionFactor { get; }

    public string Units { get; }

    /// <summary>
    /// The decimal factor is converted to double at once, so both constructors store the same kind
    /// of factor.
    /// </summary>
    public PressureUnits(decimal millibarConversionFactor, string units)
    {
        MillibarConversionFactor = (double)millibarConversionFactor;
        Units = units;
    }

    public PressureUnits(double millibarConversionFactor, string units)
    {
        MillibarConversionFactor = millibarConversionFactor;
        Units = units;
    }

    public override string ToString() => Units;
}
