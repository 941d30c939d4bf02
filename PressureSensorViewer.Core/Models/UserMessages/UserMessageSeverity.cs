/*
 * Two severity levels for user messages: Warning, then Error.
 */
namespace PressureSensorViewer.Core.Models.UserMessages
{
    public enum UserMessageSeverity
    {
        Warning,
        Error,
    }
}
