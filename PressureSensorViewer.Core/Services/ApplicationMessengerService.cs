/*
 * Adds shortcuts to the shared messenger that wrap text for the user in a UserNotificationMessage
 * and send it. The warning, error and exception overloads all pass through to the first
 * NotifyUser, which is the only one that builds and sends; the optional message type is passed on
 * unchanged.
 */
using ObveZa.SharedServices.Messenger;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.UserMessages;

namespace PressureSensorViewer.Core.Services;

public class ApplicationMessengerService : MessengerService
{
    public void NotifyUser(string message, UserMessageSeverity severity, UserMessageType? messageType = default)
    {
        UserNotificationMessage notificationMessage = new UserNotificationMessage(message, severity, messageType);
        Send(notificationMessage);
    }

    public void NotifyUser(Exception exception, UserMessageType? messageType = default)
    {
        // Only the exception's Message text is passed on, and it is always reported as an error.
        string message = exception.Message;
        NotifyUserError(message, messageType);
    }

    public void NotifyUserWarning(string message, UserMessageType? messageType = null)
    {
        UserMessageSeverity severity = UserMessageSeverity.Warning;
        NotifyUser(message, severity, messageType);
    }

    public void NotifyUserError(string message, UserMessageType? messageType = null)
    {
        UserMessageSeverity severity = UserMessageSeverity.Error;
        NotifyUser(message, severity, messageType);
    }
}
