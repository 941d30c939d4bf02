/*
 * Gives each PS145 device parameter a fixed byte identifier, numbered consecutively from 0x01 to
 * 0x0A, so calling code can refer to a parameter by name rather than by raw value.
 */
namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// DeviceAddress of each device parameter as documented in <i>PS200_Host_Communications.pdf</i>
/// </summary>
public static class PS145DeviceParameters
{
    public const byte PressureTare = 0x01;
    public const byte SamplingDelay = 0x02;
    public const byte SampleFilterSize = 0x03;
    public const byte PressureUnits = 0x04;
    public const byte TemperatureUnits = 0x05;
    public const byte InternalSerialNumber = 0x06;
    public const byte InternalCalibrationDate = 0x07;
    public const byte InternalPressureMaximum = 0x08;
    public const byte InternalPressureMinimum = 0x09;
    /// <summary>
    /// 0x0A is decimal ten, the highest identifier defined here.
    /// </summary>
    public const byte InternalCalibrationAdjustment = 0x0A;
}
