/*
 * Creates System.IO.Ports.SerialPort instances from either a device config or a bare port name,
 * first turning a numeric port name into the COM form. A setting is not assigned if the config
 * leaves it null or gives text that does not parse to the matching enum, so the SerialPort default
 * stays in force. DefaultEncoding is shared by the byte and hex helpers for converting between
 * bytes and text.
 */
using System.IO.Ports;
using System.Text;
using ObveZa.UnitModels;
using Parity = System.IO.Ports.Parity;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;

namespace ObveZa.SerialDeviceModels.Helpers
{
    public static class SerialPortHelpers
    {
        public const string ComPortHeader = "COM";
        /// <summary>
        /// Latin1 maps each of the 256 byte values to one character, so bytes decoded and
        /// re-encoded with it come back unchanged.
        /// </summary>
        public static readonly Encoding DefaultEncoding = Encoding.GetEncoding("Latin1");

        public static string FormatPortName(string portName)
        {
            // int.TryParse accepts surrounding spaces and a sign, and the original text is
            // appended as given, so 3 gives COM3 while COM3 or a device path passes through
            // unchanged.
            var success = int.TryParse(portName, out var numericPortName);
            
            if (!success) // Just return the port name if a number wasn't input
            {
                return portName;
            }

            return ComPortHeader + portName; // Format port name if a number is input.
        }

        public static SerialPort CreateSerialPort(this IDeviceConfig deviceConfig, int fallbackBaudRate)
        {
            if (deviceConfig is null)
            {
                throw new ArgumentNullException("DeviceConfig is null, cannot create serial port.");
            }
            
            var serialPort = new SerialPort();
            
            // A blank CommPort leaves the SerialPort's own default port name in place.
            if (!string.IsNullOrWhiteSpace(deviceConfig.CommPort))
            {
                var formattedPortName = FormatPortName(deviceConfig.CommPort);
                serialPort.PortName = formattedPortName;
            }
                
            serialPort.BaudRate = deviceConfig.BaudRate ?? fallbackBaudRate;

            // Enum.TryParse is case-sensitive here and returns false for null, so the text must
            // match a member name such as Even exactly.
            var parityParseSuccess = Enum.TryParse(
                deviceConfig.Parity, out System.IO.Ports.Parity parity);
            
            if (parityParseSuccess)
            {
                serialPort.Parity = parity;
            }

            if (deviceConfig.DataBits != null)
            {
                serialPort.DataBits = (int)deviceConfig.DataBits;
            }
                
            var flowControlParseSuccess = Enum.TryParse(
                deviceConfig.FlowControl, out Handshake handshake);
            
            if (flowControlParseSuccess)
            {
                serialPort.Handshake = handshake;
            }
                
            var stopBitsParseSuccess = Enum.TryParse(
                deviceConfig.StopBits, out StopBits stopBits);

            if (stopBitsParseSuccess)
            {
                serialPort.StopBits = stopBits;
            }
                
            if (deviceConfig.RtsEnable is not null)
            {
                serialPort.RtsEnable = (bool)deviceConfig.RtsEnable;
            }

            if (deviceConfig.DtrEnable is not null)
            {
                serialPort.DtrEnable = (bool)deviceConfig.DtrEnable;
            }

            return serialPort;
        }
        
        public static SerialPort CreateSerialPort(string portName, int? baudRate = null)
        {
            var serialPort = new SerialPort();

            var formattedPortName = SerialPortHelpers.FormatPortName(portName);
            serialPort.PortName = formattedPortName;
            
            if (baudRate.HasValue)
            {
                serialPort.BaudRate = baudRate.Value;
            }

            return serialPort;
        }
    }
}
