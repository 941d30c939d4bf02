using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.DataSampleModels;
using System.Threading.Tasks;

namespace ObveZa.SharedDevices.AnalogIO
{
    /// <summary>
    /// Continuous analog input device
    /// </summary>
    public interface IContinuousAnalogInputDevice : IHostDevice
    {
        /// <summary>
        /// Read-only getter to determine whether the continuous collection process has been started.
        /// </summary>
        bool IsCollecting { get; }

        /// <summary>
        /// Returns the latest values read from DAQ, identified by their signal name.
        /// </summary>
        /// <param name="signalName">The name of the signal in the DAQ that is associated with the ContinuousAnalogInput class instance.</param>
        /// <returns>Latest voltage sample.</returns>
        Result<VoltageSample> GetLatestAnalogInputReading(string signalName);

        /// <summary>
        /// Starts continuous collection for all defined analog input channels
        /// </summary>
        /// <remarks>When data collection is ongoing the Hardware state is set to Collecting</remarks>
        Result StartContinuousDataCollect();

        /// <summary>
        /// Stops the continuous data collection of connected analog input channels.
        /// </summary>
        /// <returns></returns>
        Task<Result> StopContinuousDataCollectAsync();
    }
}
