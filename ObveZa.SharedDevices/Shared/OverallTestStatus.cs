namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Status combining both <see cref="TestRunState"/> and PassFail.
/// </summary>
public class OverallTestStatus
{
    /// <summary>
    /// A pending status.
    /// </summary>
    /// <remarks>Indicates that test(s) are scheduled for running or awaiting run.</remarks>
    public static readonly OverallTestStatus Pending = new OverallTestStatus("Pending", TestRunState.Pending, false);

    /// <summary>
    /// A running status.
    /// </summary>
    /// <remarks>Indicates that test(s) are running or in process.</remarks>
    public static readonly OverallTestStatus Running = new OverallTestStatus("Running", TestRunState.Running, false);

    /// <summary>
    /// An error status.
    /// </summary>
    /// <remarks>Indicates that test(s) error occurred (either at the device level or test implementation level).</remarks>
    public static readonly OverallTestStatus Error = new OverallTestStatus("Error", TestRunState.Error, false);

    /// <summary>
    /// A failing status.
    /// </summary>
    /// <remarks>Indicates that test(s) have completed and have not met pass criteria.</remarks>
    public static readonly OverallTestStatus Fail = new OverallTestStatus("Fail", TestRunState.Complete, false);

    /// <summary>
    /// A passing status.
    /// </summary>
    /// <remarks>Indicates that test(s) have completed and have met pass criteria.</remarks>
    public static readonly OverallTestStatus Pass = new OverallTestStatus("Pass", TestRunState.Complete, true);

    ///<summary>C'tor.</summary>
    public OverallTestStatus(string displayString, TestRunState runState, bool passed)
    {
        // Nothing checks that passed is true only with a Complete run state. The presets keep that
        // rule: Fail and Pass share Complete and differ only in Passed.
        DisplayString = displayString;
        // Equals is not overridden, so a new instance with the same values does not equal a
        // preset. Comparisons must use the shared static instances.
        RunState = runState;
        Passed = passed;
    }

    /// <summary>
    /// Whether the overall status recommends passing.
    /// </summary>
    /// <remarks>
    /// Should only be true if <see cref="RunState"/> is set to completed.
    /// </remarks>
    public bool Passed { get; }
    ///<summary>Display string.</summary>
    public string DisplayString { get; }
    ///<summary>The run state.</summary>
    public TestRunState RunState { get; }

    /// <summary>
    /// The pretty print string value.
    /// </summary>
    /// <returns></returns>
    public override string ToString() => DisplayString;
}
