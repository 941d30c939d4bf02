namespace ObveZa.NorveLin.DGUDegassers.Models
{
    /// <summary>
    /// Supported Functions on the DGU16A
    /// </summary>
    public enum ModbusFunction
    {
        /// <summary>
        /// Read back The Hold Register IDs specified in the starting offset.
        /// </summary>
        ReadHoldingRegisters = 3,

        /// <summary>
        /// Read back the Input Register IDs specified in the starting offset.
        /// </summary>
        ReadInputRegisters = 4,

        /// <summary>
        /// Write to the Coil registers to configure the controller or reset.
        /// </summary>
        WriteSingleCoil = 5,

        /// <summary>
        /// Write to Holding registers to configure the controller.
        /// </summary>
        WriteMultipleRegisters = 16,
    }
}
