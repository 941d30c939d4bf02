/*
 * Declares reading, setting and homing a valve's position, each reported through a Result.
 */
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.ValveControls
{
    public interface IValveControl: IDevice
    {
        Result<int> GetValvePosition();
        Result<int> SetValvePosition(int position);
        Result HomeValve();
    }
}
