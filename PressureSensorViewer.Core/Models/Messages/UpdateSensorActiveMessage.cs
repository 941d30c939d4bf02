/*
 * Carries a sensor name and whether that sensor is now active.
 */
namespace PressureSensorViewer.Core.Models.Messages
{
    public record UpdateSensorActiveMessage(string SensorName, bool IsActive)
    {
    }
}
