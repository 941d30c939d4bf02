namespace PressureSensorViewer.Core.Models.PressureSensorData;

public class SampleRateTracker
{
    /// <summary>
    /// Time for one poll: Writing to I2C, waiting for sensor to sample pressure, and receiving one reading.
    /// </summary>
    public TimeSpan SamplePeriod { get; private set; } = TimeSpan.Zero;

    /// <summary>
    /// Time to write command and receive reading on the I2C line. A fraction of overall sample period.
    /// </summary>
    public TimeSpan CommunicationTime { get; private set; } = TimeSpan.Zero;

    private DateTime? _lastSampleTimestamp;

    public SampleRateTracker()
    {
    }

    public void Update(DateTime latestSampleTimestamp, DateTime roundTripStartTime)
    {
        // Updated on every call, including the first.
        this.CommunicationTime = latestSampleTimestamp - roundTripStartTime;

        // The first call only records its timestamp, so SamplePeriod stays zero until the second
        // call.
        if (!this._lastSampleTimestamp.HasValue)
        {
            this._lastSampleTimestamp = latestSampleTimestamp;
            return;
        }

        // For example, samples at 10.000 s and 10.050 s give a 50 ms period. Timestamps that
        // arrive out of order give a negative period.
        this.SamplePeriod = latestSampleTimestamp - this._lastSampleTimestamp.Value;
        this._lastSampleTimestamp = latestSampleTimestamp;
    }
}
