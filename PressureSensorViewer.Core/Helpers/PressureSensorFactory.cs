/*
 * Probes one I2C address on a CALBEDOR dongle for a pressure sensor, trying the PS200 driver first
 * and falling back to PS145. Each probe builds the driver and calls Connect. An exception from the
 * constructor becomes a failed Result, while a failed Connect becomes a Result holding null data.
 * A PS200 that connects is accepted only if ConfirmPS200Exists sees differing replies to two
 * commands; otherwise the PS145 probe runs and its outcome is returned as is.
 */
using ObveZa.PressureMeterDevices;
using ObveZa.PressureMeterDevices.PS145;
using ObveZa.PressureMeterDevices.PS200;
using ObveZa.PressureMeterDevices.PS200.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.UnitModels;
using System;

namespace PressureSensorViewer.Core.Helpers
{
    public static class PressureSensorFactory
    {
        public static Result<IPressureSensor> CheckForPressureSensor(CALBEDORDongle dongle, int i2cAddress, string deviceName)
        {
            var ps200Result = CheckForPS200(dongle, i2cAddress, deviceName);
            if(ps200Result.Failure)
            {
                // A constructor exception stops the search here, so the PS145 probe is not tried.
                return new Result<IPressureSensor>(ps200Result.Exception!);
            }

            var ps200 = ps200Result.Data;
            // Null data means the PS200 did not connect. That case and a failed confirmation both
            // fall through to the PS145 probe.
            if( ps200 != null && ConfirmPS200Exists(ps200))
            {
                return new Result<IPressureSensor>(ps200);
            }

            var ps145Result = CheckForPS145(dongle, i2cAddress, deviceName);
            if(ps145Result.Failure)
            {
                return new Result<IPressureSensor>(ps145Result.Exception!);
            }

            var ps145 = ps145Result.Data;

            // Data is null here when the PS145 did not connect, and that null is handed on as the
            // result's data; the null-forgiving operator does not change the value.
            return new Result<IPressureSensor>(ps145!);            
        }

        private static Result<PS145PressureSensor> CheckForPS145(CALBEDORDongle dongle, int i2cAddress, string deviceName)
        {
            PS145PressureSensor ps145;
            try
            {
                ps145 = new PS145PressureSensor(deviceName, dongle, i2cAddress);
            }
            catch(Exception ex)
            {
                return new Result<PS145PressureSensor>(ex);
            }

            var result = ps145.Connect();
            if(result.Failure)
            {
                // A failed Connect is reported as null data rather than as an exception, which
                // lets the caller move on to the next driver type.
                return new Result<PS145PressureSensor>((PS145PressureSensor?)null);
            }

            // Converted implicitly to a Result holding the connected driver.
            return ps145;
        }

        private static Result<PS200PressureSensor> CheckForPS200(CALBEDORDongle dongle, int i2cAddress, string deviceName)
        {
            PS200PressureSensor ps200;
            try
            {
                ps200 = new PS200PressureSensor(deviceName, dongle, i2cAddress);
            }
            catch(Exception ex)
            {
                return new Result<PS200PressureSensor>(ex);
            }

            var result = ps200.Connect();
            if(result.Failure)
            {
                return new Result<PS200PressureSensor>((PS200PressureSensor?)null);
            }

            return ps200;
        }

        /// <summary>
        /// Sends GetSerialNumber and then EnterPressureReadingMode, reading four bytes after each.
        /// It returns true only when both queries succeed, both replies have at least four bytes,
        /// and the replies differ in some byte among the first four.
        /// </summary>
        private static bool ConfirmPS200Exists(PS200PressureSensor ps200PressureSensor)
        {
            const int bytesToRead = 0x04;
            var deviceAddress = ps200PressureSensor.DeviceAddress;

            var writePacket = PS200CommandHelpers.BuildWritePacket(PS200Command.GetSerialNumber);
            var serialNumberResponse = ps200PressureSensor.I2CHost.Query(deviceAddress, writePacket, bytesToRead);
            if(serialNumberResponse.Failure)
            {
                return false;
            }

            writePacket = PS200CommandHelpers.BuildWritePacket(PS200Command.EnterPressureReadingMode);
            var pressureResponse = ps200PressureSensor.I2CHost.Query(deviceAddress, writePacket, bytesToRead);
            if(pressureResponse.Failure)
            {
                return false;
            }

            var serialNumberData = serialNumberResponse.Data!;
            // A short reply, for example two bytes when four were asked for, counts as no PS200.
            if(serialNumberData.Length < bytesToRead)
            {
                return false;
            }

            var pressureData = pressureResponse.Data!;
            if(pressureData.Length < bytesToRead)
            {
                return false;
            }

            // If all four bytes match, for example 00 00 00 00 for both commands, the device is
            // treated as not a PS200.
            for(var i = 0; i < bytesToRead; i++)
            {
                if(serialNumberData[i] != pressureData[i])
                {
                    return true;
                }
            }

            return false;
        }        
    }
}
