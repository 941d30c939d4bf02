namespace PressureSensorViewer.DesktopApp.ViewModels.ControlTabs;

public partial class SetI2CAddressViewModel
{
    /// <summary>
    /// Setting is possible while the entry is enabled, the selected sensor can change its address and the entered
    /// address is valid.
    /// </summary>
    private bool CanSetNewI2CAddress() =>
        EntryEnabled && SelectedPressureSensor is not null && SelectedPressureSensor.CanAddressChange() &&
        _newI2CAddress is not null;
}
