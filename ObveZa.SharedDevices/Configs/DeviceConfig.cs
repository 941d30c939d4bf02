using System;
using System.Xml.Serialization;

namespace ObveZa.SharedDevices.Configs
{
    /// <summary>
    /// Configuration for a device on a test stand.
    /// </summary>
    public class DeviceConfig : IDeviceConfig
    {
        /// <summary>
        /// Name of the device.
        /// Ex: "DMM1", "Sealing_Plate_LED_Light", "PMEG_Supply", "
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of device. Should map to a concrete device from an enum.
        /// Ex: "AgilentMultimeter", "Tektronix320"
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Delay in seconds, if applicable.
        /// Recommend 150 milliseconds (use 0.15)
        /// </summary>
        public double? ReadDelayInSeconds { get; set; }

        /// <summary>
        /// Communications receive delay/sleep in seconds, if applicable.
        /// </summary>
        public double? ReceiveDelayInSeconds { get; set; }

        /// <summary>
        /// Read timeout in seconds, if applicable.
        /// </summary>
        /// <remarks>
        /// Though some devices require at least 2 seconds,
        /// 5 seconds recommended for lower baud rates (9600).
        /// </remarks>
        public double? ReceiveTimeoutInSeconds { get; set; }

        /// <summary>
        /// Serial/rs232 communications port, if any (case insensitive).
        /// Ex: "COM1", "com2"
        /// </summary>
        public string CommPort { get; set; }

        /// <summary>
        /// Serial/rs232 baud rate, if any (case insensitive).
        /// Ex: 9600, 19200
        /// </summary>
        [XmlElement("Baud")]
        public int? BaudRate { get; set; }

        /// <summary>
        /// For devices on a shared bus, like RS485 communications networks
        /// </summary>
        public string BusHostName { get; set; }

        /// <summary>
        /// For devices on a bus, an address is used to communicate to specified device on bus.
        /// </summary>
        public int? DeviceAddress { get; set; }

        /// <summary>
        /// The serial protocol/mode the device uses
        /// Ex: "A", "BINARY", "ASCII"
        /// </summary>
        public string SerialProtocolType { get; set; }

        /// <summary>
        /// For serial communications, the new line/end character the device uses
        /// Ex: "\r"
        /// </summary>
        public string SerialNewLine { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the number of data bits in the frame.
        /// Ex: 7, 8
        /// </summary>
        public int? DataBits { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the flow control.
        /// Ex: None, Hardware, Software, XOnXOff
        /// </summary>
        public string FlowControl { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the parity.
        /// Ex: None, Odd, Even, Mark, Space
        /// </summary>
        public string Parity { get; set; }

        /// <summary>
        /// For serial communications/RS232, set the number of stop bits in the frame.
        /// Ex: One, OnePointFive, Two, None
        /// </summary>
        public string StopBits { get; set; }

        /// <summary>
        /// For serial communications/RS232, set whether to active Data Terminal Ready (DTR).
        /// </summary>
        public bool? DtrEnable { get; set; }

        /// <summary>
        /// For serial communications/RS232, set whether to active Request To Send (RTS)
        /// </summary>
        public bool? RtsEnable { get; set; }


        /// <summary>
        /// TCP/IP address of the device; local or network-wide.
        /// Ex: "192.168.0.105"
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Port that the device is hosted on or to connect to.
        /// </summary>
        public int? TcpPort { get; set; }
    }
}
