// Stand-in for a CALBEDOR board (hardware not available here). It answers the CALBEDOR packet protocol that
// CALBEDORProtocolMessage builds and CALBEDORProtocolHelpers parses: request LEN CMD DEV ARGS CRC (the CRC
// also covers the board's address), reply STATUS LEN DATA CRC. It sits on the dongle stand-in's I2C bus, or
// on its own pseudo-terminal through CalbedorUartStandIn.
using System.Buffers.Binary;
using System.Text;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.Helpers;

namespace DeviceStandIns;

/// <summary>
/// Plays a CALBEDOR board: identity strings, parameters, address, baud rate, command status, solenoids and analog
/// signals.
/// </summary>
public class CalbedorBoardStandIn(int address) : II2CDevice
{
    private static readonly Dictionary<byte, byte> StringSetters = new()
    {
        [CalbedorCommand.SetPartNumber] = CalbedorCommand.GetPartNumber,
        [CalbedorCommand.SetSerialNumber] = CalbedorCommand.GetSerialNumber,
        [CalbedorCommand.SetRevision] = CalbedorCommand.GetRevision,
    };
    private static readonly Dictionary<byte, int> DefaultParameters = new()
    {
        [CalbedorParameter.AnalogPressureRange] = 100, [CalbedorParameter.AnalogPressureSensorFullScale] = 4500,
        [CalbedorParameter.AnalogPressureSensorZero] = 500, [CalbedorParameter.SolenoidSlamTime] = 100,
        [CalbedorParameter.SolenoidHoldDutyCycle] = 50, [CalbedorParameter.ADCReferenceVoltage] = 0,
        [CalbedorParameter.DACReferenceVoltage] = 0,
    };

    private byte[] _reply = [];
    private CalbedorStatusByte _commandStatus = CalbedorStatusByte.Completed;

    public int Address { get; private set; } = address;
    public Dictionary<byte, string> Strings { get; } = new()
    {
        [CalbedorCommand.GetVendor] = "CALB", [CalbedorCommand.GetFirmware] = "FW-5000",
        [CalbedorCommand.GetFirmwareRevision] = "B2", [CalbedorCommand.GetPartNumber] = "CAL-BOARD",
        [CalbedorCommand.GetSerialNumber] = "SN00042", [CalbedorCommand.GetRevision] = "A1",
        [CalbedorCommand.GetPcbPN] = "PCB-77", [CalbedorCommand.GetPcbSN] = "PCB0042", [CalbedorCommand.GetPcbRev] = "C3",
    };
    public Dictionary<byte, int> Parameters { get; } = new(DefaultParameters);
    public Dictionary<byte, int> DeviceParameters { get; } = [];
    public byte[] ManufactureDate { get; private set; } = [24, 5, 17];
    public byte[] DeviceStatus { get; set; } = new byte[5];
    public bool[] Solenoids { get; } = new bool[11];
    public int[] AnalogOutputs { get; } = new int[2];
    public int[] AdcCounts { get; } = new int[5];
    public int Resets { get; private set; }
    public CalbedorBaud BaudRate { get; private set; } = CalbedorBaud.Baud115200;

    public void Write(byte[] data) => _reply = Handle(data);

    public byte[] Read(int count) => [.. _reply.Take(count), .. Enumerable.Repeat((byte)0xFF, Math.Max(0, count - _reply.Length))];

    /// <summary>Answers one request packet.</summary>
    public byte[] Handle(byte[] packet)
    {
        if (packet.Length < 5 || packet[0] != packet.Length)
        {
            return Reply(CalbedorStatusByte.IncorrectPacketSize);
        }

        byte[] addressed = [(byte)Address, .. packet[..^2]];
        if (!addressed.CalculateCRC().SequenceEqual(packet[^2..]))
        {
            return Reply(CalbedorStatusByte.BadCRC);
        }

        var data = Execute(packet[1], packet[2], packet[3..^2], out var status);
        if (packet[1] != CalbedorCommand.GetCommandStatus)
        {
            _commandStatus = status;
        }

        return Reply(status, data);
    }

