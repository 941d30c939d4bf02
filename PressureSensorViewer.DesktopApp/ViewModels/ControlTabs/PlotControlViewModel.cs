/*
 * Drives the plot control tab: it turns the user's choice of pressure units, data retention,
 * sample period, filter size and axis grid lines into writes on the shared settings and collection
 * service, or into messenger messages, and it starts and stops data collection. Each bound setter
 * stores its value, pushes it on through an OnSelect or Update method, then raises change
 * notification. Starting collection may first open a trace file, either prompting for a name or
 * generating one, and aborts if that step fails. Messages about sensor activity and hardware
 * updates re-evaluate whether start and stop are allowed, and collection is stopped when no sensor
 * remains active.
 */
using ObveZa.SharedServices.Messenger;
using ObveZa.UnitModels.PressureModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using PressureSensorViewer.Core.Helpers;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.DataCollection;
using PressureSensorViewer.Core.Models.DataStoring;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.PressureSensorData;
using PressureSensorViewer.Core.Services;
using PressureSensorViewer.DesktopApp.Helpers;
using PressureSensorViewer.DesktopApp.Messages;
using PressureSensorViewer.DesktopApp.Models;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace PressureSensorViewer.DesktopApp.ViewModels.ControlTabs;

public class PlotControlViewModel : MvxViewModel
{

    #region CONSTANTS

    private static readonly Visibility ShowButton = Visibility.Visible;
    private static readonly Visibility HideButton = Visibility.Hidden;
    private static readonly GridLineOption DefaultGridLines = GridLineOption.NoGridLines;
    private const string MinimumPeriodDisplay = "Minimum";

    #endregion

    #region PROPERTIES - view bound

    /// <summary>
    /// The start and stop buttons are always opposites, both keyed off CanStopCollection; Hidden
    /// keeps the hidden button's layout space. The view only re-reads these when
    /// UpdateCollectionControlButtonVisibility raises change notices.
    /// </summary>
    public Visibility StartButtonVisibility => CanStopCollection() ? HideButton : ShowButton;
    public Visibility StopButtonVisibility => CanStopCollection() ? ShowButton : HideButton;

    /// <summary>
    /// Fixed set of units offered in the picker, shown in this order.
    /// </summary>
    public ObservableCollection<PressureUnits> PressureUnitsOptions { get; } = new()
        {
            PressureUnits.PSI, PressureUnits.mmHg, PressureUnits.kPa, PressureUnits.mbar, PressureUnits.atm,
            PressureUnits.bar, PressureUnits.cmH2O, PressureUnits.inH2O, PressureUnits.inHg, PressureUnits.MPa
        };

    private PressureUnits _selectedPressureUnits = ApplicationSettings.DefaultPressureUnits;
    /// <summary>
    /// No equality check, so assigning the same unit again still rewrites the plotting units and
    /// broadcasts PlottingUnitsChangedMessage.
    /// </summary>
    public PressureUnits SelectedPressureUnits
    {
        get => _selectedPressureUnits;
        set
        {
            _selectedPressureUnits = value;
            OnSelectPressureUnits();
            RaisePropertyChanged(nameof(SelectedPressureUnits));
        }
    }

    public ObservableCollection<DataRetentionOption> DataRetentionOptions { get; } =
        new(DataRetentionOption.AllOptions);

    /// <summary>
    /// The initializer only sets the field; SetDefaultOptions assigns through the property so the
    /// default also reaches the collection service.
    /// </summary>
    private DataRetentionOption _selectedDataRetentionOption = ApplicationSettings.DefaultDataRetentionOption;

    public DataRetentionOption SelectedDataRetentionOption
    {
        get => _selectedDataRetentionOption;
        set
        {
            _selectedDataRetentionOption = value;
            OnSelectDataRetention();
            RaisePropertyChanged(nameof(SelectedDataRetentionOption));
        }
    }

    public ObservableCollection<GridLineOption> GridLineOptions { get; } =
        new(GridLineOption.AllOptions);

    private GridLineOption _selectedXAxisGridLines = DefaultGridLines;

    public GridLineOption SelectedXAxisGridLines
    {
        get => _selectedXAxisGridLines;
        set
        {
            _selectedXAxisGridLines = value;
            OnSelectXAxisGridLines();
            RaisePropertyChanged(nameof(SelectedXAxisGridLines));
        }
    }

