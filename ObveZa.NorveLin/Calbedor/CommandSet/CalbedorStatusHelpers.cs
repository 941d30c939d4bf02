/*
 * Maps device status values that signal failure to the message text used when building an
 * exception. CALBEDORProtocolHelpers.ProcessResponseData rejects a response whose status is a key
 * here, while a defined status absent from the table lets the DATA bytes be returned.
 */
namespace ObveZa.NorveLin.Calbedor.CommandSet;

/// <summary>
/// A status byte must be a defined CalbedorStatusByte member before this table is consulted,
/// because undefined values are rejected earlier as unknown. Adding an entry here turns that status
/// into a failure result.
/// </summary>
public class CalbedorStatusHelpers
{
    /// <summary>
    /// Gets dictionary of status bytes by value and error string to be constructed
    /// as an exception.
    /// </summary>
    public static readonly Dictionary<CalbedorStatusByte, string> BadStatusBytes = new()
    {
        { CalbedorStatusByte.CommandQueueFull,          "Command queue is full." },
        { CalbedorStatusByte.BadCRC,               "Device received bad CRC." },
        { CalbedorStatusByte.BadCommand,           "Bad command." },
        { CalbedorStatusByte.CommandFailed,            "Command failed." },
        { CalbedorStatusByte.DeviceCommandInProgress,               "Device command in progress on device." },
        { CalbedorStatusByte.ParameterUnknown,             "Parameter unknown." },
        { CalbedorStatusByte.ParameterOutOfRange,      "Parameter out of range." },
        { CalbedorStatusByte.BadPacketSize,        "Bad packet size." },
        { CalbedorStatusByte.ActionNotAllowed,            "Action not allowed in error mode." },
        { CalbedorStatusByte.MissingStartCharacter,     "Missing start character." },
        { CalbedorStatusByte.IncorrectPacketSize,  "Incorrect packet size received." },
        { CalbedorStatusByte.CommandTimeout,       "Command timeout." },
        { CalbedorStatusByte.NoCarriageReturn,     "No carriage return." },
        { CalbedorStatusByte.NonHexCharacter, "Non-hex character received." },
        { CalbedorStatusByte.DeviceNumberOutOfRange, "Device number out of range." },
    };
}