    /// <summary>Carries out a command; a derived board adds its own commands and falls back on this.</summary>
    protected virtual byte[] Execute(byte command, byte deviceNumber, byte[] arguments, out CalbedorStatusByte status)
    {
        status = CalbedorStatusByte.Completed;
        switch (command)
        {
            case CalbedorCommand.GetVendor or CalbedorCommand.GetFirmwareRevision or CalbedorCommand.GetRevision
                or CalbedorCommand.GetPcbRev:
                return Encoding.ASCII.GetBytes(Strings[command]);
            case var _ when Strings.TryGetValue(command, out var text):
                return [(byte)(text.Length + 2), .. Encoding.ASCII.GetBytes(text), 0];
            case var _ when StringSetters.TryGetValue(command, out var getter):
                Strings[getter] = Encoding.ASCII.GetString(arguments[1..^1]);
                return [];
            case CalbedorCommand.GetManufactureDate:
                return ManufactureDate;
            case CalbedorCommand.SetManufactureDate:
                ManufactureDate = arguments;
                return [];
            case CalbedorCommand.SetAddress:
                Address = arguments[0];
                return [];
            case CalbedorCommand.Reset:
                Resets++;
                return [];
            case CalbedorCommand.GetCommandStatus:
                return [(byte)_commandStatus];
            case CalbedorCommand.SetBaudRate when arguments.Length == 1 && Enum.IsDefined((CalbedorBaud)arguments[0]):
                BaudRate = (CalbedorBaud)arguments[0];
                return [];
            case CalbedorCommand.GetBaudRate:
                return [(byte)BaudRate];
            case CalbedorCommand.LoadDefaults:
                Parameters.Clear();
                foreach (var (parameter, initial) in DefaultParameters) Parameters[parameter] = initial;
                return [];
            case CalbedorCommand.GetDeviceStatus:
                return DeviceStatus;
            case CalbedorCommand.GetParameter or CalbedorCommand.GetDeviceParameter:
                var table = command == CalbedorCommand.GetParameter ? Parameters : DeviceParameters;
                if (!table.TryGetValue(arguments[0], out var value))
                {
                    status = CalbedorStatusByte.ParameterUnknown;
                    return [];
                }
                return CalbedorBoardHelpers.ConvertIntToBytes(value);
            case CalbedorCommand.SetParameter or CalbedorCommand.SetDeviceParameter when arguments.Length == 5:
                (command == CalbedorCommand.SetParameter ? Parameters : DeviceParameters)[arguments[0]] =
                    BinaryPrimitives.ReadInt32BigEndian(arguments.AsSpan(1));
                return [];
            case CalbedorCommand.ActivateSolenoidValve or CalbedorCommand.DeactivateSolenoidValve:
                var on = command == CalbedorCommand.ActivateSolenoidValve;
                if (arguments is [0] && !on) Array.Fill(Solenoids, false);
                else if (arguments.Length == 1 && arguments[0] is >= 1 and <= 10) Solenoids[arguments[0]] = on;
                else status = CalbedorStatusByte.ParameterOutOfRange;
                return [];
            case CalbedorCommand.SetAnalogOutput when arguments.Length == 3 && arguments[0] <= 1:
                AnalogOutputs[arguments[0]] = BinaryPrimitives.ReadUInt16BigEndian(arguments.AsSpan(1));
                return [];
            case CalbedorCommand.GetADCChannelValue when arguments.Length == 1 && arguments[0] <= 4:
                return CalbedorBoardHelpers.ConvertInt16ToBytes((ushort)AdcCounts[arguments[0]]);
            default:
                status = CalbedorStatusByte.BadCommand;
                return [];
        }
    }

    private static byte[] Reply(CalbedorStatusByte status, byte[]? data = null)
    {
        data ??= [];
        byte[] packet = [(byte)status, (byte)(data.Length + 3), .. data];
        return [.. packet, .. packet.CalculateCRC()];
    }
}

/// <summary>
/// Plays CALBEDOR boards on UART: a request is the address + 128 as one character, the packet in hex and '\r';
/// the board at that address answers '*', its reply in hex and '\r'. No board there, no answer.
/// </summary>
public class CalbedorUartStandIn(string portPath) : PseudoTerminal(portPath)
{
    public List<CalbedorBoardStandIn> Boards { get; } = [];

    protected override byte[] Answer(List<byte> input)
    {
        var request = TakeLine(input, (byte)'\r');
        var board = Boards.FirstOrDefault(x => request is { Length: > 0 } && x.Address == request[0] - 128);
        if (board is null)
        {
            return [];
        }

        try
        {
            var reply = board.Handle(Convert.FromHexString(request![1..]));
            return Encoding.Latin1.GetBytes("*" + Convert.ToHexString(reply) + "\r");
        }
        catch (FormatException)
        {
            return [];
        }
    }
}
