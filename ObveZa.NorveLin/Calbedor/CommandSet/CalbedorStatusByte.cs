/*
 * Lists the one-byte status codes a Calbedor response can carry, from 0x00 to 0x12 with no gaps.
 */
namespace ObveZa.NorveLin.Calbedor.CommandSet
{
    /// <summary>
    /// Status bytes for Calbedor Responses.
    /// </summary>
    public enum CalbedorStatusByte : byte
    {
        /// <summary>
        /// Casting a byte above 0x12 to this enum raises no exception and gives an unnamed value,
        /// so use Enum.IsDefined where that matters.
        /// </summary>
        Completed = 0x00,
        Queued = 0x01,
        Accepted = 0x02,
        CommandQueueFull = 0x03,
        BadCRC = 0x04,
        BadCommand = 0x05,
        CommandFailed = 0x06,
        DeviceCommandInProgress = 0x07,
        ParameterUnknown = 0x08,
        ParameterOutOfRange = 0x09,
        BadPacketSize = 0x0A,
        ActionNotAllowed = 0x0B,
        MissingStartCharacter = 0x0C,
        IncorrectPacketSize = 0x0D,
        CommandTimeout = 0x0E,
        NoCarriageReturn = 0x0F,
        NonHexCharacter = 0x10,
        NotReady = 0x11,
        DeviceNumberOutOfRange = 0x12,
    }
}
