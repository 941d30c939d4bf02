/*
 * Carries no data; its type alone signals a trace file path update.
 */
namespace PressureSensorViewer.Core.Models.Messages
{
    public record UpdateTraceFilePathMessage
    {
    }
}
