// Stand-in for an Atom 5063 or 5065 degasser board (hardware not available here): a CALBEDOR board that also
// takes the pump control (SetControl), the 5065's flow rate and standby mode, saves and factory tests, answers
// its vacuum (GetPressure) and GetStatus with its process values as 16-bit integers. While the pump runs its
// vacuum falls from ambient toward the setpoint, and its state follows the vacuum.
using System.Buffers.Binary;
using ObveZa.NorveLin.Atom;
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;

namespace DeviceStandIns;

/// <summary>
/// Plays an Atom degasser board; <paramref name="is5065"/> picks the 5065 status layout over the 5063 one.
/// </summary>
public class AtomStandIn(int address, bool is5065) : CalbedorBoardStandIn(address)
{
    private const double AmbientMillimetersOfMercury = 760;
    private DateTime? _pumpStarted;

    public TimeSpan PumpDownTime { get; set; } = TimeSpan.FromSeconds(1);
    public bool IsPumping => _pumpStarted is not null;
    public int FlowRate { get; private set; }
    public AtomStandbyMode Standby { get; private set; }
    public byte[] FactoryTest { get; private set; } = [];

    /// <summary>The setpoint in mmHg.</summary>
    public double SetPoint => Parameters.GetValueOrDefault(CalbedorParameter.SetPoint, 500) / 10.0;

    /// <summary>The vacuum in mmHg.</summary>
    public double Vacuum
    {
        get
        {
            if (_pumpStarted is null) return AmbientMillimetersOfMercury;
            var progress = Math.Min(1, (DateTime.Now - _pumpStarted.Value) / PumpDownTime);
            return AmbientMillimetersOfMercury - (AmbientMillimetersOfMercury - SetPoint) * progress;
        }
    }

    protected override byte[] Execute(byte command, byte deviceNumber, byte[] arguments, out CalbedorStatusByte status)
    {
        status = CalbedorStatusByte.Completed;
        switch (command)
        {
            case CalbedorCommand.SetControl when arguments.Length == 1 && arguments[0] <= 1:
                _pumpStarted = arguments[0] == 1 ? _pumpStarted ?? DateTime.Now : null;
                return [];
            case CalbedorCommand.SaveParameters:
                return [];
            case CalbedorCommand.GetPressure:
                return CalbedorBoardHelpers.ConvertIntToBytes(ScaledVacuum);
            case CalbedorCommand.FactoryCommand when arguments.Length == 2:
                FactoryTest = arguments;
                return [];
            case CalbedorCommand.SetFlowRate when is5065 && arguments.Length == 4:
                FlowRate = BinaryPrimitives.ReadInt32BigEndian(arguments);
                return [];
            case CalbedorCommand.SetStandby when is5065 && arguments.Length == 1:
                Standby = (AtomStandbyMode)arguments[0];
                return [];
            case CalbedorCommand.GetStatus when arguments.Length == 2 && StatusValues() is var values
                && arguments[0] + arguments[1] <= values.Length:
                return values.Skip(arguments[1]).Take(arguments[0]).SelectMany(x => CalbedorBoardHelpers.ConvertInt16ToBytes((ushort)x)).ToArray();
            default:
                return base.Execute(command, deviceNumber, arguments, out status);
        }
    }

    /// <summary>The vacuum in tenths of mmHg, as the board reports it.</summary>
    private int ScaledVacuum => (int)Math.Round(Vacuum * 10);

    /// <summary>The process values of GetStatus, in the 5065's or the 5063's layout.</summary>
    private int[] StatusValues()
    {
        var vacuum = ScaledVacuum;
        var speed = IsPumping ? 12000 : 0;
        var atSetpoint = IsPumping && Vacuum <= SetPoint + 1;
        int state = !IsPumping ? 0 : is5065 ? (atSetpoint ? 2 : 4) : (atSetpoint ? 3 : 1);
        return is5065 ? [state, vacuum, speed, 0, 0, speed, 0, vacuum * 10, 0, 0, 0]
            : [state, 0, 0, vacuum, speed, 0, 0, 0, 0, 0, 0, vacuum];
    }
}
