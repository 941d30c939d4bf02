using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;

namespace ObveZa.PressureMeterDevices.PS200.Firmware;

/// <summary>
/// Provides the functionality to read firmware of a PS200 device operating on V2 protocol.
/// </summary>
public interface IPS200Firmware
{
    string Revision { get; }

    bool CanCheckFirmware { get; }

    /// <summary>
    /// Turns raw serial-number bytes into a string; any failure comes back in the Result.
    /// </summary>
    Result<string> BuildSerialNumber(byte[] serialNumberBytes);
}
