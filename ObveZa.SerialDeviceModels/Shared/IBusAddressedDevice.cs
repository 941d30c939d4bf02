using ObveZa.UnitModels;

namespace ObveZa.SerialDeviceModels.Shared;

/// <summary>
/// Device connection type uses a bus address
/// </summary>
public interface IBusAddressedDevice
{
    /// <summary>
    /// Protocol defined bus address to communicate with this device
    /// </summary>
    DeviceAddress DeviceAddress { get; }

    /// <summary>
    /// Set the device address to new address
    /// </summary>
    /// <param name="deviceAddress">New device address for the device</param>
    /// <returns>Success result or exception on failure</returns>
    Result SetDeviceAddress(DeviceAddress deviceAddress);
}
