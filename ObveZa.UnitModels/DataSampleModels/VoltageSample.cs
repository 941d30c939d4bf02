/*
 * Timestamped voltage reading for sample collections. Data reports volts whatever units the
 * voltage was given in, and a missing timestamp takes the local time at construction.
 */
namespace ObveZa.UnitModels.DataSampleModels;

using ElectricalModels;

/// <summary>
/// Exactly as the name entails. Defines a voltage capture.
/// </summary>
public class VoltageSample : IDataSample
{
    public DateTime Timestamp { get; private set; }
    public double Data => Voltage.InVolts();
    
    public Voltage Voltage { get; private set; }

    public VoltageSample(Voltage voltage, DateTime? timestamp = null)
    {
        Voltage = voltage;
        Timestamp = timestamp ?? DateTime.Now;
    }
    
    public VoltageSample(double voltage, VoltageUnits units, DateTime? timestamp = null)
    {
        Voltage = new (voltage, units);
        Timestamp = timestamp ?? DateTime.Now;
    }
}
