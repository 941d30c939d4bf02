using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.AnalogIO;

/// <summary>
/// Analog input voltage readout device.
/// </summary>
public interface IAnalogInputDevice : IHostDevice
{
    /// <summary>
    /// Gets the analog input.
    /// </summary>
    /// <param name="signalName">The name of the output signal</param>
    /// <returns>The measured physical voltage.</returns>
    Result<Voltage> GetAnalogInput(string signalName);
}
