/*
 * Base for non-negative fluidic rates, stored as a bare number without units. Rates print with an
 * SCCM label and compare by rounding to three decimal places.
 */
namespace ObveZa.UnitModels.FlowModels;

using System;
using Helpers;


public abstract class FluidicRate
{
    private const int DefaultCompareSignificantDigits = 3;

    public double Rate { get; }

    public FluidicRate(double rate)
    {
        // Negative rates throw at construction, so every instance holds zero or more.
        if (rate < 0)
            throw new ArgumentOutOfRangeException("Fluidic rate cannot be negative.");
        Rate = rate;
    }

    public override string ToString()
    {
        return $"{Rate} SCCM";
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj)) return true;
        
        // Any two FluidicRate subclasses compare by rate alone, so a FlowRate and a LeakRate with
        // the same rate are equal.
        return obj is FluidicRate other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Equals rounds both rates to the compare precision, so rates that differ below it are equal:
        // no hash finer than a constant keeps the hash contract.
        return 0;
    }

    public bool Equals(FluidicRate? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        // Both rates are scaled by 10^digits and rounded, so 0.0004 and 0.0001 are equal at three
        // digits.
        return EqualityHelpers.CheckFloatingPointEquality(Rate, other.Rate, significantDigits);
    }

    public static bool operator ==(FluidicRate? left, FluidicRate? right) => left?.Equals(right, DefaultCompareSignificantDigits) ?? right is null;

    public static bool operator !=(FluidicRate? left, FluidicRate? right) => !(left == right);
    
    public static implicit operator double(FluidicRate flowRate) => flowRate.Rate;
    public static implicit operator decimal(FluidicRate flowRate) => (decimal)flowRate.Rate;
}
