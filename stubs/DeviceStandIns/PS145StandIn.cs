// Stand-in for a PS145 pressure sensor (hardware not available here): a CALBEDOR board on the dongle stand-in's
// I2C bus that also answers GetPressure with a 4-byte big-endian integer in thousandths of its pressure units.
using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.PressureMeterDevices.PS145.Models;

namespace DeviceStandIns;

/// <summary>
/// Plays a PS145 whose pressure drifts with time around <see cref="BasePressure"/>.
/// </summary>
public class PS145StandIn : CalbedorBoardStandIn
{
    private readonly DateTime _start = DateTime.Now;

    public double BasePressure { get; set; } = 2000;
    public double Pressure => BasePressure + Math.Cos((DateTime.Now - _start).TotalSeconds);

    public PS145StandIn(int address, string serialNumber, int internalSerialNumber) : base(address)
    {
        Strings[CalbedorCommand.GetSerialNumber] = serialNumber;
        DeviceParameters[PS145DeviceParameters.InternalSerialNumber] = internalSerialNumber;
        DeviceParameters[PS145DeviceParameters.PressureUnits] = (int)PS145PressureUnits.mbar;
    }

    protected override byte[] Execute(byte command, byte deviceNumber, byte[] arguments, out CalbedorStatusByte status)
    {
        if (command != CalbedorCommand.GetPressure)
        {
            return base.Execute(command, deviceNumber, arguments, out status);
        }

        status = CalbedorStatusByte.Completed;
        return CalbedorBoardHelpers.ConvertIntToBytes((int)Math.Round(Pressure * 1000));
    }
}
