/*
 * Describes one plotted series. Its number and name are fixed when it is built, while its color
 * and enabled flag can change later. A series starts disabled unless the constructor is told
 * otherwise.
 */
using System.Drawing;

namespace PressureSensorViewer.Core.Models.Plotting;

public class SeriesInfo
{
    public int PlotSeriesNumber { get; }
    public string SeriesName { get; }
    public bool Enabled { get; set; }
    public Color TraceColor { get; set; }

    public SeriesInfo(int plotSeriesNumber, string seriesName,
        Color traceColor, bool enabled = false)
    {
        this.PlotSeriesNumber = plotSeriesNumber;
        this.SeriesName = seriesName;
        this.TraceColor = traceColor;
        this.Enabled = enabled;
    }
}
