/*
 * Rotation sense of a motor. Unknown is the default value.
 */
namespace ObveZa.UnitModels.MovementModels;

public enum MotorDirection
{
   Unknown,
    Clockwise,
    AntiClockwise
}
