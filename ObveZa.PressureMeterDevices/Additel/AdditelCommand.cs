/*
 * Named command strings for the Additel device, held as static read-only fields so instructions
 * can refer to each by name instead of repeating the literal.
 */
namespace ObveZa.PressureMeterDevices.Additel
{
    public static class AdditelCommand
    {
        public static readonly string ReadActualPressure = "MRMD";
        public static readonly string ReadSerialNumber = "OCODE";
        public static readonly string ContinuousData = "OCONT";
        public static readonly string PressureUnits = "OUNIT";
        /// <summary>
        /// Desired sample rate in Hertz.
        /// </summary>
        public static readonly string MeasureRate = "MRATE";
    }
}
