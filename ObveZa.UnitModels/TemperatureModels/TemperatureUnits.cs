/*
 * Defines temperature units by a scale and an offset that map a value to Celsius as scale * (value
 * + offset), for example 5/9 and -32 for Fahrenheit. Each unit also carries a full name and a
 * short symbol for display.
 */
namespace ObveZa.UnitModels.TemperatureModels;

public class TemperatureUnits
{
    private const string DegreeSymbol = "°";
    
    public static readonly TemperatureUnits Celsius = new(1, 0, "Celsius", $"{DegreeSymbol}C");
    public static readonly TemperatureUnits Kelvin = new(1, -273.15, "Kelvin", $"K");
    
    public static readonly TemperatureUnits Fahrenheit = new(5.0/9.0, -32, "Fahrenheit", $"{DegreeSymbol}F");
    
    public double CelsiusConversionScale { get; }
    public double CelsiusConversionOffset { get; }
    public string Units { get; }
    public string Shorthand { get; }

    public TemperatureUnits(double celsiusConversionScale, double celsiusConversionOffset, string units, string shorthand)
    {
        CelsiusConversionScale = celsiusConversionScale;
        CelsiusConversionOffset = celsiusConversionOffset;
        Units = units;
        Shorthand = shorthand;
    }

    public override string ToString() => Units;
}