    private GridLineOption _selectedYAxisGridLines = DefaultGridLines;

    public GridLineOption SelectedYAxisGridLines
    {
        get => _selectedYAxisGridLines;
        set
        {
            _selectedYAxisGridLines = value;
            OnSelectYAxisGridLines();
            RaisePropertyChanged(nameof(SelectedYAxisGridLines));
        }
    }

    private double _samplePeriod;

    /// <summary>
    /// Period in milliseconds. Every set converts it to a TimeSpan and writes it to the collection
    /// service as the loop delay, then refreshes the display text.
    /// </summary>
    public double SamplePeriod
    {
        get => _samplePeriod;
        set
        {
            _samplePeriod = value;
            UpdateSamplePeriod();
            UpdateSamplePeriodDisplay();
            RaisePropertyChanged(nameof(SamplePeriod));
        }
    }

    private string _samplePeriodDisplay = string.Empty;

    public string SamplePeriodDisplay
    {
        get => _samplePeriodDisplay;
        set
        {
            // Skips notification when the text is unchanged, e.g. repeated sub-minimum periods
            // that all show Minimum.
            if (_samplePeriodDisplay == value) return;
            _samplePeriodDisplay = value;
            RaisePropertyChanged(nameof(SamplePeriodDisplay));
        }
    }

    private int _filterSampleSize = DataCollectionService.DefaultGroupFilterSamplesCount;

    public int FilterSampleSize
    {
        get => _filterSampleSize;
        set
        {
            _filterSampleSize = value;
            OnFilterSampleSizeChanged();
            RaisePropertyChanged(nameof(FilterSampleSize));
        }
    }

    #endregion

    #region COMMANDS

    public IMvxCommand StartCollectionCommand { get; }

    public IMvxCommand StopCollectionCommand { get; }

    /// <summary>
    /// Reset commands have no CanExecute predicate, so they are always enabled.
    /// </summary>
    public IMvxCommand ResetSamplePeriodCommand { get; private set; }

    public IMvxCommand ResetFilterSampleSizeCommand { get; private set; }

    #endregion

    #region CONSTRUCTOR

    private readonly ApplicationMessengerService _messenger;
    private readonly ApplicationSettings _applicationSettings;
    private readonly DeviceManager _deviceManager;
    private readonly DataCollectionService _dataCollectionService;
    private readonly TraceFileWriter _traceFileWriter;

    public PlotControlViewModel(ApplicationMessengerService messenger, ApplicationSettings applicationSettings, DeviceManager deviceManager, TraceFileWriter traceFileWriter, DataCollectionService dataCollectionService)
    {
        _messenger = messenger;
        _applicationSettings = applicationSettings;
        _deviceManager = deviceManager;
        _dataCollectionService = dataCollectionService;
        _traceFileWriter = traceFileWriter;

        StartCollectionCommand = new MvxCommand(OnStartCollection, CanStartCollection);
        StopCollectionCommand = new MvxCommand(OnStopCollection, CanStopCollection);
        ResetSamplePeriodCommand = new MvxCommand(OnResetSamplePeriod);
        ResetFilterSampleSizeCommand = new MvxCommand(OnResetFilterSampleSize);

        _messenger.Register<UpdateSensorActiveMessage>(this, m => OnUpdateSensorActiveMessage());
        _messenger.Register<UpdatingHardwareMessage>(this, m => UpdateCommandCanExecutes());
        _messenger.Register<HardwareUpdatedMessage>(this, m => UpdateCommandCanExecutes());

        // Must run after all services are assigned, because the property setters it uses call into
        // the messenger, settings and collection service.
        SetDefaultOptions();
    }


    /// <summary>
    /// Assigning through the properties rather than the fields pushes each default into settings
    /// and the collection service, and sends the initial grid-line messages to the plot.
    /// </summary>
    private void SetDefaultOptions()
    {
        // Set view bound default values
        SelectedPressureUnits = ApplicationSettings.DefaultPressureUnits;
        SelectedDataRetentionOption = ApplicationSettings.DefaultDataRetentionOption;
        ResetSamplePeriod();
        ResetFilterSamples();
        SelectedXAxisGridLines = DefaultGridLines;
        SelectedYAxisGridLines = DefaultGridLines;
    }

