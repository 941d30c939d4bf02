/*
 * Represents a pressure as a value plus units whose factor is in millibar, and converts between
 * units by passing through millibar. Equality rounds both values to three decimal places in the
 * left operand's units. Ordering and arithmetic express the right operand in the left operand's
 * units first, and + and - return the left operand's units.
 */
namespace ObveZa.UnitModels.PressureModels;
using Helpers;

/// <summary>
/// Class representing pressure.
/// </summary>
public class Pressure
{
    private const int DefaultDisplayDecimalPlaces = 3;
    private const int DefaultCompareSignificantDigits = 3;

    public double Value { get; }

    public PressureUnits Units { get; }

    public Pressure(double value, PressureUnits units)
    {
        Value = value;
        Units = units;
    }

    // Helper constructors for common types
    public Pressure(int value, PressureUnits units)
        : this((double)value, units) { }

    public Pressure(long value, PressureUnits units)
        : this((double)value, units) { }

    /// <summary>
    /// The decimal is converted to double, so digits beyond double precision are lost.
    /// </summary>
    public Pressure(decimal value, PressureUnits units)
        : this((double)value, units) { }

    public override string ToString()
    {
        return ToString(Units, DefaultDisplayDecimalPlaces);
    }

    public override bool Equals(object? obj)
    {
        return obj is Pressure other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Equals rounds both values in either operand's units, so pressures in different units or
        // within the compare precision are equal: no hash finer than a constant keeps the hash contract.
        return 0;
    }

    public bool Equals(Pressure? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        var otherValue = other.GetValueForUnits(Units);
        return EqualityHelpers.CheckFloatingPointEquality(Value, otherValue, significantDigits);
    }

    /// <summary>
    /// A null left operand equals only a null right, and equality uses the default three digits.
    /// </summary>
    public static bool operator ==(Pressure? left, Pressure? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(Pressure? left, Pressure? right) => !(left == right);

    public static bool operator <(Pressure left, Pressure right)
    {
        // Both operands must be non-null here and in the other ordering and arithmetic operators,
        // since a null operand throws NullReferenceException.
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue < rightValue;
    }
    
    public static bool operator <=(Pressure left, Pressure right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        // Values within the compare precision count as equal even when the raw less-than is false,
        // so 1.0004 bar <= 1.0001 bar is true.
        return leftValue < rightValue || left == right;
    }
    
    public static bool operator >(Pressure left, Pressure right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue;
    }
    
    public static bool operator >=(Pressure left, Pressure right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue || left == right;
    }
    
    public static Pressure operator +(Pressure left, Pressure right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        var resultValue = leftValue + rightValue;
        // For example, 1 bar + 100 mbar converts 100 mbar to 0.1 bar and gives 1.1 bar.
        return new Pressure(resultValue, left.Units);
    }

    public static Pressure operator -(Pressure left, Pressure right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        var resultValue = leftValue - rightValue;
        return new Pressure(resultValue, left.Units);
    }

    public string ToString(PressureUnits pressureUnits, int decimalPlaces = DefaultDisplayDecimalPlaces)
    {
        var valueInTargetUnits = GetValueForUnits(pressureUnits);
        var formattedValue = valueInTargetUnits.ToString($"F{decimalPlaces}");

        // The label comes from the target units, not the stored ones, so 1 bar printed in PSI
        // reads "14.504 PSI".
        return $"{formattedValue} {pressureUnits.Units}";
    }

    public double GetValueForUnits(PressureUnits pressureUnits)
    {
        // Factors are millibar per unit, so 1 bar in PSI is 1 * 1000 / 68.94757293, about 14.504.
        var convertedValue = Value 
                             * Units.MillibarConversionFactor 
                             / pressureUnits.MillibarConversionFactor;

        return convertedValue;
    }

    public double InPSI() => GetValueForUnits(PressureUnits.PSI);
    public double InMillibar() => GetValueForUnits(PressureUnits.mbar);
    public double InMillimetersOfMercury() => GetValueForUnits(PressureUnits.mmHg);
    public double InInchesOfWater() => GetValueForUnits(PressureUnits.inH2O);
    public double InKiloPascals() => GetValueForUnits(PressureUnits.kPa);
    public double InCentimetersOfWater() => GetValueForUnits(PressureUnits.cmH2O);
    public double InBar() => GetValueForUnits(PressureUnits.bar);
    public double InInchesOfMercury() => GetValueForUnits(PressureUnits.inHg);
    public double InAtmospheres() => GetValueForUnits(PressureUnits.atm);
    
}
