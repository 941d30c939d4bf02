using System;
using System.Xml.Serialization;

namespace ObveZa.SharedDevices.Configs
{
    /// <summary>
    /// Configuration for a device on a test stand.
    /// </summary>
    public interface IDeviceConfig
    {
        /// <summary>
        /// Name of the device.
        /// Ex: "DMM1", "Sealing_Plate_LED_Light", "PMEG_Supply", "
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Type of device. Should map to a concrete device from an enum.
        /// Ex: "AgilentMultimeter", "Tektronix320"
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Delay in seconds, if applicable.
        /// Recommend 150 milliseconds (use 0.15)
        /// </summary>
        double? ReadDelayInSeconds { get; set; }

        /// <summary>
        /// Communications receive delay/sleep in seconds, if applicable.
        /// </summary>
        double? ReceiveDelayInSeconds { get; set; }

        /// <summary>
        /// Read timeout in seconds, if applicable.
        /// </summary>
        /// <remarks>
        /// Though some devices require at least 2 seconds,
        /// 5 seconds recommended for lower baud rates (9600).
        /// </remarks>
        double? ReceiveTimeoutInSeconds { get; set; }

        /// <summary>
        /// Serial/rs232 communications port, if any (case insensitive).
        /// Ex: "COM1", "com2"
        /// </summary>
        string CommPort { get; set; }

        /// <summary>
        /// Serial/rs232 baud rate, if any (case insensitive).
        /// Ex: 9600, 19200
        /// </summary>
        int? BaudRate { get; set; }

        /// <summary>
        /// For devices on a shared bus, like RS485 communications networks
        /// </summary>
        string BusHostName { get; }

        /// <summary>
        /// For devices on a bus, an address is used to communicate to specified device on bus.
        /// </summary>
        int? DeviceAddress { get; set; }

        /// <summary>
        /// The serial protocol/mode the device uses
        /// Ex: "A", "BINARY", "ASCII"
        /// </summary>
        string SerialProtocolType { get; set; }

        /// <summary>
        /// For serial communications, the new line/end character the device uses
        /// Ex: "\r"
        /// </summary>
        string SerialNewLine { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the number of data bits in the frame.
        /// Ex: 7, 8
        /// </summary>
        int? DataBits { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the flow control.
        /// Ex: None, Hardware, Software, XOnXOff
        /// </summary>
        public string FlowControl { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the parity.
        /// Ex: None, Odd, Even, Mark, Space
        /// </summary>
        string Parity { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the number of stop bits in the frame.
        /// Ex: One, OnePointFive, Two, None
        /// </summary>
        string StopBits { get; set; }

        /// <summary>
        /// For serial communications/RS232, set whether to active Data Terminal Ready (DTR).
        /// </summary>
        bool? DtrEnable { get; set; }

        /// <summary>
        /// For serial communications/RS232, set whether to active Request To Send (RTS)
        /// </summary>
        bool? RtsEnable { get; set; }


        /// <summary>
        /// TCP/IP address of the device; local or network-wide.
        /// Ex: "192.168.0.105"
        /// </summary>
        string IPAddress { get; set; }

        /// <summary>
        /// Port that the device is hosted on or to connect to.
        /// </summary>
        int? TcpPort { get; set; }
    }
}
