/*
 * Edits the trace-file settings held in the shared ApplicationSettings: output folder, saving
 * flag, file-name mode, and the pressure units passed to the TraceFileWriter. On construction it
 * registers for collection and trace-path messages, builds the commands, then sets a default
 * folder under the user's Documents and pushes the default units to the writer. The folder and
 * file-name commands are disabled while the settings report data collection, and choosing a
 * file-name mode also requires saving to be on. A data-collecting message toggles CanSaveToFile.
 */
using System.Collections.ObjectModel;
using ObveZa.SharedServices.Messenger;
using ObveZa.UnitModels.PressureModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NLog;
using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.DataStoring;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Services;

namespace PressureSensorViewer.DesktopApp.ViewModels.ControlTabs;

public class TraceFileSettingsViewModel : MvxViewModel
{
    /// <summary>
    /// The default trace folder is a fixed subfolder of this special folder; see
    /// SetDefaultTraceFolder.
    /// </summary>
    private const Environment.SpecialFolder DefaultSpecialFolder = Environment.SpecialFolder.MyDocuments;
    private const string DataFolderName = "CALBEDOR Sensor Data";
    /// <summary>
    /// Starts true, so saving is allowed before any collection message arrives.
    /// </summary>
    private bool _canSaveToFile = true;
    
    private readonly ApplicationMessengerService _messenger;
    private readonly ApplicationSettings _applicationSettings;
    private readonly TraceFileWriter _traceFileWriter;
    
    private PressureUnits _selectedPressureUnits = ApplicationSettings.DefaultPressureUnits;
    
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    public ObservableCollection<PressureUnits> PressureUnitsOptions { get; } =
        new()
        {
            PressureUnits.PSI,
            PressureUnits.mmHg,
            PressureUnits.kPa,
            PressureUnits.mbar,
            PressureUnits.atm,
            PressureUnits.bar,
            PressureUnits.cmH2O,
            PressureUnits.inH2O,
            PressureUnits.inHg,
            PressureUnits.MPa
        };

    public string TraceDataFolder
    {
        // The folder and the saving flag live in ApplicationSettings, so these properties read and
        // write that shared object instead of local fields.
        get => _applicationSettings.TraceDataFolder;
        set
        {
            _applicationSettings.TraceDataFolder = value;
            RaisePropertyChanged(nameof(TraceDataFolder));
        }
    }

    public string TraceFileName => _applicationSettings.TraceFileName;

    public bool SavingToFile
    {
        get => _applicationSettings.SavingToFile;
        set
        {
            _applicationSettings.SavingToFile = value;
            RaisePropertyChanged(nameof(SavingToFile));
            // CanSelectFileOption reads SavingToFile, so both commands are re-queried after it
            // changes.
            UpdateCommandCanExecutes();
        }
    }

    public bool CanSaveToFile
    {
        get => _canSaveToFile;
        set
        {
            if (_canSaveToFile != value)
            {
                _canSaveToFile = value;
                RaisePropertyChanged(nameof(CanSaveToFile));
            }
        }
    }
    
    public PressureUnits SelectedPressureUnits
    {
        get => _selectedPressureUnits;
        // There is no equality check, so assigning the same units still forwards them to the trace
        // writer, as SetDefaultOptions needs.
        set
        {
            _selectedPressureUnits = value;
            OnSelectPressureUnits();
            RaisePropertyChanged(nameof(SelectedPressureUnits));
        }
    }

    /// <summary>
    /// Both flags are derived from the stored setting, so OnSelectFileOption re-raises both after
    /// changing it.
    /// </summary>
    public bool GenerateFileName =>
        _applicationSettings.FileNameLogicSetting == FileNameLogicOption.GenerateFileName;
    
    public bool EnterFileName =>
        _applicationSettings.FileNameLogicSetting == FileNameLogicOption.EnterFileName;
    
    public IMvxCommand SelectDataFolderCommand { get; private set; }
    public IMvxCommand SelectFileOptionCommand { get; private set; }

    public TraceFileSettingsViewModel(
        ApplicationMessengerService messenger,
        ApplicationSettings applicationSettings,
        TraceFileWriter traceFileWriter)
    {
        _messenger = messenger;
        _applicationSettings = applicationSettings;
        _traceFileWriter = traceFileWriter;

        _messenger.Register<DataCollectingMessage>(this, OnDataCollectingMessage);
        // Only the file name is refreshed; the message payload is not read.
        _messenger.Register<UpdateTraceFilePathMessage>(this, messageArgs =>
        {
            RaisePropertyChanged(nameof(TraceFileName));
        });

        SelectDataFolderCommand = new MvxCommand(OnSetDataFolder, CanSetDataFolder);
        SelectFileOptionCommand = new MvxCommand<FileNameLogicOption>(OnSelectFileOption, _ =>
            CanSelectFileOption());

        // Runs after the messages are registered and the commands are built; it also overwrites
        // any folder already stored in ApplicationSettings.
        SetDefaultOptions();
    }

    private void SetDefaultOptions()
    {
        SetDefaultTraceFolder();
        
        // Ensure trace writer has correct pressure units
        SelectedPressureUnits = ApplicationSettings.DefaultPressureUnits;
    }
    
    /// <summary>
    /// Uses the default folder if it exists, otherwise tries to create it; on failure it logs,
    /// warns the user and stores an empty folder.
    /// </summary>
    private void SetDefaultTraceFolder()
    {
        var defaultFolderPath = Path.Combine(Environment.GetFolderPath(DefaultSpecialFolder), DataFolderName);
        if (Directory.Exists(defaultFolderPath))
        {
            TraceDataFolder = defaultFolderPath;
            return;
        }

        try
        {
            Directory.CreateDirectory(defaultFolderPath);
            TraceDataFolder = defaultFolderPath;
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
            const string message = "Failed to create default trace folder path, select a path before attempting to save traces.";
            _messenger.NotifyUserWarning(message);
            
            TraceDataFolder = string.Empty;
        }
    }

    private void OnSelectPressureUnits()
    {
        _traceFileWriter.PressureUnits = SelectedPressureUnits;
    }
    
    private void OnSetDataFolder()
    {

        // The dialog opens at the current folder and is disposed on exit; only an OK result
        // changes the folder, so cancelling keeps the previous path.
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            InitialDirectory = TraceDataFolder,
        };

        var dialogResult = dialog.ShowDialog();

        if (dialogResult == System.Windows.Forms.DialogResult.OK)
        {
            TraceDataFolder = dialog.SelectedPath;
        }
    }
    
    private bool CanSetDataFolder()
    {
        // Reads the collecting flag from ApplicationSettings, not CanSaveToFile.
        return !_applicationSettings.IsCollectingData;
    }

    private void OnSelectFileOption(FileNameLogicOption fileNameOption)
    {
        _applicationSettings.FileNameLogicSetting = fileNameOption;
        
        RaisePropertyChanged(nameof(GenerateFileName));
        RaisePropertyChanged(nameof(EnterFileName));
    }

    private bool CanSelectFileOption()
    {
        return SavingToFile && !_applicationSettings.IsCollectingData;
    }
    
    private void OnDataCollectingMessage(DataCollectingMessage message)
    {
        // Saving becomes unavailable while collecting and available again when collection stops.
        CanSaveToFile = !message.CollectData;
    }

    private void UpdateCommandCanExecutes()
    {
        SelectDataFolderCommand.RaiseCanExecuteChanged();
        SelectFileOptionCommand.RaiseCanExecuteChanged();
    }
}
