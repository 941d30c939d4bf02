// Stand-in for the CALBEDOR USB-I2C dongle (hardware not available here). It answers the ASCII protocol that
// CALBEDORDongleHelpers builds and parses: master write "W<addr><count><data>\r" answered by a status "Sxx\r",
// master read "R<addr><count>\r" answered by "*<hex data>\r", and the dongle commands 'F' and 'V'.
using System.Globalization;
using System.Text;

namespace DeviceStandIns;

/// <summary>
/// A device on the stand-in dongle's I2C bus.
/// </summary>
public interface II2CDevice
{
    /// <summary>The 7-bit address the device answers at; a device may move it when told.</summary>
    int Address { get; }

    /// <summary>Takes the bytes of a master write.</summary>
    void Write(byte[] data);

    /// <summary>Answers a master read of <paramref name="count"/> bytes.</summary>
    byte[] Read(int count);
}

/// <summary>
/// Plays a CALBEDOR USB-I2C dongle with the devices of <see cref="Bus"/> on its I2C bus.
/// </summary>
public class CalbedorDongleStandIn(string portPath) : PseudoTerminal(portPath)
{
    private const string NoAcknowledge = "S01\r";
    private const string IncorrectCommand = "S02\r";
    private const string DataLengthError = "S04\r";

    public string PartNumber { get; set; } = "CAL-USBI2C-100";
    public string Revision { get; set; } = "2.4";
    public List<II2CDevice> Bus { get; } = [];

    protected override byte[] Answer(List<byte> input)
    {
        var command = TakeLine(input, (byte)'\r');
        return command is null ? [] : Encoding.Latin1.GetBytes(Execute(command));
    }

    private string Execute(string command)
    {
        if (command == "F" || command == "V")
        {
            return command + (command == "F" ? PartNumber : Revision) + "\r";
        }

        if (command.Length < 5 || (command[0] != 'W' && command[0] != 'R')
            || !byte.TryParse(command.AsSpan(1, 2), NumberStyles.HexNumber, null, out var addressByte)
            || !byte.TryParse(command.AsSpan(3, 2), NumberStyles.HexNumber, null, out var count))
        {
            return IncorrectCommand;
        }

        var device = Bus.FirstOrDefault(x => x.Address == addressByte >> 1);
        if (command[0] == 'R')
        {
            if ((addressByte & 1) == 0 || command.Length != 5) return IncorrectCommand;
            if (device is null) return NoAcknowledge;
            if (count == 0) return DataLengthError;
            return "*" + Convert.ToHexString(device.Read(count)) + "\r";
        }

        if ((addressByte & 1) == 1) return IncorrectCommand;
        byte[] data;
        try
        {
            data = Convert.FromHexString(command.AsSpan(5));
        }
        catch (FormatException)
        {
            return IncorrectCommand;
        }

        if (data.Length != count) return DataLengthError;
        if (device is null) return NoAcknowledge;
        device.Write(data);
        return "S00\r";
    }
}
