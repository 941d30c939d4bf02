// Stand-in for a PS200 pressure sensor on the CALBEDOR dongle's I2C bus (hardware not available here).
// Its one-byte commands are PS200Command's: 0 pressure reading mode, 1 serial number, 2 set I2C address.
// A read answers in the current mode with a 4-byte big-endian integer, pressure in thousandths of a mbar.
using System.Buffers.Binary;

namespace DeviceStandIns;

/// <summary>
/// Plays a PS200 whose pressure drifts with time around <see cref="BasePressure"/>.
/// </summary>
public class PS200StandIn(int address, int serialNumber) : II2CDevice
{
    private readonly DateTime _start = DateTime.Now;
    private byte _mode;

    public int Address { get; private set; } = address;
    public int SerialNumber { get; } = serialNumber;
    public double BasePressure { get; set; } = 1013.25;

    public double Pressure => BasePressure + Math.Sin((DateTime.Now - _start).TotalSeconds);

    public void Write(byte[] data)
    {
        if (data.Length == 2 && data[0] == 2)
        {
            Address = data[1];
        }
        else if (data.Length == 1 && data[0] <= 1)
        {
            _mode = data[0];
        }
    }

    public byte[] Read(int count)
    {
        var value = new byte[Math.Max(count, 4)];
        var number = _mode == 0 ? (int)Math.Round(Pressure * 1000) : SerialNumber;
        BinaryPrimitives.WriteInt32BigEndian(value, number);
        return value[..count];
    }
}
