using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.AnalogIO;

/// <summary>
/// Analog output voltage device.
/// </summary>
public interface IAnalogOutputDevice : IHostDevice
{
    /// <summary>
    /// Sets the analog output.
    /// </summary>
    /// <param name="signalName">The name of the output signal.</param>
    /// <param name="voltage">The voltage to output.</param>
    Result SetAnalogOutput(string signalName, Voltage voltage);
}
