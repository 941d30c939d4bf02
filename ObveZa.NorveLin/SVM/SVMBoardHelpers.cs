/*
 * Range constants for the SVM board and conversions between voltages and 12-bit codes measured
 * against a selectable reference voltage. CalculateAnalogVoltageSetting range-checks and scales a
 * voltage to a code, and BuildAnalogVoltageArguments turns that code into bytes with
 * CalbedorBoardHelpers.ConvertInt16ToBytes. DecodeADCValue does the reverse for readings.
 */
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ElectricalModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.NorveLin.SVM;

public static class SVMBoardHelpers
{
    public const int ErrorCodeIndex = 4;
    /// <summary>
    /// 4096 is 2 to the 12th power, so valid codes run from 0 to 4095; the same scale serves both
    /// output and input.
    /// </summary>
    public const int ADCRange = 4096;
    public const int SolenoidChannelMin = 1;
    public const int SolenoidChannelMax = 10;
    public const int AnalogInputChannelMin = 0;
    public const int AnalogInputChannelMax = 4;
    public const int AnalogOutputChannelMin = 0;
    public const int AnalogOutputChannelMax = 1;
    public const int SolenoidSlamTimeMin = 1;
    public const int SolenoidSlamTimeMax = 1000;
    public const int SolenoidDutyCyclePercentMin = 1;
    public const int SolenoidDutyCyclePercentMax = 100;
    public const int DeactivateAllSolenoidsArgument = 0;

    public static readonly PressureUnits DefaultPressureUnits = PressureUnits.PSI;

    private static readonly Voltage DACMinimumVoltage = Voltage.Zero;

    public static Result<ushort> CalculateAnalogVoltageSetting(Voltage outputVoltage, SVMVoltageReference referenceLevel)
    {
        // Both bounds are inclusive: zero and the reference voltage itself pass, while anything
        // negative or above the reference fails.
        if (outputVoltage < DACMinimumVoltage || outputVoltage > referenceLevel.Voltage)
        {
            var exceptionMessage =
                $"Cannot set analog output voltage. Value is out of range of between {DACMinimumVoltage} and {referenceLevel.Voltage}.";
            var exception = new ArgumentException(exceptionMessage);
            return new Result<ushort>(exception);
        }

        double referenceInVolts = referenceLevel.Voltage.InVolts();
        // The reference voltage itself takes the largest 12-bit code.
        var value = (ushort)Math.Min(ADCRange - 1, ADCRange / referenceInVolts * (double)outputVoltage);
        return value;
    }

    public static Result<byte[]> BuildAnalogVoltageArguments(Voltage outputVoltage,
        SVMVoltageReference referenceLevel)
    {
        var setting = CalculateAnalogVoltageSetting(outputVoltage, referenceLevel);
        if (setting.Failure)
            return new Result<byte[]>(setting.Exception);

        // The unsigned code is handed to the Int16 converter, which sets the byte order.
        return CalbedorBoardHelpers.ConvertInt16ToBytes(setting.Data);
    }

    /// <summary>
    /// No range check is made here. For example, code 2048 on Ref4V gives 2048 × 4.096 / 4096 =
    /// 2.048 V, and code 4095 on Ref5V gives about 4.9988 V, just below the reference.
    /// </summary>
    public static Voltage DecodeADCValue(int adcValue, SVMVoltageReference referenceLevel)
    {
        double volts = adcValue * referenceLevel.Voltage.InVolts() / ADCRange;
        return new Voltage(volts);
    }
}
