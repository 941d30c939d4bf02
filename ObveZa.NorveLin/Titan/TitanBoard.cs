/*
 * Drives a valve over a RheoLink serial link by building valve-control operations on the base
 * board's position, status and home commands. Setting a position chains three base calls in a
 * fixed order: send the move, wait for motion to end, then read the status back and compare it
 * with the request. The first failing step stops the chain and its exception is returned. Homing
 * sends the home command and then waits. The constructors only forward their arguments to the base
 * board.
 */
using System;
using System.IO.Ports;
using ObveZa.NorveLin.RheoLink;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.SharedDevices.ValveControls;
using ObveZa.UnitModels;

namespace ObveZa.NorveLin.Titan
{
    public class TitanBoard : BaseRheoLinkBoard, IValveControl, IDevice
    {
        public TitanBoard(string deviceName, string portName, int deviceAddress = RheoLinkDefaultAddress, int baudRate = DefaultBaudRate)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public TitanBoard(string deviceName, SerialPort serialPort, int deviceAddress = RheoLinkDefaultAddress)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public TitanBoard(string deviceName, ISerialInterface serialInterface, int deviceAddress = RheoLinkDefaultAddress)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public TitanBoard(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }

        public Result<int> GetValvePosition()
        {
            // The board status value is used directly as the valve position.
            return GetStatus();
        }

        public Result<int> SetValvePosition(int position)
        {
            var setPositionResult = SetPosition(position);
            if (setPositionResult.Failure)
            {
                return new Result<int>(setPositionResult.Exception);
            }
            // Status is read only after this wait, so the comparison below checks the position
            // reported once the move has ended.
            var moveWaitResult = WaitForValveMove();
            if (moveWaitResult.Failure)
            {
                return new Result<int>(moveWaitResult.Exception);
            }
            var getStatusResult = GetValvePosition();
            if (getStatusResult.Failure)
            {
                return getStatusResult;
            }
             
            var currentPosition = getStatusResult.Data;
            // A mismatch turns a successful move into an error. For example, a request for 3 that
            // reads back 5 fails even though the send and the wait both succeeded.
            if(currentPosition != position)
            {
                return new Result<int>(new Exception("Set position action failed"));
            }
            return getStatusResult;
        }
        
        public Result HomeValve()
        {
            var homeResult = HomePosition();
            if (homeResult.Failure)
            {
                return new Result(homeResult.Exception);
            }
            var waitResult = WaitForValveMove();
            return waitResult;
        }

        /// <summary>
        /// Explicit interface implementation: IDevice callers get the base board's Name.
        /// </summary>
        string IDevice.Name => base.Name;
    }
}
