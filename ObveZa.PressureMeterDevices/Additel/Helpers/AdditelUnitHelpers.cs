using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.PressureMeterDevices.Additel.Helpers;

/// <summary>
/// Provides helper methods for converting pressure units to the syntax supported by Additel.
/// </summary>
public static class AdditelUnitHelpers
{
    private static readonly string PSI = "PSI";
    private static readonly string Millibar = "MBAR";
    private static readonly string Bar = "BAR";
    private static readonly string InchesWater = "INH2O";
    private static readonly string InchesMercury = "INHG";
    /// <summary>
    /// "HG" is the device's shorthand for mmHg, and the reverse map resolves it back to mmHg, so it
    /// must not be reused for any other unit.
    /// </summary>
    private static readonly string MillimetersMercury = "HG";
    private static readonly string KiloPascals = "KPA";
    private static readonly string MegaPascals = "MPA";

    /// <summary>
    /// The two maps must stay exact inverses. A unit added here needs its shorthand in the reverse
    /// map too, and shorthands must be distinct, or the reverse map's initializer throws on the
    /// duplicate key when the class loads.
    /// </summary>
    private static Dictionary<PressureUnits, string> _deviceShorthandFromUnit = new()
    {
        { PressureUnits.PSI, PSI },
        { PressureUnits.mbar, Millibar },
        { PressureUnits.bar, Bar },
        { PressureUnits.inH2O, InchesWater },
        { PressureUnits.inHg, InchesMercury },
        { PressureUnits.mmHg, MillimetersMercury },
        { PressureUnits.kPa, KiloPascals },
        { PressureUnits.MPa, MegaPascals },
    };

    // ReSharper disable once StringLiteralTypo
    private static Dictionary<string, PressureUnits> _unitFromDeviceShorthand = new()
    {
        { PSI, PressureUnits.PSI },
        { Millibar, PressureUnits.mbar },
        { Bar, PressureUnits.bar },
        { InchesWater, PressureUnits.inH2O },
        { InchesMercury, PressureUnits.inHg },
        { MillimetersMercury, PressureUnits.mmHg },
        { KiloPascals, PressureUnits.kPa },
        { MegaPascals, PressureUnits.MPa },
    };

    /// <summary>
    /// Gets the shorthand representation of the specified pressure units.
    /// </summary>
    /// <param name="units">The pressure units to get the shorthand for.</param>
    /// <returns>A result containing the shorthand representation of the pressure units.</returns>
    public static Result<string> GetPressureUnitsShorthand(PressureUnits units)
    {
        // TryGetValue leaves shorthand null on a miss, so the null check is the miss test. Any
        // PressureUnits value outside these eight gives a failed result rather than an exception.
        _deviceShorthandFromUnit.TryGetValue(units, out string? shorthand);
        if (shorthand == null)
        {
            string error = $"Unit '{units}' is not supported.";
            return new Result<string>(new ArgumentException(error, nameof(units)));
        }

        return shorthand;
    }

    /// <summary>
    /// Gets the pressure units based on the given Additel device shorthand.
    /// </summary>
    /// <param name="shorthand">The Additel device shorthand.</param>
    /// <returns>A result containing the pressure units.</returns>
    public static Result<PressureUnits> GetPressureUnits(string shorthand)
    {
        // Blank input is rejected first, so a null shorthand never reaches TryGetValue, which
        // would throw on a null key.
        if (string.IsNullOrWhiteSpace(shorthand))
        {
            string error = "Device shorthand is blank, cannot get units.";
            return new Result<PressureUnits>(new ArgumentException(error, nameof(shorthand)));
        }

        // The lookup uses the default ordinal, case-sensitive comparer with no trimming, so "psi"
        // or " PSI" is reported as unsupported.
        bool wasFound = _unitFromDeviceShorthand.TryGetValue(shorthand, out PressureUnits units);
        if (!wasFound)
        {
            string error = $"Unit shorthand '{shorthand}' is not supported.";
            return new Result<PressureUnits>(new ArgumentException(error, nameof(shorthand)));
        }

        return units;
    }
}
