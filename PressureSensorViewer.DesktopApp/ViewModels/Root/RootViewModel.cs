/*
 * Builds the application's object graph by hand: one messenger, settings object, device manager,
 * trace writer, collection service and plot helper are created here, and the same instances are
 * handed to the status bar and main view models so that they share state. Startup work runs when
 * the view appears, not during construction.
 */
using MvvmCross.ViewModels;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Services;

namespace PressureSensorViewer.DesktopApp.ViewModels.Root;

internal class RootViewModel : MvxViewModel
{

    private readonly ApplicationSettings _applicationSettings;
    private readonly DeviceManager _deviceManager;
    private readonly DataCollectionService _dataCollectionService;
    private readonly PlotHelperService _plotHelperService;
    private readonly TraceFileWriter _traceFileWriter;

    public ApplicationStatusBarViewModel ApplicationStatusBarViewModel { get; }
    public MainViewModel MainViewModel { get; }

    #region CONSTRUCTOR

    private readonly ApplicationMessengerService _messenger = new();

    public RootViewModel()
    {
        _applicationSettings = new ApplicationSettings();
        _deviceManager = new DeviceManager(_messenger);
        _traceFileWriter = new TraceFileWriter();
        // Created after its dependencies, since it takes the messenger, settings, device manager
        // and trace writer.
        _dataCollectionService = new DataCollectionService(_messenger,_applicationSettings, _deviceManager,_traceFileWriter);
        _plotHelperService = new PlotHelperService();
        ApplicationStatusBarViewModel = new ApplicationStatusBarViewModel(_messenger);
        MainViewModel = new MainViewModel(_messenger,_applicationSettings, _deviceManager,_traceFileWriter,_dataCollectionService,_plotHelperService);
    }

    public override void ViewAppeared()
    {
        // Startup begins only when the view reports appearing, so the window exists before device
        // work starts.
        MainViewModel.StartupAsync();
    }

    #endregion

}
