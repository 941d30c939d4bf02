namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Class of constants containing info about the locations of each Operating Parameter.
    /// </summary>
    public static class OperatingParameterIndex
    {
        /// <summary>
        /// Location of the current state of the controller in the Operating Parameters response.
        /// </summary>
        public const int SystemStateIndex = 0;

        /// <summary>
        /// Location of the ADC Counts in the Operating Parameters response.
        /// </summary>
        public const int ADCCountsIndex = 1;

        /// <summary>
        /// Location of the Vacuum Threshold Setpoint in the Operating Parameters response.
        /// </summary>
        public const int VacuumSetpointIndex = 2;

        /// <summary>
        /// Location of the current Pressure in the Operating Parameters response.
        /// </summary>
        public const int ActualVacuumIndex = 3;

        /// <summary>
        /// Location of the Motor Speed in the Operating Parameters response.
        /// </summary>
        public const int MotorSpeedIndex = 4;
    }
}
