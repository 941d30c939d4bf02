/*
 * Represents one notification in the main window's message list, holding its text, severity, type
 * and a header derived from the severity. Its dismiss command does not remove the notification
 * itself. Instead it sends a DismissNotificationMessage carrying this instance, and MainViewModel
 * removes that instance from UserMessages.
 */
using MvvmCross.Commands;
using PressureSensorViewer.Core.Models.UserMessages;
using PressureSensorViewer.Core.Services;
using PressureSensorViewer.DesktopApp.Messages;
using System.Diagnostics.CodeAnalysis;

namespace PressureSensorViewer.DesktopApp.ViewModels
{
    public class UserNotificationViewModel
    {
        private readonly ApplicationMessengerService _messengerService;

        public string UserMessage { get; }
        public string UserMessageHeader { get; private set; }
        public UserMessageSeverity MessageSeverity { get; }
        public UserMessageType MessageType { get; }
        public IMvxCommand DismissCommand { get; }

        public UserNotificationViewModel(
            ApplicationMessengerService messengerService,
            string userMessage,
            UserMessageSeverity severity,
            UserMessageType messageType
        )
        {
            _messengerService = messengerService;
            UserMessage = userMessage;
            MessageSeverity = severity;
            MessageType = messageType;
            SetMessageHeader();

            DismissCommand = new MvxCommand(OnDismiss);
        }

        /// <summary>
        /// Maps Warning to "Warning", Error to "Error!" and every other severity to "Info".
        /// </summary>
        [MemberNotNull(nameof(UserMessageHeader))]
        private void SetMessageHeader()
        {
            UserMessageHeader = MessageSeverity switch
            {
                UserMessageSeverity.Warning => "Warning",
                UserMessageSeverity.Error => "Error!",
                _ => "Info",
            };
        }

        private void OnDismiss()
        {
            _messengerService.Send(new DismissNotificationMessage(this));
        }
    }
}
