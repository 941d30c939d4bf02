namespace ObveZa.SharedDevices.DigitalIO;

/// <summary>
/// Provides helper methods for <see cref="DigitalState"/> enum operations.
/// </summary>
public static class DigitalStateHelpers
{
    /// <summary>
    /// Returns the inverted digital state.
    /// </summary>
    /// <param name="digitalState">The current digital state.</param>
    /// <returns>The inverted digital state.</returns>
    public static DigitalState Invert(this DigitalState digitalState)
        => digitalState switch
        {
            DigitalState.High => DigitalState.Low,
            DigitalState.Low => DigitalState.High,
            DigitalState.Unknown => DigitalState.Unknown,
            _ => DigitalState.Unknown, // Default to Unknown for any invalid states.
        };

    /// <summary>
    /// Computes the digital state for a given polarity.
    /// </summary>
    /// <param name="digitalState">The digital state.</param>
    /// <param name="inverted">Indicates whether the polarity is inverted.</param>
    /// <returns>The computed digital state.</returns>
    public static DigitalState GetDigitalStateForPolarity(DigitalState digitalState, bool inverted)
        => inverted ? digitalState.Invert() : digitalState;

    /// <summary>
    /// Converts a binary integer value to a <see cref="DigitalState"/>.
    /// </summary>
    /// <param name="value">The binary integer value (0 or 1).</param>
    /// <returns>The corresponding <see cref="DigitalState"/>.</returns>
    public static DigitalState ConvertFromBinary(int value)
        => value switch
        {
            0 => DigitalState.Low,
            1 => DigitalState.High,
            _ => DigitalState.Unknown, // Default to Unknown for any invalid values.
        };

    /// <summary>
    /// Converts a <see cref="DigitalState"/> to a binary integer representation.
    /// </summary>
    /// <param name="value">The <see cref="DigitalState"/> to convert.</param>
    /// <returns>The corresponding binary integer (1 for High, 0 for Low/Unknown).</returns>
    public static int ConvertToBinary(this DigitalState value)
        => value == DigitalState.High ? 1 : 0;
}
