namespace ObveZa.PressureMeterDevices.PS145.Models;

/// <summary>
/// Represents the number of samples used by the filter buffer of a PS145 device.
/// </summary>
public enum PS145FilterBufferSize
{
    /// <summary>
    /// Each value is the base-2 log of the sample count, so 5 gives 32 samples.
    /// </summary>
    Filter1Sample = 0,
    Filter2Samples = 1,
    Filter4Samples = 2,
    Filter8Samples = 3,
    Filter16Samples = 4,
    Filter32Samples = 5,
    Filter64Samples = 6,
    Filter128Samples = 7,
}
