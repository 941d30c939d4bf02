/*
 * Reads a PS145 through the CALBEDOR board methods of its base class. Initialize stops at the
 * first failed step and returns that failure. Its steps run in order: the status and error code,
 * then the pressure units parameter, then the serial number. The units it reads are kept in
 * _pressureUnits and attached to every later GetPressure value, so a reading taken before a
 * successful Initialize carries PS145Helpers.DefaultPressureUnits. Address changes go to the base
 * class with this sensor's own bounds.
 */
using ObveZa.NorveLin.Calbedor;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.PressureMeterDevices.PS145.Helpers;
using ObveZa.PressureMeterDevices.PS145.Models;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.PressureMeterDevices.PS145;

/// <summary>
/// A PS145 pressure sensor: a CALBEDOR board reached over I2C through a CALBEDOR USB-I2C dongle.
/// </summary>
public class PS145PressureSensor : BaseCalbedorBoard, IPressureSensor, IBusAddressedDevice
{
    /// <summary>
    /// Bounds that SetDeviceAddress hands to the base class, for example 4 and 123 rather than the
    /// PS200's 1 and 127.
    /// </summary>
    public static readonly DeviceAddress MinimumI2CAddress = 4;
    public static readonly DeviceAddress MaximumI2CAddress = 123;

    /// <summary>
    /// Byte count QueryInt asks for in a pressure reply.
    /// </summary>
    private const int PressureDataBytes = 4;
    /// <summary>
    /// Holds the default until Initialize reads the device's units; a failed units read leaves the
    /// last value in place.
    /// </summary>
    private PressureUnits _pressureUnits = PS145Helpers.DefaultPressureUnits;

    public PS145PressureSensor(string deviceName, CALBEDORDongle dongle, int i2cAddress)
        : base(deviceName, dongle, i2cAddress)
    {
    }

    /// <summary>
    /// Asks the device for its status, pressure units and serial number, so connecting fails where no PS145 answers.
    /// </summary>
    public override Result Initialize()
    {
        var status = GetDeviceStatus();
        if (status.Failure)
        {
            return status;
        }

        var errorCode = PS145Helpers.ProcessStatusResponse(status.Data);
        if (errorCode.Failure)
        {
            return errorCode;
        }

        // A status that parses but holds any code other than NoError still fails, and neither the
        // units nor the serial number are read.
        if (errorCode.Data != PS145ErrorCode.NoError)
        {
            var exception = new Exception(_loggerHeader + $"Device reports error {errorCode.Data}.");
            _logger.Error(exception);
            return new Result(exception);
        }

        var units = GetDeviceParameter(PS145DeviceParameters.PressureUnits);
        if (units.Failure)
        {
            return units;
        }

        var pressureUnits = PS145Helpers.ProcessPressureUnitsValue(units.Data);
        if (pressureUnits.Failure)
        {
            return pressureUnits;
        }

        // Set before the serial number read, so a failure there still leaves the new units in use.
        _pressureUnits = pressureUnits.Data;
        return GetSerialNumber();
    }

    public Result<Pressure> GetPressure()
    {
        var query = QueryInt(CalbedorCommand.GetPressure, PressureDataBytes);
        if (query.Failure)
        {
            _logger.Error(_loggerHeader + "Failed to query pressure.");
            return new Result<Pressure>(query.Exception!);
        }

        // The units are the ones stored by Initialize and are not read again on each call.
        return new Pressure(PS145Helpers.ProcessPressureValue(query.Data), _pressureUnits);
    }

    /// <summary>
    /// Uses the base class's string read, with SystemStringExpectedBytes as its expected length.
    /// </summary>
    public Result<string> GetSerialNumber() => GetSerialNumber(SystemStringExpectedBytes);

    public Result<string> GetInternalSerialNumber()
    {
        // Read as a device parameter, unlike GetSerialNumber, which goes through the base class's
        // string read.
        var query = GetDeviceParameter(PS145DeviceParameters.InternalSerialNumber);
        if (query.Failure)
        {
            return new Result<string>(query.Exception!);
        }

        return PS145Helpers.ProcessInternalSerialNumber(query.Data);
    }

    public Result SetDeviceAddress(DeviceAddress deviceAddress) =>
        SetDeviceAddress(deviceAddress.Address, MinimumI2CAddress.Address, MaximumI2CAddress.Address);
}
