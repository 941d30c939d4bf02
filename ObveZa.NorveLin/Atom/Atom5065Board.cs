/*
 * Drives one Atom board model over the shared Atom command set. It fixes this model's default
 * address, string query lengths and address range. Status requests are checked against an 11-slot
 * window before they reach the base read. Each slot 0 to 10 has its own getter, which reads one
 * value, passes on any failure's exception and otherwise scales or converts the raw integer.
 * Setters check their ranges first and only then send, so an out-of-range value returns a logged
 * ArgumentException and nothing goes to the device.
 */
using System;
using System.IO.Ports;
using System.Linq;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Degassers;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.NorveLin.Atom
{
    public class Atom5065Board : AtomBoard
    {
        /// <summary>
        /// Used as the address by the first three constructors when the caller gives none.
        /// </summary>
        public const int DefaultAddress = 9;
        private const int MinFlowRate = 1;
        private const int MaxFlowRate = 10_000_000;
        private const int MinEfficiency = 60;
        private const int MaxEfficiency = 90;
        /// <summary>
        /// Together with the offset check in GetStatus, these bounds keep every request inside
        /// status slots 0 to 10, the slots read by the getters below.
        /// </summary>
        private const int MinStatusIndex = 0;
        private const int MaxStatusIndex = 10;
        private const int MinStatusLength = 1;
        private const int MaxStatusLength = 11;
        /// <summary>
        /// Passed as the bounds to the base SetDeviceAddress check rather than checked here.
        /// </summary>
        private const int MinDeviceAddress = 4;
        private const int MaxDeviceAddress = 123;
        /// <summary>
        /// Raw slot 7 is divided by this, so a reading of 1234 becomes 12.34.
        /// </summary>
        private const int InstantaneousVacuumScaleFactor = 100;
        private const int MotorSpeedScaleFactor = 10;
        /// <summary>
        /// Raw slot 3 is divided by this, so 57 becomes 5.7.
        /// </summary>
        private const int PulsationScaleFactor = 10;
        private const int PidScaleFactor = 10;
        /// <summary>
        /// Raw slot 6 is divided by this, so 250 becomes 2.5.
        /// </summary>
        private const int PidErrorScaleFactor = 100;

        /// <summary>
        /// The constructors only forward to AtomBoard, supplying DefaultAddress where the address
        /// is omitted.
        /// </summary>
        public Atom5065Board(string deviceName, string portName, int deviceAddress = DefaultAddress,
            int baudRate = DefaultBaudRate)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public Atom5065Board(string deviceName, SerialPort serialPort, int deviceAddress = DefaultAddress)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public Atom5065Board(string deviceName, ISerialInterface serialInterface,
            int deviceAddress = DefaultAddress)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public Atom5065Board(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }

        /// <summary>
        /// Reuses MaxStatusLength (11) as the number of string bytes to request from the base
        /// query.
        /// </summary>
        public override Result<string> GetFirmwarePartNumber()
        {
            int requestedDataBytes = MaxStatusLength;
            return GetFirmwarePartNumber(requestedDataBytes);
        }

        /// <summary>
        /// Delegates to the overload that takes a byte count, asking for 11 bytes.
        /// </summary>
        public Result<string> GetSystemModelNumber()
        {
            int requestedDataBytes = MaxStatusLength;
            return GetSystemModelNumber(requestedDataBytes);
        }

        public override Result<string> GetPCBPartNumber()
        {
            int requestedDataBytes = MaxStatusLength;
            return GetPCBPartNumber(requestedDataBytes);
        }

        /// <summary>
        /// Goes through the AtomBoard override, so a successful change is also saved and followed
        /// by a firmware reset.
        /// </summary>
        public Result SetDeviceAddress(byte deviceAddr)
        {
            return SetDeviceAddress(deviceAddr, MinDeviceAddress, MaxDeviceAddress);
        }

        /// <summary>
        /// Hides the base GetStatus, so calls made here with this class's type run these checks
        /// first. Example: start 8 with 4 values gives 12 &gt; 11 and is rejected without a query,
        /// while start 10 with 1 value gives 11 and passes.
        /// </summary>
        public Result<int[]> GetStatus(int startIndex, int numberOfValues = 1)
        {
            bool badStart = startIndex is < MinStatusIndex or > MaxStatusIndex;
            bool badLength = numberOfValues is < MinStatusLength or > MaxStatusLength;
            bool badOffset = startIndex + numberOfValues > MaxStatusLength;
            if (badStart || badLength || badOffset)
            {
                string msg = $"{_loggerHeader}Parameter Error: Get Status parameter is invalid.";
                var ex = new ArgumentException(msg);
                _logger.Error(ex);
                return new(ex);
            }

            return base.GetStatus(startIndex, numberOfValues);
        }

        /// <summary>
        /// Reads slot 0 and casts it to the enum. The cast does not check that the value is
        /// defined, so an unknown code comes through here and is only rejected by the lookup in
        /// GetSystemState.
        /// </summary>
        public Result<Atom5065SystemState> GetAtom5065SystemState()
        {
            const int index = 0;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            var systemState = (Atom5065SystemState)statusResults.Data.First();
            return systemState;
        }

        /// <summary>
        /// Translates the board-specific state through the helper's lookup table. A state with no
        /// entry becomes a logged failure and is not returned as a default value.
        /// </summary>
        public override Result<DegasserSystemState> GetSystemState()
        {
            var atom5065StateResult = GetAtom5065SystemState();
            if (atom5065StateResult.Failure)
            {
                return new(atom5065StateResult.Exception);
            }

            var state = atom5065StateResult.Data;
            bool wasMapped = AtomBoardHelpers.Atom5065ToDegasserState.TryGetValue(state, out var systemState);
            if (!wasMapped)
            {
                var ex = new Exception($"Atom 5065 state {state} cannot be mapped to degasser system state.");
                _logger.Error(ex);
                return new(ex);
            }

            return systemState;
        }

        /// <summary>
        /// Reads slot 1 and converts it with the shared pressure helper.
        /// </summary>
        public override Result<Pressure> GetActualVacuum()
        {
            const int index = 1;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            var vacuum = AtomBoardHelpers.ConvertDeviceIntegerToPressure(statusResults.Data.First());
            return vacuum;
        }

        /// <summary>
        /// Reads slot 2 and converts it with the RPM helper. Slot 5 uses the same helper.
        /// </summary>
        public override Result<double> GetActualMotorSpeed()
        {
            const int index = 2;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double motorSpeed = AtomBoardHelpers.ConvertDeviceIntegerToRPM(statusResults.Data.First());
            return motorSpeed;
        }

        /// <summary>
        /// Reads slot 3, divided by PulsationScaleFactor.
        /// </summary>
        public Result<double> GetPulsation()
        {
            const int index = 3;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double pulsation = (double)statusResults.Data.First() / PulsationScaleFactor;
            return pulsation;
        }

        /// <summary>
        /// Reads slot 4 and converts it with the same pressure helper as the actual vacuum.
        /// </summary>
        public Result<Pressure> GetPressureDelta()
        {
            const int index = 4;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            var pressureDelta = AtomBoardHelpers.ConvertDeviceIntegerToPressure(statusResults.Data.First());
            return pressureDelta;
        }

        /// <summary>
        /// Reads slot 5, which uses the same conversion as slot 2.
        /// </summary>
        public Result<double> GetInstantaneousMotorSpeed()
        {
            const int index = 5;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double motorSpeed = AtomBoardHelpers.ConvertDeviceIntegerToRPM(statusResults.Data.First());
            return motorSpeed;
        }

        /// <summary>
        /// Reads slot 6, divided by PidErrorScaleFactor.
        /// </summary>
        public Result<double> GetPidError()
        {
            const int index = 6;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double pidError = (double)statusResults.Data.First() / PidErrorScaleFactor;
            return pidError;
        }

        /// <summary>
        /// Reads slot 7 and returns it as a plain double divided by 100, not as a Pressure like
        /// slot 1.
        /// </summary>
        public Result<double> GetInstantaneousVacuum()
        {
            const int index = 7;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double vacuum = (double)statusResults.Data.First() / InstantaneousVacuumScaleFactor;
            return vacuum;
        }

        /// <summary>
        /// Reads slot 8 and returns the raw integer unscaled.
        /// </summary>
        public override Result<int> GetAdcCounts()
        {
            const int index = 8;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            var counts = statusResults.Data.First();
            return counts;
        }

        /// <summary>
        /// Reads slot 9 through the PID helper. Slot 10 below uses the same conversion.
        /// </summary>
        public Result<double> GetPidProportional()
        {
            const int index = 9;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double proportional = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResults.Data.First());
            return proportional;
        }

        /// <summary>
        /// Reads slot 10 through the PID helper.
        /// </summary>
        public Result<double> GetPidIntegral()
        {
            const int index = 10;
            var statusResults = GetStatus(index);
            if (statusResults.Failure)
            {
                return new(statusResults.Exception);
            }

            double integral = AtomBoardHelpers.ConvertDeviceIntegerToPIDValue(statusResults.Data.First());
            return integral;
        }

        /// <summary>
        /// Divides by the base PressureScaleFactor of 10, so a stored 1013 becomes 101.3.
        /// </summary>
        public Result<double> GetAmbientPressure()
        {
            var queryResult = GetParameter(CalbedorParameter.AmbientPressure);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Query Command Error: Get Ambient Pressure.");
                return new(queryResult.Exception);
            }

            double ambientPressure = (double)queryResult.Data / PressureScaleFactor;
            return ambientPressure;
        }

        /// <summary>
        /// The query result is returned as is. A failure is logged here and still handed back to
        /// the caller.
        /// </summary>
        public Result<int> GetEfficiency()
        {
            var queryResult = GetParameter(CalbedorParameter.Efficency);
            if (queryResult.Failure)
            {
                _logger.Error(_loggerHeader + "Query Command Error: Get Efficiency.");
            }

            return queryResult;
        }

        /// <summary>
        /// Always returns a failed Result with NotSupportedException for this model, without any
        /// device traffic.
        /// </summary>
        public override Result<Pressure> GetVacuumReadyThreshold()
        {
            string msg = $"{_loggerHeader}{nameof(GetVacuumReadyThreshold)} is not supported for " +
                         $"{nameof(Atom5065Board)}.";
            var ex = new NotSupportedException(msg);
            _logger.Error(ex);
            return new(ex);
        }

        /// <summary>
        /// Converts with the pressure helper before writing, whereas GetAmbientPressure reads the
        /// value back by dividing by 10.
        /// </summary>
        public Result SetAmbientPressure(Pressure ambientPressure)
        {
            var pressureInt = AtomBoardHelpers.ConvertPressureToDeviceInteger(ambientPressure);
            var result = SetParameter(CalbedorParameter.AmbientPressure, pressureInt);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Send Command Error: Set Ambient Pressure.");
            }

            return result;
        }

        /// <summary>
        /// Accepts 60 to 90 inclusive. Anything else fails before SetParameter is called.
        /// </summary>
        public Result SetEfficiency(int efficiency)
        {
            if (efficiency is < MinEfficiency or > MaxEfficiency)
            {
                string msg = _loggerHeader + "Parameter Error: Set Efficiency parameter is invalid.";
                var ex = new ArgumentException(msg);
                _logger.Error(ex);
                return new(ex);
            }

            var result = SetParameter(CalbedorParameter.Efficency, efficiency);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Send Command Error: Set Efficiency.");
            }

            return result;
        }

        /// <summary>
        /// Accepts 1 to 10,000,000 inclusive. The value is encoded to bytes by the helper and sent
        /// directly under the SetFlowRate command, not through SetParameter.
        /// </summary>
        public Result SetFlowRate(int flowRate)
        {
            const byte address = CalbedorCommand.SetFlowRate;
            if (flowRate is < MinFlowRate or > MaxFlowRate)
            {
                var ex = new ArgumentException(_loggerHeader + "Parameter Error: Set Flow Rate parameter is invalid.");
                _logger.Error(ex);
                return new(ex);
            }

            byte[] bytes = CalbedorBoardHelpers.ConvertIntToBytes(flowRate);
            var result = Send(address, bytes);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Send Command Error: Set Flow Rate.");
            }

            return result;
        }

        /// <summary>
        /// Sends a leading 0 byte followed by the mode's underlying byte value.
        /// </summary>
        public Result SetStandby(AtomStandbyMode mode)
        {
            const byte address = CalbedorCommand.SetStandby;
            var result = Send(address, 0, (byte)mode);
            if (result.Failure)
            {
                _logger.Error(_loggerHeader + "Send Command Error: Set Standby.");
            }

            return result;
        }
    }
}
