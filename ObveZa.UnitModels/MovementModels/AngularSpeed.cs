/*
 * Represents an angular speed as a value plus units whose factor converts to hertz. Conversion
 * multiplies by the source factor and divides by the target's, except when both units are the same
 * instance. Equality rounds in the left operand's units, and the multiply and divide operators
 * scale the value while keeping its units.
 */
namespace ObveZa.UnitModels.MovementModels;

using Helpers;

public class AngularSpeed
{
    private const int DefaultDisplayDecimalPlaces = 3;
    private const int DefaultCompareSignificantDigits = 3;
    
    public static readonly AngularSpeed Zero = new(0, AngularSpeedUnits.Hz);
    
    public double Speed { get; }
    public AngularSpeedUnits Units { get; }

    public AngularSpeed(double speed, AngularSpeedUnits units)
    {
        Speed = speed;
        Units = units;
    }

    // Helper Constructors
    public AngularSpeed(int speed, AngularSpeedUnits units)
        : this((double)speed, units) {}

    public AngularSpeed(long speed, AngularSpeedUnits units)
        : this((double)speed, units) { }

    public AngularSpeed(decimal speed, AngularSpeedUnits units)
        : this((double)speed, units) { }

    public override string ToString()
    {
        return ToString(Units);
    }

    public string ToString(AngularSpeedUnits speedUnits, int decimalPlaces = DefaultDisplayDecimalPlaces)
    {
        var valueInTargetUnits = GetValueForUnits(speedUnits);
        var formattedValue = valueInTargetUnits.ToString($"F{decimalPlaces}");
        return $"{formattedValue} {speedUnits.Units}";
    }

    public double GetValueForUnits(AngularSpeedUnits speedUnits)
    {
        // Units are compared by reference. This shortcut lets FullStepsPerSecond and Internal,
        // whose factors are NaN, return their raw value instead of NaN. Converting to or from
        // either of those units otherwise gives NaN.
        if (Units == speedUnits) return Speed;
        
        // For example, 120 RPM in Hz is 120 * (1/60) / 1 = 2.
        var convertedValue = Speed * Units.HertzPerSecondConversionFactor
                      / speedUnits.HertzPerSecondConversionFactor;

        return convertedValue;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj)) return true;
        
        return obj is AngularSpeed other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Equals rounds both values in either operand's units, so speeds in different units or
        // within the compare precision are equal: no hash finer than a constant keeps the hash contract.
        return 0;
    }

    public bool Equals(AngularSpeed? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        
        var otherValue = other.GetValueForUnits(Units);
        // A NaN from the conversion never rounds equal, so a speed in a step-based unit equals no
        // speed in another unit.
        return EqualityHelpers.CheckFloatingPointEquality(Speed, otherValue, significantDigits);
    }

    public static bool operator ==(AngularSpeed left, AngularSpeed right)
    {
        if (left is null) return right is null; // necessary to allow nulls

        return left.Equals(right, DefaultCompareSignificantDigits);
    }

    public static bool operator !=(AngularSpeed left, AngularSpeed right) 
    {
        // Mirrors ==, so a null left differs from any non-null right.
        if (left is null) return right is not null;
        return !left.Equals(right, DefaultCompareSignificantDigits);
    }

    public static AngularSpeed operator *(AngularSpeed speed, int scalar)
        => speed * (double)scalar;
    
    public static AngularSpeed operator *(AngularSpeed speed, double scalar)
    {
        var units = speed.Units;
        var currentSpeed = speed.Speed;

        // Only the number changes, so 2 Hz * 3 gives 6 Hz.
        var resultingSpeed = currentSpeed * scalar;
        return new AngularSpeed(resultingSpeed, units);
    }
    
    public static AngularSpeed operator /(AngularSpeed speed, int scalar)
        => speed / (double)scalar;
    
    public static AngularSpeed operator /(AngularSpeed speed, double scalar)
    {
        var units = speed.Units;
        var currentSpeed = speed.Speed;

        // Double division by zero gives infinity or NaN rather than throwing.
        var resultingSpeed = currentSpeed / scalar;
        return new AngularSpeed(resultingSpeed, units);
    }
}
