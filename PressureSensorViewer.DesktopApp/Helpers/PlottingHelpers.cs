using ObveZa.UnitModels.PressureModels;
using OxyPlot.Axes;

namespace PressureSensorViewer.DesktopApp.Helpers;

/// <summary>
/// Builds the axes of the pressure plot.
/// </summary>
public static class PlottingHelpers
{
    /// <summary>Position of the time axis.</summary>
    public const AxisPosition XAxisPosition = AxisPosition.Bottom;

    /// <summary>Position of the pressure axis.</summary>
    public const AxisPosition YAxisPosition = AxisPosition.Left;

    /// <summary>
    /// A new time axis, in seconds since the start of collection (an axis belongs to one plot model only).
    /// </summary>
    public static LinearAxis PressureXAxis => new() { Position = XAxisPosition, Title = "Time (s)" };

    /// <summary>
    /// A new pressure axis titled with <paramref name="pressureUnits"/>.
    /// </summary>
    public static LinearAxis BuildPressureYAxis(PressureUnits pressureUnits) =>
        new() { Position = YAxisPosition, Title = $"Pressure ({pressureUnits.Units})" };
}
