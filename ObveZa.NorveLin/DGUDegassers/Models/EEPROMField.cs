/*
 * Gives the fixed positions of fields in the DGU's EEPROM as integer constants.
 */
namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Represents the EEPROM fields on the DGU.
    /// </summary>
    public static class EEPROMField
    {
        /// <summary>
        /// Gaps between consecutive values are 9 after PCBPartNumber and FirmwarePartNumber, 1
        /// after each revision field, 4 after serial number and manufacture date, and 2 for every
        /// field from OperatingMode onward.
        /// </summary>
        public const int PCBPartNumber = 0;
        public const int PCBPartNumberRevision = 9;
        public const int PCBSerialNumber = 10;
        public const int ManufactureDate = 14;
        public const int FirmwarePartNumber = 18;
        public const int FirmwareRevision = 27;
        public const int OperatingMode = 28;
        public const int ControllerAction = 30;
        public const int SensorType = 32;
        public const int FixedRpm = 34;
        public const int VacuumSetpoint = 36;
        public const int ReadyThreshold = 38;
        public const int PIDGain = 40;
        public const int PIDReset = 42;
        public const int MinimumRPM = 44;
        public const int MaximumRPM = 46;
        public const int SensorOffset = 48;
        public const int SensorGain = 50;
        public const int PumpdownTime = 52;
        public const int ErrorTimeout = 54;
        public const int DACOffset = 56;
    }
}
