/*
 * Represents a temperature as a value plus units that carry a scale and an offset to Celsius, and
 * converts every value through Celsius. Equality rounds to two decimal places in the left
 * operand's units. Ordering and arithmetic express the right operand in the left operand's units
 * first, and + and - return the left operand's units.
 */
namespace ObveZa.UnitModels.TemperatureModels;

using Helpers;

public class Temperature
{
    private const int DefaultDisplayDecimalPlaces = 2;
    private const int DefaultCompareSignificantDigits = 2;

    public double Value { get; }
    public TemperatureUnits Units { get; }
    
    // Helper Constructors
    public Temperature(double value, TemperatureUnits units)
    {
        Value = value;
        Units = units;
    }

    public Temperature(int value, TemperatureUnits units)
        : this((double)value, units) { }

    public Temperature(long value, TemperatureUnits units)
        : this((double)value, units) { }

    public Temperature(decimal value, TemperatureUnits units)
        : this((double)value, units) { }

    public override string ToString()
    {
        return ToString(Units);
    }

    public override bool Equals(object? obj)
    {
        return obj is Temperature other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Equals rounds both values in either operand's units, so temperatures in different units or
        // within the compare precision are equal: no hash finer than a constant keeps the hash contract.
        return 0;
    }

    public bool Equals(Temperature? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        // The conversion includes the offset, so 300 K and 26.85 °C are equal.
        var otherValue = other.GetValueForUnits(Units);
        return EqualityHelpers.CheckFloatingPointEquality(Value, otherValue, significantDigits);
    }

    /// <summary>
    /// A null left operand equals only a null right.
    /// </summary>
    public static bool operator ==(Temperature? left, Temperature? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(Temperature? left, Temperature? right) => !(left == right);
    
    public static bool operator <(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue < rightValue;
    }
    
    public static bool operator <=(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        // The test is raw less-than or two-decimal equality, so 20.004 and 20.001 in the same
        // units satisfy <= both ways.
        return leftValue < rightValue || left == right;
    }
    
    public static bool operator >(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue;
    }
    
    public static bool operator >=(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue || left == right;
    }
    
    public static Temperature operator +(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        // The right value is converted as an absolute temperature, offset included. So 10 °C +
        // 283.15 K gives 20 °C, while 10 °C + 10 K gives about -253.15 °C.
        var resultValue = leftValue + rightValue;
        return new Temperature(resultValue, left.Units);
    }

    public static Temperature operator -(Temperature left, Temperature right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        // Subtraction converts the same way, so 30 °C - 283.15 K gives 20 °C.
        var resultValue = leftValue - rightValue;
        return new Temperature(resultValue, left.Units);
    }
    
    public string ToString(TemperatureUnits temperatureUnits, int decimalPlaces = DefaultDisplayDecimalPlaces)
    {
        var valueInTargetUnits = GetValueForUnits(temperatureUnits);
        var formattedValue = valueInTargetUnits.ToString($"F{decimalPlaces}");

        // Prints the short symbol, not the full name that TemperatureUnits.Units and its ToString
        // give.
        return $"{formattedValue} {temperatureUnits.Shorthand}";
    }
    
    public double GetValueForUnits(TemperatureUnits temperatureUnits)
    {
        // Calculations are scale first, then offset.
        // v_converted = s_1 * (v + o_1) / s_2 - o_2

        var celsiusValue = Units.CelsiusConversionScale * (Value + Units.CelsiusConversionOffset);

        // For example, 212 °F is 5/9 * (212 - 32) = 100 °C, and that in Kelvin is 100 / 1 -
        // (-273.15) = 373.15.
        var convertedValue = celsiusValue / temperatureUnits.CelsiusConversionScale 
                             - temperatureUnits.CelsiusConversionOffset;

        return convertedValue;
    }
    
    // Shorthand conversions
    
    public double InCelsius() => GetValueForUnits(TemperatureUnits.Celsius);
    public double InFahrenheit() => GetValueForUnits(TemperatureUnits.Fahrenheit);
    public double InKelvin() => GetValueForUnits(TemperatureUnits.Kelvin);
}