    private void ResetSamplePeriod()
    {
        SamplePeriod = DataCollectionService.DefaultDataCollectionLoopDelay.TotalMilliseconds;
    }

    private void UpdateSamplePeriod()
    {
        var samplePeriodTimeSpan = TimeSpan.FromMilliseconds(SamplePeriod);
        _dataCollectionService.DataCollectionLoopDelay = samplePeriodTimeSpan;
    }

    /// <summary>
    /// Any period at or below the default loop delay is shown as Minimum; larger values show the
    /// raw millisecond number. With a default of 100 ms, for example, 100 or 50 show Minimum and
    /// 250 shows 250.
    /// </summary>
    public void UpdateSamplePeriodDisplay()
    {
        if (_samplePeriod <= DataCollectionService.DefaultDataCollectionLoopDelay.TotalMilliseconds)
        {
            SamplePeriodDisplay = MinimumPeriodDisplay;
        }
        else
        {
            SamplePeriodDisplay = SamplePeriod.ToString();
        }
    }

    private void ResetFilterSamples()
    {
        FilterSampleSize = DataCollectionService.DefaultGroupFilterSamplesCount;
    }

    private void OnFilterSampleSizeChanged()
    {
        _dataCollectionService.FilterSampleSize = FilterSampleSize;
    }

    #endregion

    #region COMMANDS - implementation

    /// <summary>
    /// When saving to file, the trace must open first; a cancelled dialog or a failed trace returns
    /// before collection starts, leaving command state untouched. After starting, both commands and
    /// both button visibilities are refreshed because IsCollectingData has changed.
    /// </summary>
    private void OnStartCollection()
    {
        // Start file trace if in file saving mode 
        if (_applicationSettings.SavingToFile)
        {
            var traceStarted = StartFileTrace();
            if (!traceStarted)
            {
                return;
            }
        }

        _dataCollectionService.StartCollection();
        _messenger.SendApplicationStatusMessage("Data collection running");
        UpdateCommandCanExecutes();
        UpdateCollectionControlButtonVisibility();
    }

    /// <summary>
    /// Start needs at least one active sensor, no hardware update in progress, no collection
    /// already running and finished startup. With no sensors at all, Any is false, so start stays
    /// disabled.
    /// </summary>
    private bool CanStartCollection()
    {
        return _deviceManager.AllPressureSensors.Values
                   .Any(vm => vm.IsActive) && 
               !_deviceManager.IsHardwareUpdating &&
               !_dataCollectionService.IsCollectingData && 
               _applicationSettings.StartupComplete;
    }

    private void OnStopCollection()
    {
        _dataCollectionService.StopCollection();
        _messenger.SendApplicationStatusMessage("Data collection stopped");
        UpdateCommandCanExecutes();
        UpdateCollectionControlButtonVisibility();

        // Sent after stopping so sensor views can refresh once collection has ended.
        _messenger.Send(new UpdateSensorViewMessage());
    }

    private bool CanStopCollection()
    {
        // Stop is also blocked during hardware updates and before startup completes, even while
        // data is being collected.
        return _dataCollectionService.IsCollectingData && !_deviceManager.IsHardwareUpdating &&
               _applicationSettings.StartupComplete;
    }

    private void OnResetSamplePeriod()
    {
        ResetSamplePeriod();
    }

    private void OnResetFilterSampleSize()
    {
        ResetFilterSamples();
    }

    #endregion

    #region MESSAGE HANDLERS

    /// <summary>
    /// Command state is refreshed first on every activity change. All returns true for an empty
    /// sensor list, so having no sensors counts as none active. The stop branch checks the
    /// settings' IsCollectingData, and its status text replaces the one OnStopCollection has just
    /// sent.
    /// </summary>
    private void OnUpdateSensorActiveMessage()
    {
        UpdateCommandCanExecutes();
        
        // When no active sensors stop collection if active
        var noSensorsActive = _deviceManager.AllPressureSensors.Values.All(x => !x.IsActive);
        if (noSensorsActive && _applicationSettings.IsCollectingData)
        {
            OnStopCollection();
            _messenger.SendApplicationStatusMessage("Data collection stopped, no sensors are active");
        }
    }

