/*
 * Holds the byte identifiers of Calbedor device parameters, grouped into PID constants, analog
 * pressure settings, valve profile and positions, solenoid timing, reference voltages and degasser
 * settings; it has no state or behaviour.
 */
namespace ObveZa.NorveLin.Calbedor.CommandSet
{
    /// <summary>
    /// A list of Calbedor Parameters and their Ids.
    /// </summary>
    public static class CalbedorParameter
    {
        // pid constants
        public const byte kpPID = 0x15;
        /// <summary>
        /// The four PID ids run consecutively from 0x15 at kpPID to 0x18 at kiLimit.
        /// </summary>
        public const byte kiPID = 0x16;
        public const byte kdPID = 0x17;
        public const byte kiLimit = 0x18;

        // analog pressure parameters
        public const byte AnalogPressureRange = 0x27;
        public const byte AnalogPressureSensorFullScale = 0x28;
        public const byte AnalogPressureSensorZero = 0x29;

        // valve profile
        public const byte ValveProfile = 0x2A;

        // solenoid parameters
        public const byte SolenoidSlamTime = 0x39;
        public const byte SolenoidHoldDutyCycle = 0x3A;

        // misc. hardware
        public const byte ADCReferenceVoltage = 0x3C;
        public const byte DACReferenceVoltage = 0x3D;

        public const byte PressureSensorType = 0x3E;

        public const byte ValveCommandMode = 0x49;

        // Valve Positions
        public const byte ValvePositionA = 0x51;
        /// <summary>
        /// The three valve position ids are consecutive, 0x51 to 0x53, so position C is position A
        /// plus two.
        /// </summary>
        public const byte ValvePositionB = 0x52;
        public const byte ValvePositionC = 0x53;

        // Degasser
        public const byte OperatingMode = 0x55;
        public const byte ControlDirection = 0x56;
        public const byte FixedRPM = 0x57;
        public const byte SetPoint = 0x58;
        /// <summary>
        /// AmbientPressure and VacuumThreshold both hold 0x59, so a switch over parameter ids
        /// cannot list both as separate case labels, and a value of 0x59 matches either name.
        /// </summary>
        public const byte AmbientPressure = 0x59;
        public const byte VacuumThreshold = 0x59;
        public const byte Efficency = 0x5A;
        public const byte MaxPIDRPM = 0x5B;
        public const byte SensorOffset = 0x5C;
        public const byte SensorGain = 0x5D;
        public const byte PDTimeout = 0x5E;
        public const byte ErrorTimeout = 0x5F;
        public const byte PDRPM = 0x60;
        public const byte PDPressure = 0x61;
        public const byte kiInitial = 0x62;
        public const byte kiStartOffset = 0x63;
        public const byte RCFilter = 0x64;
        public const byte DerivativeTime = 0x65;
        public const byte DerivativeTimeOffset = 0x66;
        public const byte PidUpdateRate = 0x67;
        public const byte RCFilterDerivitive = 0x68;
        /// <summary>
        /// After RCFilterDerivitive at 0x68 the ids jump to 0x72, so the degasser ids do not form
        /// one unbroken range.
        /// </summary>
        public const byte ControllerOutputFilterValue = 0x72;
        public const byte I2CAddress = 0x73;
        public const byte InitialFixedRPM = 0x74;
    }
}
