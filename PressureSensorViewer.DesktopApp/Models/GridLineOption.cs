/*
 * Defines a fixed set of grid-line presets, each pairing a display name with OxyPlot line styles
 * for major and minor grid lines, and gathers them into one list to choose from.
 */
using OxyPlot;

namespace PressureSensorViewer.DesktopApp.Models;

public class GridLineOption
{
    public string DisplayName { get; }
    public LineStyle MajorGridLineStyle { get; }
    public LineStyle MinorGridLineStyle { get; }

    public GridLineOption(
        string displayName,
        LineStyle majorGridLineStyle,
        LineStyle minorGridLineStyle)
    {
        DisplayName = displayName;
        MajorGridLineStyle = majorGridLineStyle;
        MinorGridLineStyle = minorGridLineStyle;
    }
    
    public static readonly GridLineOption NoGridLines = new("None", LineStyle.None, LineStyle.None);
    public static readonly GridLineOption MajorGridLinesOnly = new("Major", LineStyle.Solid, LineStyle.None);
    /// <summary>
    /// The preset named "Minor" keeps solid major lines and adds dashed minor lines.
    /// </summary>
    public static readonly GridLineOption AllGridLines = new("Minor", LineStyle.Solid, LineStyle.Dash);

    public static readonly List<GridLineOption> AllOptions =
    [
        NoGridLines,
        MajorGridLinesOnly,
        AllGridLines
    ];
}
