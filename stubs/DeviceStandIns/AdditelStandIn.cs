// Stand-in for an Additel pressure meter (hardware not available here), on its own pseudo-terminal. It answers the
// "AAA:R|W:CMD[:params]\n" instructions that AdditelCommunicationHelpers builds with "AAA:code:CMD:data\0"
// replies, and streams "*P value units\0" readings at its measurement rate while continuous data is on.
using System.Globalization;
using System.Text;
using ObveZa.PressureMeterDevices.Additel.Helpers;
using ObveZa.UnitModels.PressureModels;

namespace DeviceStandIns;

/// <summary>
/// Plays an Additel meter at <see cref="Address"/> whose pressure drifts around <see cref="BasePressure"/>.
/// </summary>
public sealed class AdditelStandIn : PseudoTerminal
{
    private readonly DateTime _start = DateTime.Now;
    private readonly Timer _stream;
    private PressureUnits _units = PressureUnits.PSI;
    private int _samplesPerSecond = 1;

    public int Address { get; }
    public string SerialNumber { get; set; } = "ADT-680-1234";
    public Pressure BasePressure { get; set; } = new(14.7, PressureUnits.PSI);
    public bool IsStreaming { get; private set; }
    public Pressure Pressure => new(BasePressure.InPSI() + Math.Sin((DateTime.Now - _start).TotalSeconds) / 10, PressureUnits.PSI);

    public AdditelStandIn(string portPath, int address = 1) : base(portPath)
    {
        Address = address;
        _stream = new Timer(_ => Send(Encoding.Latin1.GetBytes(
            string.Create(CultureInfo.InvariantCulture, $"*P {Pressure.GetValueForUnits(_units):F4} {AdditelUnitHelpers.GetPressureUnitsShorthand(_units).Data}\0"))));
    }

    protected override byte[] Answer(List<byte> input)
    {
        var fields = TakeLine(input, (byte)'\n')?.Split(':');
        if (fields is null || fields.Length < 3 || !int.TryParse(fields[0], out var address) || address != Address)
        {
            return [];
        }

        var data = Execute(fields[1], fields[2], fields[3..]);
        var code = data is null ? "E" : fields[1];
        return Encoding.Latin1.GetBytes($"{fields[0]}:{code}:{fields[2]}:{data ?? "1"}\0");
    }

    private string? Execute(string code, string command, string[] parameters)
    {
        switch (code, command, parameters.Length)
        {
            case ("R", "OCODE", 0):
                return SerialNumber;
            case ("R", "MRATE", 0):
                return $"1:{_samplesPerSecond}";
            case ("W", "MRATE", 2) when parameters[0] == "1" && int.TryParse(parameters[1], out var rate) && rate > 0:
                _samplesPerSecond = rate;
                return "OK";
            case ("W", "OUNIT", 1) when AdditelUnitHelpers.GetPressureUnits(parameters[0]).Success:
                _units = AdditelUnitHelpers.GetPressureUnits(parameters[0]).Data;
                return "OK";
            case ("W", "OCONT", 1) when parameters[0] is "0" or "1":
                IsStreaming = parameters[0] == "1";
                var period = IsStreaming ? TimeSpan.FromSeconds(1.0 / _samplesPerSecond) : Timeout.InfiniteTimeSpan;
                _stream.Change(period, period);
                return "OK";
            default:
                return null;
        }
    }
}
