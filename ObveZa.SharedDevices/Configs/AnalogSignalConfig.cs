namespace ObveZa.SharedDevices.Configs;
/// <inheritdoc cref="IAnalogSignalConfig"/>
public class AnalogSignalConfig : IAnalogSignalConfig
{
    /// <inheritdoc cref="IAnalogSignalConfig.SignalName"/>
    public string SignalName { get; set; }
    /// <inheritdoc cref="IAnalogSignalConfig.Channel"/>
    public int? Channel { get; set; }
    /// <inheritdoc cref="IAnalogSignalConfig.MinVoltage"/>
    public double? MinVoltage { get; set; }
    /// <inheritdoc cref="IAnalogSignalConfig.MaxVoltage"/>
    public double? MaxVoltage { get; set; }
    /// <inheritdoc cref="ICalibratableConfig.CalibratedOffset"/>
    public double? CalibratedOffset { get; set; }
    /// <inheritdoc cref="ICalibratableConfig.CalibratedSlope"/>
    public double? CalibratedSlope { get; set; }

    //Parameterless constructor required to allow for models that can be serialized/deserialized to and from XML files
    public AnalogSignalConfig() { }
    /// <summary>
    /// Values are stored exactly as given, with no checks: any may be null, meaning it was not
    /// configured, and nothing here requires minVoltage to be at or below maxVoltage.
    /// </summary>
    public AnalogSignalConfig(string signalName, int? channel, double? minVoltage, double? maxVoltage, double? calibratedOffset, double? calibratedSlope)
    {
        SignalName = signalName;
        Channel = channel;
        MinVoltage = minVoltage;
        MaxVoltage = maxVoltage;
        CalibratedOffset = calibratedOffset;
        CalibratedSlope = calibratedSlope;
    }
}