    #endregion

    #region SET VIEW BOUND PROPERTIES

    private void OnSelectPressureUnits()
    {
        // The settings are written before the message is sent, so receivers that read
        // PlottingPressureUnits see the new value.
        _applicationSettings.PlottingPressureUnits = SelectedPressureUnits;
        _messenger.Send(new PlottingUnitsChangedMessage());
    }

    private void OnSelectDataRetention()
    {
        _dataCollectionService.UpdateRetentionOption(SelectedDataRetentionOption);
    }

    private void OnSelectXAxisGridLines()
    {
        // The axis position comes from PlottingHelpers, so the receiver can tell the X message
        // from the Y message.
        var gridLinesMessage = new SetAxisGridLinesMessage(PlottingHelpers.XAxisPosition, SelectedXAxisGridLines);
        _messenger.Send(gridLinesMessage);
    }

    private void OnSelectYAxisGridLines()
    {
        var gridLinesMessage = new SetAxisGridLinesMessage(PlottingHelpers.YAxisPosition, SelectedYAxisGridLines);
        _messenger.Send(gridLinesMessage);
    }

    #endregion

    #region COLLECTION SERVICE INTERACTION
    /// <summary>
    /// The order matters: the name and folder are set first, then UpdateTraceFilePathMessage is
    /// sent, and only then is the full path read from settings. Every known sensor ID is passed to
    /// the writer, active or not. On failure the exception message is shown to the user and false
    /// stops the start.
    /// </summary>
    private bool StartFileTrace()
    {
        //Set trace file name if required
        var traceNameSet = SetTraceFileName(_applicationSettings.FileNameLogicSetting);
        if (!traceNameSet)
        {
            return traceNameSet;
        }

        _messenger.Send(new UpdateTraceFilePathMessage());

        var fullFilePath = _applicationSettings.GetFullFilePath();

        var sensorIDs = _deviceManager.AllPressureSensors.Keys.ToArray();
        var traceStartResult = _traceFileWriter.StartFileTrace(fullFilePath, sensorIDs);
        if (traceStartResult.Failure)
        {
            var errorMessage = traceStartResult.Exception!.Message;

            _messenger.NotifyUserError(errorMessage);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Only EnterFileName prompts the user; any other option generates a name and always succeeds.
    /// </summary>
    private bool SetTraceFileName(FileNameLogicOption fileNameLogicOption)
    {
        if (fileNameLogicOption == FileNameLogicOption.EnterFileName)
        {
            return PromptForFileName();
        }

        _applicationSettings.TraceFileName = FileWriterHelpers.GenerateTraceFileName();
        return true;
    }

    private bool PromptForFileName()
    {
        // The dialog is pre-filled with a generated name, a CSV filter and the last used trace
        // folder.
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = FileWriterHelpers.GenerateTraceFileName(),
            DefaultExt = FileWriterHelpers.DefaultTraceFileExtension,
            Filter = "CSV documents (.csv)|*.csv",
            InitialDirectory = _applicationSettings.TraceDataFolder
        };

        var result = saveFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool; anything other than true, such as a cancel, aborts
        // the start.
        if (result != true) return false;

        
        // GetDirectoryName can return null, for example for a root path, which is treated as
        // failure.
        var folderPath = Path.GetDirectoryName(saveFileDialog.FileName);
        if (folderPath == null)
        {
            return false;
        }

        // Storing the folder makes the next prompt open there; SafeFileName holds only the file
        // name, without its folder.
        _applicationSettings.TraceDataFolder = folderPath;
        _applicationSettings.TraceFileName = saveFileDialog.SafeFileName;
        return true;
    }


    #endregion

    #region UPDATE VIEW MODEL

    /// <summary>
    /// Tells bound controls to re-query CanStartCollection and CanStopCollection after state they
    /// depend on changes.
    /// </summary>
    private void UpdateCommandCanExecutes()
    {
        StartCollectionCommand.RaiseCanExecuteChanged();
        StopCollectionCommand.RaiseCanExecuteChanged();
    }

    private void UpdateCollectionControlButtonVisibility()
    {
        RaisePropertyChanged(nameof(StartButtonVisibility));
        RaisePropertyChanged(nameof(StopButtonVisibility));
    }

    #endregion
}
