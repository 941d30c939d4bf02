namespace ObveZa.SharedDevices.Shared;
/// <summary>
/// Status of the overall test.
/// </summary>
public class TestRunState
{
    /// <summary>
    /// Run state to use when test(s) are pending (prior to running or in process).
    /// </summary>
    public static readonly TestRunState Pending = new TestRunState("Pending");

    /// <summary>
    /// Run state to use when test(s) are running, actively in process.
    /// </summary>
    public static readonly TestRunState Running = new TestRunState("Running");

    /// <summary>
    /// Run state to use when test(s) are complete.
    /// </summary>
    /// <remarks>
    /// Implies that the test completed, though doesn't indicate whether it passed or failed
    /// (gotten from other status elements).
    /// </remarks>
    public static readonly TestRunState Complete = new TestRunState("Complete");

    /// <summary>
    /// Run state indicating there was a program or device related error.
    /// </summary>
    /// <remarks>
    /// May indicate that the entire tray, the specific active unit, or the specific check was the problem.
    /// </remarks>
    public static readonly TestRunState Error = new TestRunState("Error");

    /// <summary>
    /// C'tor.
    /// </summary>
    public TestRunState(string displayString)
    {
        // The display string is not checked and is also what ToString returns. Equals is not
        // overridden, so new TestRunState("Complete") is not equal to TestRunState.Complete. Use
        // the static instances when comparing states.
        DisplayString = displayString;
    }

    /// <summary>
    /// The pretty print display of the state.
    /// </summary>
    public string DisplayString { get; }

    /// <summary>
    /// The pretty print string value.
    /// </summary>
    /// <returns></returns>
    public override string ToString() => DisplayString;
}
