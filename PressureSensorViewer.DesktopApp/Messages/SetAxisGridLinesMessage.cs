/*
 * Carries a requested grid-line style for the plot axis at a given position.
 */
using OxyPlot.Axes;
using PressureSensorViewer.DesktopApp.Models;

namespace PressureSensorViewer.DesktopApp.Messages;

public record SetAxisGridLinesMessage(AxisPosition AxisPosition, GridLineOption GridLineOption);
