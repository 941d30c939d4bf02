namespace ObveZa.PressureMeterDevices.PS200.Helpers;

/// <summary>
/// Builds the I2C packets of the PS200 protocol.
/// </summary>
public static class PS200CommandHelpers
{
    /// <summary>
    /// Builds the write packet of a <see cref="PS200Command"/>: the command as a single byte.
    /// </summary>
    public static byte[] BuildWritePacket(int command) => [(byte)command];
}
