// Stand-in for OxyPlot.WindowsForms (not served by the package registry here): the WinForms control that shows
// a PlotModel. This plain stand-in only holds the model; it renders nothing. On Windows, the real package
// (OxyPlot.WindowsForms 2.2.0) can replace this project with no change to the program's code.
using System.ComponentModel;
using System.Windows.Forms;

namespace OxyPlot.WindowsForms;

/// <summary>
/// A WinForms control holding a <see cref="PlotModel"/>.
/// </summary>
public class PlotView : Control
{
    /// <summary>The plot shown by the control.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public PlotModel? Model { get; set; }
}
