namespace ObveZa.NorveLin.Calbedor.CommandSet;

public class CalbedorStatusHelpers
{
    /// <summary>
    /// Gets dictionary of status bytes by value and error string to be constructed
    /// as an exception.
    /// </summary>
    public static readonly Dictionary<CalbedorStatusByte, string> BadStatusBytes = new()
    {
        { CalbedorStatusByte.CmdQFull,             "Command queue is full." },
        { CalbedorStatusByte.BadCRC,               "Device received bad CRC." },
        { CalbedorStatusByte.BadCommand,           "Bad command." },
        { CalbedorStatusByte.CmdFailed,            "Command failed." },
        { CalbedorStatusByte.BDBusy,               "Device command in progress on device." },
        { CalbedorStatusByte.BadParam,             "Parameter unknown." },
        { CalbedorStatusByte.ParamOutOfRange,      "Parameter out of range." },
        { CalbedorStatusByte.BadPacketSize,        "Bad packet size." },
        { CalbedorStatusByte.ErrorMode,            "Action not allowed in error mode." },
        { CalbedorStatusByte.MissingStartChar,     "Missing start character." },
        { CalbedorStatusByte.IncorrectPacketSize,  "Incorrect packet size received." },
        { CalbedorStatusByte.CommandTimeout,       "Command timeout." },
        { CalbedorStatusByte.NoCarriageReturn,     "No carriage return." },
        { CalbedorStatusByte.NonHexCharacterFound, "Non-hex character received." },
        { CalbedorStatusByte.DeviceNumberOutOfRange, "Device number out of range." },
    };
}
