// Stand-in for a RheoLink valve (Titan EX / HP, HTRS; hardware not available here). It answers the protocol that
// RheoLinkProtocolMessage builds and RheoLinkResponseHelpers / RheoLinkUartInterfaceHelpers parse: 'S' status,
// 'P' position, 'M' home. On I2C a request is CMD ARG CHECKSUM and a read answers ADDR DATA CHECKSUM (XOR with the
// 7-bit address); on UART a request is CMD [hex ARG] '\r' and only 'S' is answered, with the hex status and '\r'.
// While it moves the valve reports '*'; a refused request leaves an error status of RheoLinkErrorStatus.
using System.Text;
using ObveZa.NorveLin.RheoLink.CommandSet;
using ObveZa.SerialDeviceModels.Helpers;

namespace DeviceStandIns;

/// <summary>
/// Plays a RheoLink valve with <see cref="Positions"/> positions that takes <see cref="StepTime"/> per position moved.
/// </summary>
public class RheoLinkValveStandIn(int address, int positions) : II2CDevice
{
    private const byte Moving = (byte)'*';
    private DateTime _moveEnd = DateTime.MinValue;
    private RheoLinkErrorStatus _error = RheoLinkErrorStatus.NoError;
    private byte _status;

    public int Address { get; } = address;
    public int Positions { get; } = positions;
    public int Position { get; private set; } = 1;
    public TimeSpan StepTime { get; set; } = TimeSpan.FromMilliseconds(20);
    public bool IsMoving => DateTime.Now < _moveEnd;

    /// <summary>The status byte: '*' while moving, else an error status or the position.</summary>
    public byte Status => IsMoving ? Moving : _error != RheoLinkErrorStatus.NoError ? (byte)_error : (byte)Position;

    public void Write(byte[] data)
    {
        byte[] addressed = [(byte)Address, .. data[..^1]];
        if (data.Length != 3 || addressed.CalculateChecksum() != data[^1])
        {
            _error = RheoLinkErrorStatus.CrcError;
            return;
        }

        Execute(data[0], data[1]);
    }

    public byte[] Read(int count)
    {
        byte[] reply = [(byte)((Address << 1) + 1), .. Enumerable.Repeat(_status, Math.Max(count - 2, 0))];
        byte[] addressed = [(byte)Address, .. reply[1..]];
        return [.. reply.Append(addressed.CalculateChecksum()).Take(count)];
    }

    /// <summary>Carries out a command; on UART a status request returns the reply.</summary>
    public string? Execute(byte command, byte argument)
    {
        switch (command)
        {
            case RheoLinkCommand.GetStatus:
                _status = Status;
                return _status == Moving ? "*\r" : $"{_status:X2}\r";
            case RheoLinkCommand.Position when !IsMoving && (argument & 0x3F) is var target && target >= 1 && target <= Positions:
                Move(target);
                return null;
            case RheoLinkCommand.Home when !IsMoving:
                Move(1);
                return null;
            default:
                _error = RheoLinkErrorStatus.ValvePositionError;
                return null;
        }
    }

    private void Move(int target)
    {
        _error = RheoLinkErrorStatus.NoError;
        _moveEnd = DateTime.Now + StepTime * Math.Abs(target - Position);
        Position = target;
    }
}

/// <summary>
/// Plays a RheoLink valve on UART.
/// </summary>
public class RheoLinkUartStandIn(string portPath, RheoLinkValveStandIn valve) : PseudoTerminal(portPath)
{
    public RheoLinkValveStandIn Valve { get; } = valve;

    protected override byte[] Answer(List<byte> input)
    {
        var request = TakeLine(input, (byte)'\r');
        byte argument = 0;
        if (string.IsNullOrEmpty(request) || request.Length != 1 && !byte.TryParse(request.AsSpan(1), System.Globalization.NumberStyles.HexNumber, null, out argument))
        {
            return [];
        }

        return Encoding.Latin1.GetBytes(Valve.Execute((byte)request[0], argument) ?? string.Empty);
    }
}
