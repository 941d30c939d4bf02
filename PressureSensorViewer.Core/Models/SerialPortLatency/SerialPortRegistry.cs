/*
 * Holds one serial port's latency setting as read from the registry. The constructor throws
 * ArgumentException for a blank port name or a missing latency. LatencyTimerCorrect is true only
 * when the timer is exactly 1 ms. LatencyFixed stores the flag the caller passes in.
 */
namespace PressureSensorViewer.Core.Models.SerialPortLatency;

public class SerialPortRegistry
{
    public const int CorrectLatencyTimerMilliseconds = 1;

    public string PortName { get; set; }
    public int LatencyTimerMilliseconds { get; set; }
    public bool LatencyTimerCorrect => this.LatencyTimerMilliseconds == CorrectLatencyTimerMilliseconds;
    public bool LatencyFixed { get; }

    public SerialPortRegistry(string portName, int? latencyTimer, bool latencyFixed)
    {
        if (string.IsNullOrWhiteSpace(portName))
        {
            throw new ArgumentException("SerialPortRegistry: Port name is invalid.", nameof(portName));
        }

        if (!latencyTimer.HasValue)
        {
            throw new ArgumentException("SerialPortRegistry: Latency timer is invalid.", nameof(latencyTimer));
        }

        this.PortName = portName;
        this.LatencyTimerMilliseconds = latencyTimer.Value;
        this.LatencyFixed = latencyFixed;
    }
}
