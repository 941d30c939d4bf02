namespace ObveZa.SharedDevices.Degassers;
/// <summary>
/// Represents the overall status of the Degasser
/// </summary>
public enum DegasserSystemState
{
    /// <summary>
    /// Firmware commanded/in Off state (i.e. system idle, vacuum degraded).
    /// </summary>
    Off,
    /// <summary>
    /// Firmware commanded/in PumpDown state (i.e. achieving vacuum)
    /// </summary>
    PumpDown,
    /// <summary>
    /// Firmware commanded/in VacuumOk state (i.e. achieved vacuum within acceptable range)
    /// </summary>
    VacuumOK,
    /// <summary>
    /// Firmware commanded/in Error state (system error condition occurred)
    /// </summary>
    Error
}
