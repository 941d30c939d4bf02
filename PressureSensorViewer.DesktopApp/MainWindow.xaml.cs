using System.Windows;
using PressureSensorViewer.DesktopApp.ViewModels.Root;

namespace PressureSensorViewer.DesktopApp;

/// <summary>
/// The main window: its view model is the composition root, created on the UI thread so that messages sent from
/// other threads reach the views on it; the hardware scan starts once the window is shown.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        var rootViewModel = new RootViewModel();
        DataContext = rootViewModel;
        // ContentRendered fires after the window first draws, so the scan doesn't hold up its
        // appearance.
        ContentRendered += (_, _) => rootViewModel.ViewAppeared();
    }
}
