namespace ObveZa.NorveLin.Calbedor.CommandSet
{
    /// <summary>
    /// Baud options available on Calbedor Devices.
    /// </summary>
    public enum CalbedorBaud
    {
        // These are the available baud rates on most Calbedor devices. It is conceivable some device will not support 9600.
        Baud9600 = 0x01,
        /// <summary>
        /// Values are option codes, not rates, so Baud19200 sends 0x02 rather than 19200.
        /// </summary>
        Baud19200 = 0x02,
        Baud38400 = 0x03,
        Baud57600 = 0x04,
        Baud115200 = 0x05,
    }
}
