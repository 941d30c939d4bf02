namespace ObveZa.UnitModels.FlowModels;

using System;
using Helpers;


public abstract class FluidicRate
{
    private const int DefaultCompareSignificantDigits = 3;

    public double Rate { get; }

    public FluidicRate(double rate)
    {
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
        if (this == obj) return true;
        if (obj is null) return false;
        
        return Equals((FluidicRate)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Rate);
    }

    public bool Equals(FluidicRate? other, int significantDigits = DefaultCompareSignificantDigits)
    {
        if (other is null) return false;
        return EqualityHelpers.CheckFloatingPointEquality(Rate, other.Rate, significantDigits);
    }

    public static bool operator ==(FluidicRate left, FluidicRate right) => left.Equals(right, DefaultCompareSignificantDigits);

    public static bool operator !=(FluidicRate left, FluidicRate right) => !left.Equals(right, DefaultCompareSignificantDigits);
    
    public static implicit operator double(FluidicRate flowRate) => flowRate.Rate;
    public static implicit operator decimal(FluidicRate flowRate) => (decimal)flowRate.Rate;
}
