using System;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.SharedDevices.Degassers;

/// <summary>
/// Communications with the Degasser firmware interface.
/// </summary>
public interface IDegasserFirmware : Shared.IConnectedDevice
{
    /// <summary>
    /// Gets the Printed Circuit Board (PCB) part number.
    /// </summary>
    /// <returns>The PCB part number.</returns>
    Result<string> GetPCBPartNumber();

    /// <summary>
    /// Gets the Printed Circuit Board (PCB) serial number.
    /// </summary>
    /// <returns>The PCB serial number.</returns>
    Result<string> GetPCBSerialNumber();

    /// <summary>
    /// Gets the firmware part number.
    /// </summary>
    /// <returns>The firmware part number.</returns>
    Result<string> GetFirmwarePartNumber();

    /// <summary>
    /// Gets the firmware revision.
    /// </summary>
    /// <returns>The firmware revision.</returns>
    Result<string> GetFirmwareRevision();

    /// <summary>
    /// Requests the degasser firmware enable output to start pump.
    /// </summary>
    /// <returns>A result indicating whether the pump was started successfully.</returns>
    Result StartPump();

    /// <summary>
    /// Requests the degasser firmware disable pump output.
    /// </summary>
    /// <returns>A result indicating whether the pump was stopped successfully.</returns>
    Result StopPump();

    /// <summary>
    /// Forces 100 millivolt output.
    /// </summary>
    /// <returns>A result indicating whether the forced output was successful.</returns>
    Result Force100Millivolt();

    /// <summary>
    /// Forces error output.
    /// </summary>
    /// <returns>A result indicating whether the forced output was successful.</returns>
    Result ForceErrorOutput();

    /// <summary>
    /// Forces it to the initial default state.
    /// </summary>
    /// <returns>A result indicating whether the operation was successful.</returns>
    Result ForceOff();

    /// <summary>
    /// Forces the pump to 100 RPM.
    /// </summary>
    /// <returns>A result indicating whether the operation was successful.</returns>
    Result Force100RPM();

    /// <summary>
    /// Gets the status readback from the DAC/MFM.
    /// </summary>
    /// <param name="startIndex">The starting index.</param>
    /// <param name="numberOfValues">The number of values (default is 1).</param>
    /// <returns>The technical readback status.</returns>
    Result<int[]> GetStatus(int startIndex, int numberOfValues = 1);

    /// <summary>
    /// Gets the system state value (Off, pumpdown, Vacuum_OK, Error).
    /// </summary>
    /// <returns>The system state.</returns>
    Result<DegasserSystemState> GetSystemState();

    /// <summary>
    /// Gets the current set point from the firmware.
    /// </summary>
    /// <returns>Current set point.</returns>
    Result<Pressure> GetSetPoint();

    /// <summary>
    /// Gets the actual vacuum value from the firmware.
    /// </summary>
    /// <returns>The actual vacuum value.</returns>
    Result<Pressure> GetActualVacuum();

    /// <summary>
    /// Gets the actual motor speed value from the firmware.
    /// </summary>
    /// <returns>The actual motor speed value.</returns>
    /// <remarks>Units... just rpm (i.e. 1/60th Hz) units.</remarks>
    Result<double> GetActualMotorSpeed();

    /// <summary>
    /// Gets the maximum rpm the current hardware configuration supports.
    /// </summary>
    /// <returns>The maximum rpm.</returns>
    /// <remarks>Units... just rpm (i.e. 1/60th Hz) units.</remarks>
    Result<double> GetMaximumRpm();

    /// <summary>
    /// Gets the ADC counts -- 24-bit ADC
    /// </summary>
    /// <returns>The ADC counts.</returns>
    Result<int> GetAdcCounts();

    /// <summary>
    /// Reads the calibrated pressure threshold, below which the system is indicating vacuum is achieved
    /// </summary>
    /// <returns>The vacuum achieved threshold.</returns>
    Result<Pressure> GetVacuumReadyThreshold();

    /// <summary>
    /// Set the amount of time the system is allowed to pump down before declaring an error condition
    /// </summary>
    /// <param name="timeout"></param>
    /// <returns></returns>
    Result SetPumpDownTimeout(TimeSpan timeout);

    /// <summary>
    /// Gets system PumpDownTimeout from storage.
    /// </summary>
    /// <returns></returns>
    Result<TimeSpan> GetPumpDownTimeout();

    /// <summary>
    /// Set degasser controller state machine so it stays in Error state (to be released after a remote reset/power cycle)
    /// </summary>
    /// <param name="timeout"></param>
    Result SetErrorTimeout(TimeSpan timeout);

    /// <summary>
    /// Gets system error timeout from storage.
    /// </summary>
    /// <returns></returns>
    Result<TimeSpan> GetErrorTimeout();
}
