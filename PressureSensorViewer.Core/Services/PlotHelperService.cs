/*
 * Gives each plot series a color and records it under both its series number and its sensor name,
 * so callers can look it up either way and switch it on or off. Series start disabled, and
 * enabling or disabling a name that has no series does nothing.
 */
using System.Drawing;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.Plotting;

namespace PressureSensorViewer.Core.Services;

public class PlotHelperService
{
    private static readonly List<Color> PlotSeriesColors = new List<Color>
    {
        Color.Red,
        Color.Green,
        Color.Blue,
        Color.Gray,
        Color.Orange,
        Color.Purple,
        Color.LimeGreen,
        Color.Teal,
        Color.Black
    };

    /// <summary>
    /// Maps plot series number to its plot data.
    /// </summary>
    public Dictionary<int, SeriesInfo> SeriesInfoBySeriesNumber { get; } = new Dictionary<int, SeriesInfo>();

    /// <summary>
    /// Maps sensor name to its plot data.
    /// </summary>
    public Dictionary<string, SeriesInfo> SeriesInfoBySeriesName { get; } = new Dictionary<string, SeriesInfo>();
    
    public void EnableSensorSeries(string sensorName)
    {
        SeriesInfoBySeriesName.TryGetValue(sensorName, out SeriesInfo? seriesInfo);

        if (seriesInfo is null) return;
        
        seriesInfo.Enabled = true;
    }
    
    public void DisableSensorSeries(string sensorName)
    {
        SeriesInfoBySeriesName.TryGetValue(sensorName, out SeriesInfo? seriesInfo);

        if (seriesInfo is null) return;
        
        seriesInfo.Enabled = false;
    }

    public SeriesInfo CreateNewPlotSeries(int plotIndexNumber, string sensorName)
    {
        // Colors cycle through the nine-entry palette: series 0 is red, 9 is red again and 10 is
        // green. A negative number gives a negative remainder, which the list indexer rejects.
        var colorSelectionIndex = plotIndexNumber % PlotSeriesColors.Count;
        Color color = PlotSeriesColors[colorSelectionIndex];
        
        var seriesInfo = new SeriesInfo(plotIndexNumber, sensorName, color, false);

        // Reusing a number or name replaces that entry in its dictionary only.
        SeriesInfoBySeriesNumber[plotIndexNumber] = seriesInfo;

        SeriesInfoBySeriesName[sensorName] = seriesInfo;
        
        return seriesInfo;
    }
}
