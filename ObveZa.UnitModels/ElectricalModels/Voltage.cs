/*
 * Represents a voltage as a value plus a unit whose scale factor is in volts, and converts between
 * units by passing through volts. Equality rounds both values in the left operand's units. The
 * ordering, arithmetic and equality operators express the right operand in the left operand's
 * units first, and + and - return the left operand's units.
 */
namespace ObveZa.UnitModels.ElectricalModels;

using Helpers;

public class Voltage
{
    private static readonly VoltageUnits DefaultUnits = VoltageUnits.V;
    /// <summary>
    /// Null units fall back to volts.
    /// </summary>
    public static readonly Voltage Zero = new(0, null);
    
    private const int DefaultDisplayDecimalPlaces = 3;
    private const int DefaultCompareSignificantDigits = 3;

    public double Value { get; }
    public VoltageUnits Units { get; }
    
    public Voltage(double value, VoltageUnits? units = null)
    {
        Value = value;
        Units = units ?? DefaultUnits;
    }

    public Voltage(int value, VoltageUnits? units = null)
        : this((double)value, units) { }
    
    public Voltage(float value, VoltageUnits? units = null)
        : this((double)value, units) { }
    
    public Voltage(long value, VoltageUnits? units = null)
        : this((double)value, units) { }

    public override string ToString()
    {
        return ToString(Units);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj)) return true;
        
        return obj is Voltage other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Equals rounds both values in either operand's units, so voltages in different units or
        // within the compare precision are equal: no hash finer than a constant keeps the hash contract.
        return 0;
    }

    public bool Equals(Voltage? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        
        // Precision applies in this voltage's units, so operand order matters. 1 V equals 1000.4
        // mV, because 1.0004 rounds to 1.000. But 1000.4 mV does not equal 1 V, because after
        // scaling the values are 1000400 and 1000000.
        var otherValue = other.GetValueForUnits(Units);
        return EqualityHelpers.CheckFloatingPointEquality(Value, otherValue, significantDigits);
    }

    public static bool operator==(Voltage? left, Voltage? right)
        => left?.Equals(right, DefaultCompareSignificantDigits) ?? right is null;

    public static bool operator !=(Voltage? left, Voltage? right)
        => !(left == right);

    /// <summary>
    /// Both conversions yield volts and drop the unit.
    /// </summary>
    public static implicit operator decimal(Voltage voltage) => (decimal)voltage.InVolts();
    public static implicit operator double(Voltage voltage) => voltage.InVolts();
    
    public static bool operator <(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue < rightValue;
    }
    
    public static bool operator <=(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        // The strict comparison uses raw values while the equality check rounds, so values within
        // the compare precision also count as less-or-equal.
        return leftValue < rightValue || left == right;
    }

    public static bool operator >(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue;
    }
    
    public static bool operator >=(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        return leftValue > rightValue || left == right;
    }
    
    public static Voltage operator +(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        var resultValue = leftValue + rightValue;
        // For example, 1 V + 500 mV converts 500 mV to 0.5 V and gives 1.5 V.
        return new Voltage(resultValue, left.Units);
    }

    public static Voltage operator -(Voltage left, Voltage right)
    {
        var leftValue = left.Value;
        var rightValue = right.GetValueForUnits(left.Units);
        var resultValue = leftValue - rightValue;
        return new Voltage(resultValue, left.Units);
    }
    
    
    public string ToString(VoltageUnits voltageUnits, int decimalPlaces = DefaultDisplayDecimalPlaces)
    {
        var valueInTargetUnits = GetValueForUnits(voltageUnits);
        // The F format fixes the number of decimal places and rounds as needed, so 1.23456 V
        // prints as "1.235 V" by default.
        var formattedValue = valueInTargetUnits.ToString($"F{decimalPlaces}");

        return $"{formattedValue} {voltageUnits.Units}";
    }

    public double GetValueForUnits(VoltageUnits voltageUnits)
    {
        // Scale factors are volts per unit, so 2 V in mV is 2 * 1 / 1E-3 = 2000.
        var convertedValue = Value 
                             * Units.ScaleFactor 
                             / voltageUnits.ScaleFactor;

        return convertedValue;
    }
    
    // Shorthand Conversion Methods
    
    public double InNanoVolts() => GetValueForUnits(VoltageUnits.nV);
    public double InMicroVolts() => GetValueForUnits(VoltageUnits.uV);
    public double InMilliVolts() => GetValueForUnits(VoltageUnits.mV);
    public double InVolts() => GetValueForUnits(VoltageUnits.V);
    public double InKiloVolts() => GetValueForUnits(VoltageUnits.kV);
}
