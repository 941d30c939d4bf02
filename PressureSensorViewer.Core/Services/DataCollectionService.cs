using System.Collections.Concurrent;

using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using ObveZa.UnitModels.DataSampleModels;

using NLog;

using PressureSensorViewer.Core.Models;
using PressureSensorViewer.Core.Models.DataCollection;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.PressureSensorData;

namespace PressureSensorViewer.Core.Services;

/// <summary>
/// Polls every tracked sensor in a loop, stores samples, notifies views and optionally writes trace
/// files.
/// </summary>
public class DataCollectionService
{
    private static readonly TimeSpan ActiveSensorsCheckDelay = TimeSpan.FromMilliseconds(100);

    public const int DefaultGroupFilterSamplesCount = 1;

    public static readonly TimeSpan DefaultDataCollectionLoopDelay = TimeSpan.Zero;
    private readonly ApplicationMessengerService _messenger;
    private readonly ApplicationSettings _applicationSettings;
    private readonly DeviceManager _deviceManager;
    private readonly SensorDataManager _sensorDataManager;
    private readonly TraceFileWriter _traceFileWriter;
    private TimeSpan _dataCollectionLoopDelay = DefaultDataCollectionLoopDelay;
    private int _filterSampleSize = DefaultGroupFilterSamplesCount;
    private DataRetentionOption _dataRetentionOption = ApplicationSettings.DefaultDataRetentionOption;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Every set sends a DataCollectingMessage, even when the value is unchanged. Setting false
    /// ends the loop after its current pass.
    /// </summary>
    public bool IsCollectingData
    {
        get => _applicationSettings.IsCollectingData;
        set
        {
            _applicationSettings.IsCollectingData = value;
            _messenger.Send(new DataCollectingMessage(IsCollectingData));
        }
    }

    /// <summary>
    /// Gets if the service has any sample data.
    /// </summary>
    public bool HasData => _sensorDataManager.HasData;

    /// <summary>
    /// Amount of time to wait between each loop iteration.
    /// </summary>
    public TimeSpan DataCollectionLoopDelay
    {
        get => _dataCollectionLoopDelay;
        set
        {
            // Zero or negative values become zero, which means the loop runs unthrottled.
            if (value <= DefaultDataCollectionLoopDelay)
            {
                _dataCollectionLoopDelay = DefaultDataCollectionLoopDelay;
                return;
            }
            
            _dataCollectionLoopDelay = value;
        }
    }

    /// <summary>
    /// Length of sliding filter to use for data collection.
    /// </summary>
    public int FilterSampleSize
    {
        get => _filterSampleSize;
        set
        {
            // Values of 1 or less become 1, a single-sample filter. The new size is pushed to the
            // existing sensor containers.
            if (value <= DefaultGroupFilterSamplesCount)
            {
                _filterSampleSize = DefaultGroupFilterSamplesCount;
            }
            else
            {
                _filterSampleSize = value;
            }
            
            UpdateFilterSampleSize();
        }
    }
    public ConcurrentDictionary<string, SampleRateTracker> SampleRatesPerSensor { get; } = new ConcurrentDictionary<string, SampleRateTracker>();

    public DateTime CollectionStartTime { get; private set; } = DateTime.Now;

    public DataCollectionService(ApplicationMessengerService messenger, ApplicationSettings applicationSettings,
        DeviceManager deviceManager, TraceFileWriter traceFileWriter)
    {
        _messenger = messenger;
        _applicationSettings = applicationSettings;
        _deviceManager = deviceManager;
        _traceFileWriter = traceFileWriter;
        _sensorDataManager = new SensorDataManager();
    }

