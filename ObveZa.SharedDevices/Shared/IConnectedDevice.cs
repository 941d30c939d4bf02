namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// A device that is reached through a connection to hardware.
/// </summary>
public interface IConnectedDevice : IDevice, IConnection
{
}
