using System;

namespace ObveZa.SharedDevices.DigitalIO;

/// <summary>
/// Defines a digital signal.
/// </summary>
public class DigitalSignal : IDigitalSignal
{
    /// <summary>
    /// Fallbacks used when a constructor or config leaves the bit or polarity unset.
    /// </summary>
    private const int DefaultBit = 0;
    private const bool DefaultInverted = false;

    /// <summary>
    /// Signal name.
    /// </summary>
    /// <example>"PMEG Supply", "CO2 valve/solenoid".</example>
    public string SignalName { get; private set; }

    /// <summary>
    /// Bit offset within the byte/state.
    /// </summary>
    public int Bit { get; private set; } = DefaultBit;

    /// <summary>
    /// Whether interpretation of state is inverted.
    /// </summary>
    public bool Inverted { get; } = DefaultInverted;

    /// <summary>
    /// C'tor.
    /// </summary>
    /// <param name="signalName">The name of hardware signal.</param>
    /// <param name="bit">The bit number of the state/byte to read/write.</param>
    /// <param name="inverted">Whether to invert on/off interpretation.</param>
    /// <exception cref="ArgumentException"></exception>
    public DigitalSignal(string signalName, byte bit = DefaultBit, bool inverted = DefaultInverted)
    {
        // Null, empty and whitespace names are all rejected, so SignalName is never blank.
        if (string.IsNullOrWhiteSpace(signalName))
        {
            throw new ArgumentException("Cannot build Digital Signal, signal name required");
        }

        SignalName = signalName;
        // The int overload reaches here through an unchecked byte cast, which wraps: 260 becomes 4
        // and -1 becomes 255.
        Bit = bit;
        Inverted = inverted;
    }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="signalName"></param>
    /// <param name="bit"></param>
    /// <param name="inverted"></param>
    public DigitalSignal(string signalName, int bit = DefaultBit, bool inverted = DefaultInverted)
        : this(signalName, (byte)bit, inverted) { }

    /// <summary>
    /// C'tor from config.
    /// </summary>
    /// <param name="signalConfig"></param>
    /// <exception cref="ArgumentException"></exception>
    public DigitalSignal(Configs.IDigitalSignalConfig signalConfig)
    {
        // The config name may be null; the check below rejects null as well as blank.
        string? signalName = signalConfig.SignalName;
        if (string.IsNullOrWhiteSpace(signalName))
        {
            throw new ArgumentException("Cannot build Digital Signal, signal name required");
        }

        SignalName = signalName;
        // This path stores the config bit as an int with no byte cast, so its range is not limited
        // to 0 to 255.
        Bit = signalConfig.Bit ?? DefaultBit;
        Inverted = signalConfig.Inverted ?? DefaultInverted;
    }
}
