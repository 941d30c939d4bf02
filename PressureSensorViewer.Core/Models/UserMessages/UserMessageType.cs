/*
 * Marks a user message as coming from system hardware or not. Two shared instances cover both
 * cases.
 */
namespace PressureSensorViewer.Core.Models.UserMessages;

public class UserMessageType
{
    public static readonly UserMessageType Default = new(systemHardwareMessage: false);
    public static readonly UserMessageType SystemHardware = new(systemHardwareMessage: true);

    public bool SystemHardwareMessage { get; }

    public UserMessageType(bool systemHardwareMessage)
    {
        this.SystemHardwareMessage = systemHardwareMessage;
    }
}
