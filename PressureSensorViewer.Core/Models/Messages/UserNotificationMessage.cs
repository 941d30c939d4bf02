/*
 * Carries user-facing text, a severity, and an optional message type, which defaults to null.
 */
using PressureSensorViewer.Core.Models.UserMessages;

namespace PressureSensorViewer.Core.Models.Messages
{
    public record UserNotificationMessage(string UserMessage, UserMessageSeverity MessageSeverity, UserMessageType? MessageType = null)
    {
    }
}
