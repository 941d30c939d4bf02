
namespace PressureSensorViewer.DesktopApp;

/// <summary>
/// The CALBEDOR Pressure Sensor Viewer; it opens <see cref="MainWindow"/>.
/// </summary>
public partial class App
{
}
