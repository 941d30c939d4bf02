namespace ObveZa.NorveLin.RheoLink.CommandSet
{
    /// <summary>
    /// List of Commands for the RheoLink device,
    /// </summary>
    public static class RheoLinkCommand
    {
        // 0x50 "P"
        // Position and type are represented by a single byte, where bits [5:0] represent position,
        // and bits [7:6] represent type:
        // bits[7:6] = 00 position move to position as requested
        // bits[7:6] = 01 position move Counter Clockwise
        // bits[7:6] = 10 position move Clockwise
        public const byte Position = 0x50;
        /// <summary>
        /// Bits [5:0] allow positions 0 to 63, so 0x85 is type 10 (clockwise) to position 5. '+'
        /// (0x2B) and '-' (0x2D) are separate command bytes.
        /// </summary>
        public const byte PositionCCW = (byte)'+';
        public const byte PositionCW = (byte)'-';

        // 0x51 "Q"
        public const byte GetProfile = (byte)'Q';

        // 0x4F "O"
        public const byte SetProfile = (byte)'O';

        // 0x4E "N"
        public const byte SetAddress = (byte)'N';

        // 0x44 "D"
        public const byte GetCommandMode = (byte)'D';

        // 0x46 "F"
        public const byte SetCommandMode = (byte)'F';

        // 0x58 "X"
        public const byte SetBaudrate = (byte)'X';

        // 0x4D "M"
        public const byte Home = (byte)'M';

        // 0x53 "S"
        public const byte GetStatus = (byte)'S';

        // 0x52 "R"
        public const byte GetFWRev = (byte)'R';

        // 0x45 "E"
        public const byte GetLastError = (byte)'E';
    }
}
