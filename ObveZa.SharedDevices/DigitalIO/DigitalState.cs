namespace ObveZa.SharedDevices.DigitalIO;
/// <summary>
/// Represents digital are in three different states (not requiring boolean logic)
/// </summary>
public enum DigitalState
{
    /// <summary>
    /// Digital state hasn't been set yet or the state is currently unknown.
    /// </summary>
    Unknown,
    /// <summary>
    /// Digital state is low (i.e. 0V)
    /// </summary>
    Low,
    /// <summary>
    /// Digital state is high (i.e. 5V)
    /// </summary>
    High
}
