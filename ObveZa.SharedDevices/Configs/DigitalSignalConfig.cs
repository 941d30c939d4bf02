/*
 * Holds optional settings for one digital signal; DigitalSignal's config constructor turns a null
 * Bit or Inverted into 0 and false, and does not read SignalType.
 */
namespace ObveZa.SharedDevices.Configs;

/// <summary>
/// <inheritdoc cref="IDigitalSignalConfig"/>
/// </summary>
public class DigitalSignalConfig : IDigitalSignalConfig
{
    /// <inheritdoc cref="IDigitalSignalConfig.SignalName"/>
    public string SignalName { get; set; }
    /// <inheritdoc cref="IDigitalSignalConfig.Bit"/>
    public int? Bit { get; set; }
    /// <inheritdoc cref="IDigitalSignalConfig.Inverted"/>
    public bool? Inverted { get; set; }
    /// <inheritdoc cref="IDigitalSignalConfig.SignalType"/>
    public string SignalType { get; set; }

    /// <summary>
    /// Leaves every property null, so building a DigitalSignal from it throws until SignalName is
    /// set.
    /// </summary>
    public DigitalSignalConfig(){ }
    /// <summary>
    /// Copies values unchecked; a blank name is rejected only later, by DigitalSignal.
    /// </summary>
    public DigitalSignalConfig(string signalName, int? bit = null, bool? inverted = null, string signalType = null)
    {
        SignalName = signalName;
        Bit = bit;
        Inverted = inverted;
        SignalType = signalType;
    }
}
