using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.AnalogIO;

/// <summary>
/// An analog input or output signal of a device.
/// </summary>
public interface IAnalogSignal : ICalibratable
{
    /// <summary>
    /// The name of hardware signal.
    /// </summary>
    string SignalName { get; }

    /// <summary>
    /// The minimum <see cref="Voltage"/> of the signal.
    /// </summary>
    Voltage MinVoltage { get; }

    /// <summary>
    /// The maximum <see cref="Voltage"/> of the signal.
    /// </summary>
    Voltage MaxVoltage { get; }

    /// <summary>
    /// The channel number of the signal.
    /// </summary>
    int Channel { get; }
}
