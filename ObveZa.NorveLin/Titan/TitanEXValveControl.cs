using System.IO.Ports;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;

namespace ObveZa.NorveLin.Titan
{
    public sealed class TitanEXValveControl : TitanBoard
    {
        public TitanEXValveControl(string deviceName, string portName, int deviceAddress = 32, int baudRate = 19200)
            : base(deviceName, portName, deviceAddress, baudRate)
        {
        }

        public TitanEXValveControl(string deviceName, SerialPort serialPort, int deviceAddress = 32)
            : base(deviceName, serialPort, deviceAddress)
        {
        }

        public TitanEXValveControl(string deviceName, ISerialInterface serialInterface, int deviceAddress = 32)
            : base(deviceName, serialInterface, deviceAddress)
        {
        }

        public TitanEXValveControl(IDeviceConfig deviceConfig, ISerialInterface serialInterface = null)
            : base(deviceConfig, serialInterface)
        {
        }
    }
}
