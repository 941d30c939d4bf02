/*
 * Names the HP model as a sealed subtype of the board that adds no behaviour of its own. Each
 * constructor passes its arguments straight to the matching board constructor, so position
 * setting, homing and status reads are those of the base board.
 */
using System.IO.Ports;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;

namespace ObveZa.NorveLin.Titan
{
    public sealed class TitanHPValveControl : TitanBoard
    {
        /// <summary>
        /// The default address and baud rate are constants inherited from the RheoLink base.
        /// </summary>
        public TitanHPValveControl(string deviceName, string portName, int deviceAddress = RheoLinkDefaultAddress, int baudRate = DefaultBaudRate)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public TitanHPValveControl(string deviceName, SerialPort serialPort, int deviceAddress = RheoLinkDefaultAddress)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public TitanHPValveControl(string deviceName, ISerialInterface serialInterface, int deviceAddress = RheoLinkDefaultAddress)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public TitanHPValveControl(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }
    }
}
