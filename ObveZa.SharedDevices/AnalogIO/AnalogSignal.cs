using System;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels.ElectricalModels;

namespace ObveZa.SharedDevices.AnalogIO;

/// <summary>
/// Representation of an analog input or output signal.
/// </summary>
public class AnalogSignal : IAnalogSignal, ICalibratable
{
    /// <summary>
    /// These defaults fill any argument or config field left null. Offset 0 with slope 1 leaves
    /// readings uncorrected, and the range defaults to 0 V to 1 V.
    /// </summary>
    private const int DefaultChannel = 0;
    private static readonly Voltage DefaultMinVoltage = Voltage.Zero;
    private static readonly Voltage DefaultMaxVoltage = new Voltage(1);
    private static readonly double DefaultCalibratedOffset = 0;
    private static readonly double DefaultCalibratedSlope = 1;

    /// <summary>
    /// The name of hardware signal
    /// </summary>
    /// <example>"PMEG Supply", "CO2 Solenoid"</example>
    public string SignalName { get; protected set; }

    /// <summary>
    /// The channel number of the analog signal.
    /// </summary>
    public int Channel { get; private set; } = DefaultChannel;

    /// <summary>
    /// The minimum output <see cref="Voltage"/> of the signal.
    /// </summary>
    public Voltage MinVoltage { get; private set; } = DefaultMinVoltage;

    /// <summary>
    /// The maximum output <see cref="Voltage"/> of the signal.
    /// </summary>
    public Voltage MaxVoltage { get; private set; } = DefaultMaxVoltage;

    /// <summary>
    /// Calibrated current offset
    /// </summary>
    /// <remarks>
    /// This is the actual voltage that corresponds to minVoltage
    /// </remarks>
    public double CalibratedOffset { get; set; } = DefaultCalibratedOffset;

    /// <summary>
    /// Calibrated slope.
    /// </summary>
    /// <remarks>
    /// This is the correction factor of the device.
    /// </remarks>
    public double CalibratedSlope { get; set; } = DefaultCalibratedSlope;


    /// <summary>
    /// C'tor.
    /// </summary>
    /// <param name="signalName">The name of hardware signal.</param>
    /// <param name="channel">The channel number of the analog signal.</param>
    /// <param name="minVoltage">The minimum voltage allowed monitoring or output.</param>
    /// <param name="maxVoltage">The maximum voltage allowed for monitoring or output.</param>
    /// <param name="calibratedOffset">Calibrated current offset, default is 0.</param>
    /// <param name="calibratedSlope">Calibrated slope, default is 1.</param>
    public AnalogSignal(string signalName, int channel = DefaultChannel, Voltage? minVoltage = null, Voltage? maxVoltage = null,
        double? calibratedOffset = null, double? calibratedSlope = null)
    {
        SignalName = signalName;
        Channel = channel;
        // Min and max are stored exactly as given; neither constructor compares them with each
        // other.
        MinVoltage = minVoltage ?? DefaultMinVoltage;
        MaxVoltage = maxVoltage ?? DefaultMaxVoltage;
        CalibratedOffset = calibratedOffset ?? DefaultCalibratedOffset;
        CalibratedSlope = calibratedSlope ?? DefaultCalibratedSlope;
    }

    /// <summary>
    /// C'tor, builds from signal config.
    /// </summary>
    /// <param name="signalConfig"></param>
    /// <exception cref="ArgumentException"></exception>
    public AnalogSignal(Configs.IAnalogSignalConfig signalConfig)
    {
        // Only this config path rejects a blank name; the value-based constructor stores whatever
        // name it is given.
        string? signalName = signalConfig.SignalName;
        if (string.IsNullOrWhiteSpace(signalName))
            throw new ArgumentException("Cannot build AnalogSignal, signal name required");

        SignalName = signalName;
        Channel = signalConfig.Channel ?? DefaultChannel;
        CalibratedOffset = signalConfig.CalibratedOffset ?? DefaultCalibratedOffset;
        CalibratedSlope = signalConfig.CalibratedSlope ?? DefaultCalibratedSlope;

        // A null min or max in the config keeps the property initializer defaults of 0 V and 1 V.
        if (signalConfig.MinVoltage != null)
        {
            // A Voltage built without units is in volts, so config voltage values are read as
            // volts.
            var minVoltageValue = (double)signalConfig.MinVoltage;
            MinVoltage = new Voltage(minVoltageValue);
        }

        if (signalConfig.MaxVoltage != null)
        {
            var maxVoltageValue = (double)signalConfig.MaxVoltage;
            MaxVoltage = new Voltage(maxVoltageValue);
        }
    }
}
