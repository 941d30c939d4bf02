/*
 * Timestamped pressure reading. Data returns the value in the pressure's own units, and a missing
 * timestamp takes the local time.
 */
using System;

namespace ObveZa.UnitModels.DataSampleModels;

using PressureModels;

public class PressureSample : IDataSample
{
    public DateTime Timestamp { get; }
    public double Data => Pressure.Value;
    public Pressure Pressure { get; }
    
    public PressureSample(Pressure pressure, DateTime? timestamp = null)
    {
        Pressure = pressure;
        Timestamp = timestamp ?? DateTime.Now;
    }
}