    /// <summary>
    /// Fire and forget. The continuation runs only on a fault, logs it and clears IsCollectingData
    /// so collection can be started again.
    /// </summary>
    public void StartCollection()
    {
        // An error that ends the loop is logged, and collection can be started again.
        _ = CollectDataAsync().ContinueWith(task =>
        {
            _logger.Error(task.Exception, "Data collection stopped after an error.");
            IsCollectingData = false;
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    public void StopCollection()
    {
        IsCollectingData = false;
    }

    private void UpdateFilterSampleSize()
    {
        _sensorDataManager.UpdateFilterSampleSize(FilterSampleSize);
    }

    /// <summary>
    /// Clears collected application data. 
    /// </summary>
    public void Clear()
    {
        _sensorDataManager.Clear();
        SampleRatesPerSensor.Clear();
    }

    private async Task CollectDataAsync()
    {
        // A loop already running makes a second start return immediately.
        if (IsCollectingData) return;

        Clear();
        IsCollectingData = true;
        
        bool resetStartTime = !HasData;
        // Containers are built for the sensors present at start.
        _sensorDataManager.BuildSensorDataContainers(_deviceManager.AllPressureSensors.Keys, FilterSampleSize);

        while (IsCollectingData)
        {
            // While no sensor is active and no data exists, the start time keeps moving forward.
            // Elapsed time in the trace file then starts at the first real pass.
            if (resetStartTime) CollectionStartTime = DateTime.Now;
            
            if (!_deviceManager.AllPressureSensors.Values.Any(sensor => sensor.IsActive))
            {
                // There are no sensors to collect data from. 
                // Wait for sensors to become active before requesting data and updating the viewer. 
                
                await Task.Delay(ActiveSensorsCheckDelay);
                
                if (!_sensorDataManager.HasData) resetStartTime = true;
                
                continue;
            }

            resetStartTime = false;
            
            await CollectDataFromPressureSensorsAsync();
            
            // The sensor data has been updated. Send out message to notify sensors to update their views. 
            _messenger.Send(new UpdateSensorViewMessage());

            // Only delay the loop if it was configured to do so. A delay time of 
            // 0 tells the loop to run at the maximum rate while active. 
            if (DataCollectionLoopDelay != TimeSpan.Zero)
            {
                await Task.Delay(CalculateLoopDelay());    
            }
        }
        
        IsCollectingData = false;
    }

    private async Task CollectDataFromPressureSensorsAsync()
    {
        // One timestamp is shared by every sensor in the pass, so trace rows and plotted series
        // line up.
        DateTime sampleTime = DateTime.Now;
        bool savePassToFile = _applicationSettings.SavingToFile;
        var pressureSamples = new Dictionary<string, Pressure>();

        foreach ((string sensorName, TrackedPressureSensor? trackedPressureSensor) in _deviceManager.AllPressureSensors)
        {
            bool isActive = trackedPressureSensor.IsActive;

            // Inactive sensors still get a NaN sample each pass, which keeps all series the same
            // length.
            Pressure pressure = TrackedPressureSensor.NaNPressure;
            
            // Sensors are read one after another, each awaited before the next.
            if (isActive) pressure = await CollectDataFromSensorAsync(sensorName, trackedPressureSensor);

            // Save the reading data. 
            trackedPressureSensor.LatestPressure = pressure;

            PressureSample sample = new PressureSample(pressure, sampleTime);
            _sensorDataManager.AddSample(sensorName, sample, _dataRetentionOption.KeepTime );
            
            if (savePassToFile) pressureSamples[sensorName] = pressure;
        }
        
        // If a serial communication error occurred, a device was added or removed, or the 
        // connection to the serial interface has been lost, attempt to rebuild all interfaces. 
        bool shouldRebuildInterfaces = _deviceManager.AllPressureSensors.Values.Any(x => x.HasCommunicationError); 

        // Reconnection happens after the whole pass, so a failing port does not skip reads from
        // the other sensors in this pass.
        if (shouldRebuildInterfaces) _deviceManager.ReconnectInterfaces();

        // Only save data if it has been enabled. 
        if (savePassToFile)
        {
            TimeSpan elapsedTime = sampleTime - CollectionStartTime;
            _traceFileWriter.SaveSamplesToTraceFileAsync(elapsedTime, pressureSamples);    
        }
    }

    private async Task<Pressure> CollectDataFromSensorAsync(string sensorName, TrackedPressureSensor trackedPressureSensor)
    {
        // The blocking GetPressure call runs on the thread pool instead of the caller's context.
        return await Task.Run(() =>
        {
            // If the sensor lost communication with its host, replace the pressure reading with NaN.
            // The sensor is still displayed and attempts to reconnect to the sensor will be made at the 
            // bottom of the loop. 
            var pressureSensor = trackedPressureSensor.PressureSensor;
            DateTime requestStart = DateTime.Now;
            Result<Pressure> result = pressureSensor.GetPressure();
            // Timing is recorded even when the read fails, so CommunicationTime includes failed
            // round trips.
            trackedPressureSensor.UpdateSampleRate(DateTime.Now, requestStart);
            
            if (result.Failure)
            {
                // This flag triggers ReconnectInterfaces at the end of the pass. Only the next
                // successful read clears it.
                trackedPressureSensor.HasCommunicationError = true;

                _logger.Error($"Failed to get pressure from sensor '{sensorName}'.");
                
                return TrackedPressureSensor.NaNPressure;
            }

            trackedPressureSensor.HasCommunicationError = false;
            
            return result.Data;
        });
    }

    /// <summary>
    /// The wait is the configured delay minus the summed communication time of all sensors. For
    /// example, a 100 ms delay with three sensors at 20 ms each gives a 40 ms wait. When
    /// communication exceeds the delay, the wait is zero.
    /// </summary>
    private TimeSpan CalculateLoopDelay()
    {
        TimeSpan delay = DefaultDataCollectionLoopDelay;
        
        // Subtract percentage of time used by prior serial communication commands. 
        TimeSpan totalCommunicationTime = TimeSpan.FromMilliseconds(_deviceManager.AllPressureSensors.Sum(x => x.Value.CommunicationTime.TotalMilliseconds));

        if (totalCommunicationTime <= DataCollectionLoopDelay)
        {
            delay = DataCollectionLoopDelay - totalCommunicationTime;
        }

        return delay;
    }

    public void UpdateRetentionOption(DataRetentionOption dataRetentionOption)
    {
        // Applies from the next sample added.
        _dataRetentionOption = dataRetentionOption;
    }
    
    public IEnumerable<PressureSample> GetProcessedData(string sensorName)
    {
        return _sensorDataManager.GetProcessedData(sensorName);
    }
}
