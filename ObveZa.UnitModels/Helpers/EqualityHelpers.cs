/*
 * Compares doubles by scaling both by ten to the given power, rounding half away from zero and
 * testing the integers. At 3, for example, 2.0004 and 1.9996 both become 2000.
 */
namespace ObveZa.UnitModels.Helpers;

public static class EqualityHelpers
{
    public static bool CheckFloatingPointEquality(double left, double right, int significantDigits)
    {
        var valueOne = left * ComparisonScaleValue(significantDigits);
        var valueTwo = right * ComparisonScaleValue(significantDigits);

        var roundedOne = Math.Round(valueOne, 0, MidpointRounding.AwayFromZero);
        var roundedTwo = Math.Round(valueTwo, 0, MidpointRounding.AwayFromZero);

        return roundedOne == roundedTwo;
    }

    private static long ComparisonScaleValue(int significantDigits)
    {
        return (long)(Math.Pow(10, significantDigits));
    }
}
