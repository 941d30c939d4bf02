/*
 * Lets the user pick a tracked pressure sensor and give it a new I2C address, validating the typed
 * entry on each change and reporting errors through INotifyDataErrorInfo. Hardware messages drive
 * the lifecycle: an updating message empties the sensor list and clears the selection and entry,
 * and an updated message refills the list from the device manager and selects its first sensor.
 * Each entry edit or selection change reparses the text into _newI2CAddress, checking it against
 * the selected sensor's address range and against other sensors on the same port. The set command
 * checks its conditions again, writes the address to the sensor, then clears the entry and reloads
 * the hardware.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using ObveZa.SharedServices.Messenger;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NLog;
using PressureSensorViewer.Core.Helpers;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.PressureSensorData;
using PressureSensorViewer.Core.Models.UserMessages;
using PressureSensorViewer.Core.Services;

namespace PressureSensorViewer.DesktopApp.ViewModels.ControlTabs;

public partial class SetI2CAddressViewModel : MvxViewModel, INotifyDataErrorInfo
{
    private readonly ApplicationMessengerService _messenger;
    private readonly DeviceManager _deviceManager;
    private readonly DataCollectionService _dataCollectionService;

    /// <summary>
    /// Holds at most one message per property name; only the NewI2CAddressEntry key is ever
    /// written, so HasErrors is true exactly when that entry has an error.
    /// </summary>
    private readonly Dictionary<string, string> _validationErrors = new();

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    /// <summary>
    /// Event to handle validation errors
    /// </summary>
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
    
    /// <summary>
    /// Parsed address that passed every check in CheckI2CAddressEntry, or null; it is reset at the
    /// start of each check, so it never outlives a failed validation.
    /// </summary>
    private int? _newI2CAddress;
    
    /// <summary>
    /// Valid address range for the selected sensor; these defaults apply until a selection change
    /// replaces them.
    /// </summary>
    private int _minimumI2CAddress = PressureSensorHelpers.DefaultMinimumI2CAddress;
    private int _maximumI2CAddress = PressureSensorHelpers.DefaultMaximumI2CAddress;

    private string _newI2CAddressEntry = string.Empty;

    private bool _isHardwareUpdating;
    
    private TrackedPressureSensor? _selectedPressureSensor;

    public TrackedPressureSensor? SelectedPressureSensor
    {
        get => _selectedPressureSensor;
        set
        {
            // Because of this equality guard, reselecting the same sensor neither revalidates the
            // entry nor recomputes the address range.
            if (_selectedPressureSensor != value)
            {
                _selectedPressureSensor = value;
                RaisePropertyChanged(nameof(SelectedPressureSensor));
                OnSelectedPressureSensorChanged();
            }
        }
    }
    
    public ObservableCollection<TrackedPressureSensor> PressureSensors { get; private set; } = [];
    
    /// <summary>
    /// Read-only view of the selected sensor's current address; its change notification comes from
    /// OnSelectedPressureSensorChanged.
    /// </summary>
    public string I2CAddress
    {
        get
        {
            if (SelectedPressureSensor != null)
            {
                return $"{SelectedPressureSensor.I2CAddress}";
            }

            return string.Empty;
        }
    }
    
    public string NewI2CAddressEntry
    {
        get => _newI2CAddressEntry;
        set
        {
            _newI2CAddressEntry = value;
            // Validation runs before the notification and the can-execute refresh, so bound error
            // displays and the command see the updated error state and _newI2CAddress.
            ValidateI2CAddressEntry();
            RaisePropertyChanged(nameof(NewI2CAddressEntry));
            
            UpdateCommandCanExecutes();
        }
    }
    
    public bool HasErrors => _validationErrors.Count > 0;

    public bool IsHardwareUpdating
    {
        get => _isHardwareUpdating;
        set
        {
            if (_isHardwareUpdating != value)
            {
                _isHardwareUpdating = value;
                RaisePropertyChanged(nameof(IsHardwareUpdating));
                
                UpdateStatusMessage();
            }
        }
    }
    
    /// <summary>
    /// Computed with no notification of its own; UpdateStatusMessage raises it together with
    /// StatusMessage and MessageVisibility.
    /// </summary>
    public bool EntryEnabled => 
        !_dataCollectionService.IsCollectingData && 
        !IsHardwareUpdating && 
        PressureSensors.Any();
    
    public string StatusMessage => GetDeviceStatusMessage();

    /// <summary>
    /// Shown exactly when entry is disabled, matching GetDeviceStatusMessage, which returns
    /// non-empty text only in those same three cases.
    /// </summary>
    public Visibility MessageVisibility =>
        EntryEnabled ? Visibility.Hidden : Visibility.Visible;
    
    public IMvxCommand SetNewAddressCommand { get; }

    public SetI2CAddressViewModel(
        ApplicationMessengerService messenger,
        DeviceManager deviceManager,
        DataCollectionService dataCollectionService)
    {
        _messenger = messenger;
        _deviceManager = deviceManager;
        _dataCollectionService = dataCollectionService;

        SetNewAddressCommand = new MvxCommand(
            OnSetNewI2CAddress,
            CanSetNewI2CAddress);

        // Both handlers ignore the message payload; only the arrival of the message matters.
        _messenger.Register<UpdatingHardwareMessage>(this, _ => OnUpdatingHardwareMessage());
        _messenger.Register<HardwareUpdatedMessage>(this, _ => OnHardwareUpdatedMessage());
    }

    private void ClearPressureSensors()
    {
        PressureSensors.Clear();
    }

    private void UpdatePressureSensors()
    {
        ClearPressureSensors();

        foreach (var pressureSensor in _deviceManager.AllPressureSensors.Values)
        {
            PressureSensors.Add(pressureSensor);
        }
        
        // When no sensors are found the selection is left untouched; on the hardware-updated path
        // it is already null.
        if (PressureSensors.Count > 0)
        {
            SelectedPressureSensor = PressureSensors.First();
        }
    }

    private void OnSelectedPressureSensorChanged()
    {
        // Bounds come from the selected sensor, so the same typed text may become valid or
        // invalid; revalidating keeps the error and _newI2CAddress in step with the new range and
        // port.
        _minimumI2CAddress = PressureSensorHelpers.GetMinimumI2CAddress(SelectedPressureSensor?.PressureSensor);
        _maximumI2CAddress = PressureSensorHelpers.GetMaximumI2CAddress(SelectedPressureSensor?.PressureSensor);
        
        ValidateI2CAddressEntry();
        
        RaisePropertyChanged(nameof(I2CAddress));
        UpdateCommandCanExecutes();
    }

    private void OnUpdatingHardwareMessage()
    {
        // Setting the flag refreshes the status first; clearing the selection and the entry then
        // resets validation, so no parsed address remains while the hardware list is rebuilt.
        IsHardwareUpdating = true;
        
        ClearPressureSensors();
        SelectedPressureSensor = null;
        NewI2CAddressEntry = string.Empty;
    }

    private void OnHardwareUpdatedMessage()
    {
        // The flag is cleared before the list is refilled, so UpdateStatusMessage runs again
        // afterwards to reflect whether any sensors were found.
        IsHardwareUpdating = false;
        
        UpdatePressureSensors();
        UpdateStatusMessage();
        UpdateCommandCanExecutes();
    }

    private void OnSetNewI2CAddress()
    {
        // These guards repeat conditions that validation also covers; each failure is logged and
        // shown to the user as a warning, and the method returns without touching the device.
        if (SelectedPressureSensor == null)
        {
            const string message = "Pressure sensor needs to be selected before changing the I2C address.";
            _logger.Warn(message);
            _messenger.NotifyUserWarning(message);
            return;
        }
            
        if (_newI2CAddress == null)
        {
            const string message = "I2C address must be entered before changing device address.";
            _logger.Warn(message);
            _messenger.NotifyUserWarning(message);
            return;
        }
        
        var comPort = SelectedPressureSensor.PortName;
        // The in-use check is run again against the current device list when the command executes,
        // not taken from the last edit.
        if (IsNewDeviceAddressInUse(comPort, _newI2CAddress.Value))
        {
            var message = $"I2C address {_newI2CAddress} could not be used to set " +
                          $"new I2C address, it is already in use by another device.";
            _logger.Warn(message);
            _messenger.NotifyUserWarning(message);
            return;
        }

        // SetNewI2CAddress returns a result object; on failure, its exception message is appended
        // to the error shown to the user.
        var result = SelectedPressureSensor.SetNewI2CAddress(_newI2CAddress);
            
        if (result.Failure)
        {
            var exceptionMessage = result.Exception.Message;
            var message = "Failed to set new I2C address.\n" + exceptionMessage;
            _logger.Error(message);
            _messenger.NotifyUserError(message);
            return;
        }

        // Clearing goes through the setter, which revalidates and drops _newI2CAddress before the
        // hardware reload starts.
        NewI2CAddressEntry = string.Empty;
            
        // Reload device hardware
        _deviceManager.LoadHardwareAsync();
    }

    private void UpdateCommandCanExecutes()
    {
        SetNewAddressCommand.RaiseCanExecuteChanged();
    }
    
    private void UpdateStatusMessage()
    {
        RaisePropertyChanged(nameof(StatusMessage));
        RaisePropertyChanged(nameof(MessageVisibility));
        RaisePropertyChanged(nameof(EntryEnabled));
    }

    /// <summary>
    /// Checks run in priority order, so while data is being collected that message wins even if
    /// hardware is updating or no sensors exist.
    /// </summary>
    private string GetDeviceStatusMessage()
    {
        if (_dataCollectionService.IsCollectingData)
        {
            return "Cannot change address while data is being collected";
        }
        
        if (IsHardwareUpdating)
        {
            return "Hardware is updating, please wait...";
        }

        if (!PressureSensors.Any())
        {
            return "No pressure sensors found";
        }

        return string.Empty;
    }

    private void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
    
    /// <summary>
    /// A null or blank property name asks for object-level errors, and there are none; otherwise
    /// the single stored message comes back as a one-element array.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName)
    {
        if (string.IsNullOrWhiteSpace(propertyName))
        {
            return Enumerable.Empty<string>();
        }

        if (_validationErrors.TryGetValue(propertyName, out var error))
        {
            return new[] { error };
        }

        return Enumerable.Empty<string>();
    }
    
    /// <summary>
    /// A valid entry's error is removed here, while CheckI2CAddressEntry stores failures itself and
    /// clears the key for blank input; ErrorsChanged is raised after every validation, whatever the
    /// outcome.
    /// </summary>
    private void ValidateI2CAddressEntry()
    {
        const string errorKey = nameof(NewI2CAddressEntry);
        
        var isValid = CheckI2CAddressEntry(errorKey);

        if (isValid)
        {
            _validationErrors.Remove(errorKey);
        }
        
        RaiseErrorsChanged(errorKey);
    }
    
    /// <summary>
    /// Check if entered text can be used to set the active I2C address
    /// </summary>
    private bool CheckI2CAddressEntry(string errorKey)
    {
        _newI2CAddress = null;
        
        // Blank input is not an error, but it is not a usable address either, so the check returns
        // false with the error cleared and _newI2CAddress left null.
        if (string.IsNullOrWhiteSpace(NewI2CAddressEntry))
        {
            _validationErrors.Remove(errorKey);
            return false;
        }
        
        if(!int.TryParse(NewI2CAddressEntry, out var newAddress))
        {
            var error = "Input value '" + NewI2CAddressEntry + "' is invalid, must a whole number";
            _validationErrors[errorKey] = error;
            return false;
        }
            
        // Check validity
        if (newAddress < _minimumI2CAddress || newAddress > _maximumI2CAddress)
        {
            var error = $"I2C address is invalid, address must be between {_minimumI2CAddress} and {_maximumI2CAddress}";
            _validationErrors[errorKey] = error;
            return false;
        }

        // Parse and range errors take precedence over the missing-selection error because they are
        // checked first.
        if (SelectedPressureSensor == null)
        {
            var error = "No pressure sensor is selected";
            _validationErrors[errorKey] = error;
            return false;
        }

        // Check if device is already connected to currently selected serial port
        var comPort = SelectedPressureSensor.PortName;
        if (IsNewDeviceAddressInUse(comPort, newAddress))
        {                
            // Repeats the in-use query to find the name of the sensor that already holds the
            // address.
            var conflictingSensorName = _deviceManager
                .PressureSensorsForPort[comPort]
                .First(p => p.I2CAddress == newAddress)
                .SensorName;
            
            var error = $"I2C address {newAddress} is currently in use on {conflictingSensorName}.";
            _validationErrors[errorKey] = error;
            return false;
        }
        
        _newI2CAddress = newAddress;
        return true;
    }
    
    /// <summary>
    /// Compares against every sensor on the port, including the selected one, so entering the
    /// sensor's current address is reported as in use.
    /// </summary>
    private bool IsNewDeviceAddressInUse(string portName, int newAddress)
    {
        return _deviceManager.PressureSensorsForPort[portName]
            .Any(p => p.I2CAddress == newAddress);
    }
}
