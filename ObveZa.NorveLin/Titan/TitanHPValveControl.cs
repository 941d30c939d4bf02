using System.IO.Ports;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;

namespace ObveZa.NorveLin.Titan
{
    public sealed class TitanHPValveControl : TitanBoard
    {
        public TitanHPValveControl(string deviceName, string portName, int deviceAddress = 32, int baudRate = 19200)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public TitanHPValveControl(string deviceName, SerialPort serialPort, int deviceAddress = 32)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public TitanHPValveControl(string deviceName, ISerialInterface serialInterface, int deviceAddress = 32)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public TitanHPValveControl(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }
    }
}
