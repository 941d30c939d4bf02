/*
 * Gathers the one-byte command codes for Calbedor devices, grouped by area: device identity and
 * settings, parameter access, pump, valve, solenoid, analog output, status and sensor reads, and
 * factory commands. The class holds only constants and no state, so no call order applies.
 */
namespace ObveZa.NorveLin.Calbedor.CommandSet
{
    /// <summary>
    /// Being const, each value is copied into every assembly that uses it at compile time, so
    /// changing a code here also requires rebuilding those callers.
    /// </summary>
    public static class CalbedorCommand
    {
        public const byte GetVendor = 0x21;
        public const byte GetFirmware = 0x22;
        public const byte GetFirmwareRevision = 0x23;
        public const byte GetPartNumber = 0x24;
        public const byte SetPartNumber = 0x25;
        public const byte GetSerialNumber = 0x26;
        /// <summary>
        /// SetSerialNumber is 0x28, not 0x27, so the codes are not a gap-free sequence and a code
        /// cannot be derived from its neighbour by adding one.
        /// </summary>
        public const byte SetSerialNumber = 0x28;
        public const byte GetRevision = 0x29;
        public const byte SetRevision = 0x2A;
        public const byte GetManufactureDate = 0x2B;
        public const byte SetManufactureDate = 0x2C;
        public const byte SetAddress = 0x2D;
        public const byte Reset = 0x2E;
        public const byte GetCommandStatus = 0x30;
        /// <summary>
        /// GetBaudRate (0x35) is declared before SetBaudRate (0x33), so declaration order does not
        /// follow numeric order; look codes up by name.
        /// </summary>
        public const byte GetBaudRate = 0x35;
        public const byte SetBaudRate = 0x33;
        public const byte LoadDefaults = 0x38;
        public const byte SaveParameters = 0x39;
        public const byte GetPcbPN = 0x3A;

        // System commands
        public const byte GetParameter = 0x3F;
        public const byte SetParameter = 0x40;

        // Pump commands.
        public const byte PumpSetFlow = 0x41;
        /// <summary>
        /// Pump codes run without a gap from 0x41 at PumpSetFlow through 0x4E at
        /// PumpPurgeFromPosition.
        /// </summary>
        public const byte PumpDispense = 0x42;
        public const byte PumpAspirate = 0x43;
        public const byte PumpStop = 0x44;
        public const byte PumpHome = 0x45;
        public const byte PumpHomeSwitchValve = 0x46;
        public const byte PumpActivatePID = 0x47;
        public const byte PumpDeactivatePID = 0x48;
        public const byte PumpInfuse = 0x49;
        public const byte PumpFill = 0x4A;
        public const byte PumpFillSwitchValve = 0x4B;
        public const byte PumpEmptyToWaste = 0x4C;
        public const byte PumpPurge = 0x4D;
        public const byte PumpPurgeFromPosition = 0x4E;

        // Valve Commands.
        public const byte ValveMove = 0x4F;
        public const byte ValveHome = 0x50;

        // Valve/Solenoid/Generic digital outputs commands
        public const byte ActivateSolenoidValve = 0x51;
        public const byte DeactivateSolenoidValve = 0x52;
        public const byte OpenSolenoidValveChannel = 0x53;

        // Control commands.
        public const byte SetControl = 0x55;

        public const byte ValveMoveCCW = 0x57;
        public const byte ValveMoveCW = 0x58;

        // Analog outputs commands
        public const byte SetAnalogOutput = 0x5B;

        // Device status
        public const byte GetDeviceParameter = 0x5E;
        /// <summary>
        /// These device-parameter codes, 0x5E and 0x5F, are separate from GetParameter and
        /// SetParameter at 0x3F and 0x40.
        /// </summary>
        public const byte SetDeviceParameter = 0x5F;
        public const byte GetDeviceStatus = 0x62;

        public const byte GetRawSensorValue = 0x65;
        public const byte GetPressure = 0x6C;
        public const byte GetTriggerValue = 0x6D;
        public const byte GetVacuumPressure = 0x72;

        // GET Analog input channel value --received from host
        public const byte GetADCChannelValue = 0x75;

        // GET temperature value --received from host
        public const byte GetTemperature = 0x76;
        public const byte GetStatus = 0x79;
        public const byte GetPcbSN = 0x7A;
        public const byte SetPcbSN = 0x7B;
        public const byte GetPcbRev = 0x7C;
        public const byte SetPcbRev = 0x7D;
        public const byte SetFlowRate = 0x7E;
        public const byte SetStandby = 0x80;

        // Factory commands
        public const byte FactorySensorCommand = 0xFB;
        /// <summary>
        /// Factory codes fill the top of the byte range, 0xFB to 0xFF, so no code can be added
        /// above FactoryCommand while the constants stay of type byte.
        /// </summary>
        public const byte FactoryDegasserCommand = 0xFC;
        public const byte FactoryPumpCommand = 0xFD;
        public const byte FactoryValveCommand = 0xFE;
        public const byte FactoryCommand = 0xFF;
    }
}
