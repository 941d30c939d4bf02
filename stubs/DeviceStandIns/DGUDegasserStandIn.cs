// Stand-in for a DGU degasser (hardware not available here), on its own pseudo-terminal. It answers the
// Modbus-RTU style frames that DGUModbusCommandPacket builds (01 FUNC 00 FIELD 00 VALUE CRC_H CRC_L, CRC from
// ModbusCRCHelpers): holding registers read from its EEPROM bytes, register and coil writes echoed, and the five
// operating parameters (state, ADC counts, setpoint, vacuum, motor speed) as input registers. An unknown register
// or function gets a Modbus exception reply; a request with a bad CRC gets no answer.
using System.Buffers.Binary;
using System.Text;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.NorveLin.DGUDegassers.Helpers;
using ObveZa.NorveLin.DGUDegassers.Models;

namespace DeviceStandIns;

/// <summary>
/// Plays a DGU degasser whose vacuum falls from ambient to its setpoint over <see cref="PumpDownTime"/> while the pump runs.
/// </summary>
public class DGUDegasserStandIn : PseudoTerminal
{
    private const int RequestLength = 8;
    private const int AmbientVacuum = 7600;
    private readonly byte[] _eeprom = new byte[58];
    private DateTime? _pumpStarted;

    public ForceControlOption ForceControl { get; private set; }
    public TimeSpan PumpDownTime { get; set; } = TimeSpan.FromSeconds(0.5);
    public bool IsPumping => _pumpStarted is not null;

    public DGUDegasserStandIn(string portPath) : base(portPath)
    {
        Encoding.ASCII.GetBytes("PCB-12345A").CopyTo(_eeprom, EEPROMField.PCBPartNumber);
        Encoding.ASCII.GetBytes("FW-678901B").CopyTo(_eeprom, EEPROMField.FirmwarePartNumber);
        Encoding.ASCII.GetBytes("SN42").CopyTo(_eeprom, EEPROMField.PCBSerialNumber);
        SetWord(EEPROMField.VacuumSetpoint, 1000);
        SetWord(EEPROMField.ReadyThreshold, 2000);
        SetWord(EEPROMField.MaximumRPM, 30000);
        SetWord(EEPROMField.PumpdownTime, 120);
        SetWord(EEPROMField.ErrorTimeout, 60);
    }

    /// <summary>Vacuum in tenths of mmHg.</summary>
    public int Vacuum
    {
        get
        {
            if (_pumpStarted is null) return AmbientVacuum;
            var progress = Math.Min(1, (DateTime.Now - _pumpStarted.Value) / PumpDownTime);
            return (int)(AmbientVacuum - (AmbientVacuum - Word(EEPROMField.VacuumSetpoint)) * progress);
        }
    }

    protected override byte[] Answer(List<byte> input)
    {
        if (input.Count < RequestLength)
        {
            return [];
        }

        var request = input.GetRange(0, RequestLength).ToArray();
        input.RemoveRange(0, RequestLength);
        if (!ModbusCRCHelpers.CalculateModbusCRC(request[..6]).SequenceEqual(request[6..]))
        {
            return [];
        }

        var (function, field, value) = ((ModbusFunction)request[1], request[3], request[5]);
        switch (function)
        {
            case ModbusFunction.ReadHoldingRegisters when field + 2 * value <= _eeprom.Length:
                return Frame([(byte)function, (byte)(2 * value), .. _eeprom.AsSpan(field, 2 * value)]);
            case ModbusFunction.WriteMultipleRegisters when field + 2 <= _eeprom.Length:
                SetWord(field, value);
                return request;
            case ModbusFunction.WriteSingleCoil when field == (byte)OperatingParameter.SetControl && value <= 1:
                _pumpStarted = value == 1 ? _pumpStarted ?? DateTime.Now : null;
                return request;
            case ModbusFunction.WriteSingleCoil when field == (byte)OperatingParameter.ForceControl && value <= 3:
                ForceControl = (ForceControlOption)value;
                return request;
            case ModbusFunction.ReadInputRegisters when field == 0 && value <= 5:
                int[] parameters = [(int)State(), Vacuum / 4, Word(EEPROMField.VacuumSetpoint), Vacuum, MotorSpeed()];
                return Frame([(byte)function, (byte)(2 * value), .. parameters.Take(value).SelectMany(x => CalbedorBoardHelpers.ConvertInt16ToBytes((ushort)x))]);
            default:
                return Frame([(byte)(request[1] | 0x80), 0x02]);
        }
    }

    private DGUDegasserState State()
    {
        if (ForceControl == ForceControlOption.Alarm) return DGUDegasserState.Fault;
        if (!IsPumping) return DGUDegasserState.Off;
        if (Vacuum > Word(EEPROMField.ReadyThreshold)) return DGUDegasserState.Pumpdown;
        return Vacuum <= Word(EEPROMField.VacuumSetpoint) + 10 ? DGUDegasserState.AtSetpoint : DGUDegasserState.BelowThreshold;
    }

    private int MotorSpeed() => ForceControl == ForceControlOption.RPM100 ? 1000 : IsPumping ? Word(EEPROMField.MaximumRPM) / 2 : 0;

    private int Word(int field) => BinaryPrimitives.ReadUInt16BigEndian(_eeprom.AsSpan(field));

    private void SetWord(int field, int value) => BinaryPrimitives.WriteUInt16BigEndian(_eeprom.AsSpan(field), (ushort)value);

    private static byte[] Frame(byte[] body)
    {
        byte[] frame = [DGUModbusCommandHelpers.StartByte, .. body];
        return [.. frame, .. ModbusCRCHelpers.CalculateModbusCRC(frame)];
    }
}
