namespace ObveZa.SharedServices.Messenger.Messages;

/// <summary>
/// A status line for the application's status bar.
/// </summary>
public class ApplicationStatusMessage(string message)
{
    /// <summary>
    /// Set once at construction.
    /// </summary>
    public string Message { get; } = message;
}
