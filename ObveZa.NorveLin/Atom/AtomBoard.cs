/*
 * Abstract base for Atom degasser boards on the Calbedor serial protocol, meeting the degasser
 * firmware interface while leaving model-specific getters abstract. It adds pump control,
 * parameter reads and writes with scaling or seconds conversion, raw status block reads and
 * factory force commands. Device address and baud rate changes are made persistent by running the
 * base change, then SaveParameters, then ResetFirmware, and the sequence stops at the first failed
 * step. Operations report through Result values and log on failure instead of throwing.
 */
using System;
using System.IO.Ports;
using System.Linq;
using ObveZa.NorveLin.Calbedor;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Degassers;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.NorveLin.Atom
{
    public abstract class AtomBoard : BaseCalbedorBoard, IDegasserFirmware
    {
        /// <summary>
        /// The only control values SetControl allows. PumpOn also serves as the upper bound in that
        /// check.
        /// </summary>
        private const byte PumpOn = 1;
        private const byte PumpOff = 0;
        /// <summary>
        /// The device keeps pressures as tenths: setpoints are multiplied by 10 on write, and
        /// vacuum readings are divided by 10 on read.
        /// </summary>
        protected const int PressureScaleFactor = 10;
        protected const int RpmScaleFactor = 10;

        /// <summary>
        /// The constructors only forward their arguments to BaseCalbedorBoard.
        /// </summary>
        public AtomBoard(string deviceName, string portName, int deviceAddress, int baudRate = DefaultBaudRate)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public AtomBoard(string deviceName, SerialPort serialPort, int deviceAddress)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public AtomBoard(string deviceName, ISerialInterface serialInterface, int deviceAddress)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public AtomBoard(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }

        /// <summary>
        /// Subclasses supply these, for example with model-specific string lengths and status
        /// slots.
        /// </summary>
        public abstract Result<string> GetPCBPartNumber();
        public abstract Result<string> GetFirmwarePartNumber();
        public abstract Result<DegasserSystemState> GetSystemState();
        public abstract Result<Pressure> GetActualVacuum();
        public abstract Result<double> GetActualMotorSpeed();
        public abstract Result<Pressure> GetVacuumReadyThreshold();
        public abstract Result<int> GetAdcCounts();

        /// <summary>
        /// A failed save returns at once, so the reset is not attempted and the new address may not
        /// survive a power cycle.
        /// </summary>
        public override Result SetDeviceAddress(byte deviceAddr, int minDeviceAddress, int maxDeviceAddress)
        {
            var result = base.SetDeviceAddress(deviceAddr, minDeviceAddress, maxDeviceAddress);
            if (result.Failure)
            {
                return result;
            }

            result = SaveParameters();
            if (result.Failure)
            {
                return result;
            }

            result = ResetFirmware();
            return result;
        }

        /// <summary>
        /// Over I2C the request is refused with InvalidOperationException before anything is sent.
        /// Otherwise it follows the same change, save and reset sequence as the address.
        /// </summary>
        public override Result SetBaudRate(CalbedorBaud baudRate)
        {
            if (IsUsingI2C)
            {
                var ex = new InvalidOperationException(_loggerHeader + "Error: Baud rate can only be set for UART communication.");
                _logger.Error(ex);
                return new(ex);
            }

            var result = base.SetBaudRate(baudRate);
            if (result.Failure)
            {
                return result;
            }

            result = SaveParameters();
            if (result.Failure)
            {
                return result;
            }

            result = ResetFirmware();
            return result;
        }

        /// <summary>
        /// Only 0 or 1 are accepted, and since the parameter is a byte, negatives cannot occur. The
        /// value is sent after a leading 0 byte.
        /// </summary>
        public Result SetControl(byte control)
        {
            const byte address = CalbedorCommand.SetControl;
            if (control > PumpOn)
            {
                var ex = new ArgumentException(_loggerHeader + "Failed to set control, parameter is invalid.");
                _logger.Error(ex);
                return new(ex);
            }

            var result = Send(address, 0, control);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to set degasser control.");
            }

            return result;
        }

        public Result StartPump()
        {
            return SetControl(PumpOn);
        }

        public Result StopPump()
        {
            return SetControl(PumpOff);
        }

        /// <summary>
        /// Sends the save command with a single 0 data byte. The address and baud setters call it
        /// before resetting.
        /// </summary>
        public Result SaveParameters()
        {
            const byte address = CalbedorCommand.SaveParameters;
            var result = Send(address, 0);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to save parameters on device.");
            }

            return result;
        }

        /// <summary>
        /// Expects a 4-byte integer and divides it by 10, so 253 becomes 25.3.
        /// </summary>
        public Result<double> GetVacuumPressure()
        {
            const int responseDataBytes = 4;
            const byte address = CalbedorCommand.GetPressure;
            var queryResult = QueryInt(address, responseDataBytes);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get vacuum pressure.");
                return new(queryResult.Exception);
            }

            double vacuum = (double)queryResult.Data / PressureScaleFactor;
            return vacuum;
        }

        /// <summary>
        /// The byte count comes from the subclass, for example 11 for Atom5065Board.
        /// </summary>
        protected Result<string> GetPCBPartNumber(int requestedDataBytes)
        {
            const byte address = CalbedorCommand.GetPcbPN;
            var queryResult = QueryString(address, requestedDataBytes);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get PCBA part number.");
            }

            return queryResult;
        }

        /// <summary>
        /// Always requests 11 bytes, regardless of model.
        /// </summary>
        public Result<string> GetPCBSerialNumber()
        {
            const int requestedDataBytes = 11;
            const byte address = CalbedorCommand.GetPcbSN;
            var queryResult = QueryString(address, requestedDataBytes);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get PCBA serial number.");
            }

            return queryResult;
        }

        /// <summary>
        /// Always requests 2 bytes.
        /// </summary>
        public Result<string> GetPCBRevision()
        {
            const int requestedDataBytes = 2;
            const byte address = CalbedorCommand.GetPcbRev;
            var queryResult = QueryString(address, requestedDataBytes);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get PCBA revision.");
            }

            return queryResult;
        }

        /// <summary>
        /// Converted with the same helper used for status pressures.
        /// </summary>
        public Result<Pressure> GetSetPoint()
        {
            var queryResult = GetParameter(CalbedorParameter.SetPoint);
            if (queryResult.Failure)
            {
                _logger.Error("Query Command Error: Get Set Point ");
                return new(queryResult.Exception);
            }

            var setPoint = AtomBoardHelpers.ConvertDeviceIntegerToPressure(queryResult.Data);
            return setPoint;
        }

        /// <summary>
        /// The device value is a whole number of seconds, so 120 becomes a two-minute TimeSpan.
        /// </summary>
        public Result<TimeSpan> GetPumpDownTimeout()
        {
            var queryResult = GetParameter(CalbedorParameter.PDTimeout);
            if (queryResult.Failure)
            {
                _logger.Error("Query Command Error: Get Pump Down Timeout");
                return new(queryResult.Exception);
            }

            int seconds = queryResult.Data;
            var timeout = TimeSpan.FromSeconds(seconds);
            return timeout;
        }

        public Result<TimeSpan> GetErrorTimeout()
        {
            var queryResult = GetParameter(CalbedorParameter.ErrorTimeout);
            if (queryResult.Failure)
            {
                _logger.Error("Query Command Error: Get Error Timeout");
                return new(queryResult.Exception);
            }

            int seconds = queryResult.Data;
            var timeout = TimeSpan.FromSeconds(seconds);
            return timeout;
        }

        /// <summary>
        /// Divided by RpmScaleFactor, so 35000 becomes 3500.0.
        /// </summary>
        public Result<double> GetMaximumRpm()
        {
            var queryResult = GetParameter(CalbedorParameter.MaxPIDRPM);
            if (queryResult.Failure)
            {
                _logger.Error("Query Command Error: Get Maximum RPM");
                return new(queryResult.Exception);
            }

            double maxRpm = (double)queryResult.Data / RpmScaleFactor;
            return maxRpm;
        }

        /// <summary>
        /// Takes a plain integer and scales it by 10 before writing, so 50 is stored as 500, while
        /// GetSetPoint returns a Pressure.
        /// </summary>
        public Result SetSetpoint(int setPoint)
        {
            int scaledPressure = setPoint * PressureScaleFactor;
            var result = SetParameter(CalbedorParameter.SetPoint, scaledPressure);
            if (result.Failure)
            {
                _logger.Error("Send Command Error: Set Setpoint");
            }

            return result;
        }

        /// <summary>
        /// The int cast drops fractional seconds, so 90.7 s is written as 90.
        /// </summary>
        public Result SetPumpDownTimeout(TimeSpan timeout)
        {
            var targetSeconds = (int)timeout.TotalSeconds;
            var result = SetParameter(CalbedorParameter.PDTimeout, targetSeconds);
            if (result.Failure)
            {
                _logger.Error("Send Command Error: Set Pump Down Timeout");
            }

            return result;
        }

        public Result SetErrorTimeout(TimeSpan timeout)
        {
            var targetSeconds = (int)timeout.TotalSeconds;
            var result = SetParameter(CalbedorParameter.ErrorTimeout, targetSeconds);
            if (result.Failure)
            {
                _logger.Error("Send Command Error: Set Error Timeout");
            }

            return result;
        }

        /// <summary>
        /// The request is {count, start}, and 2 reply bytes are expected per value. Example: start
        /// 1 with 3 values sends {3, 1} and expects 6 bytes, which decode to three 16-bit values.
        /// There is no range check here; Atom5065Board adds one by hiding this method. An empty
        /// reply and a decoding exception each return a logged failure.
        /// </summary>
        public Result<int[]> GetStatus(int startIndex, int numberOfValues = 1)
        {
            const int bytesPerValue = 2;
            int byteCount = numberOfValues * bytesPerValue;
            var bytes = new[] { (byte)numberOfValues, (byte)startIndex };
            const byte address = CalbedorCommand.GetStatus;
            var statusResult = Query(address, bytes, byteCount);
            if (statusResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to get status bytes.");
                return new(statusResult.Exception);
            }

            byte[] statusBytes = statusResult.Data;
            if (!statusBytes.Any())
            {
                var ex = new Exception(_loggerHeader + "Failed to set device address, status byte is empty");
                _logger.Error(ex);
                return new(ex);
            }

            try
            {
                var status = CalbedorBoardHelpers.ConvertByteArrayToInt16Array(statusBytes);
                return status;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new(ex);
            }
        }

        /// <summary>
        /// Sends the parameter byte followed by the value byte under the factory command. The force
        /// methods below all use parameter 1.
        /// </summary>
        public Result FactoryTest(byte parameter, byte value)
        {
            var bytes = new[] { parameter, value };
            const byte address = CalbedorCommand.FactoryCommand;
            var result = Send(address, bytes);
            if (result.Failure)
            {
                _logger.Error($"Send Command Error: Factory Test");
            }

            return result;
        }

        /// <summary>
        /// Both ForceErrorOutputOff and Force100RPMOff route here and send the same Off option.
        /// </summary>
        public Result ForceOff()
        {
            const byte param = 1;
            const byte value = (byte)AtomForceOption.Off;
            return FactoryTest(param, value);
        }

        public Result ForceErrorOutput()
        {
            const byte param = 1;
            const byte value = (byte)AtomForceOption.ErrorOutputOn;
            return FactoryTest(param, value);
        }

        public Result ForceErrorOutputOff()
        {
            return ForceOff();
        }

        public Result Force100RPM()
        {
            const byte param = 1;
            const byte value = (byte)AtomForceOption.Force100RPM;
            return FactoryTest(param, value);
        }

        public Result Force100RPMOff()
        {
            return ForceOff();
        }

        /// <summary>
        /// Always returns a failed Result with NotSupportedException and sends nothing.
        /// </summary>
        public Result Force100Millivolt()
        {
            var ex = new NotSupportedException("Force100Millivolt is not supported for " + Name);
            _logger.Error(ex);
            return new(ex);
        }
    }
}
