/*
 * Keeps one SensorDataCollection per sensor name in a concurrent dictionary and routes samples,
 * filter-size changes and reads of processed data to them. Containers must be built before
 * AddSample is called for a name. HasData becomes true with the first stored sample and false
 * again only on Clear.
 */
using System.Collections.Concurrent;

using ObveZa.UnitModels;
using ObveZa.UnitModels.DataSampleModels;

using NLog;

using PressureSensorViewer.Core.Models.DataCollection;

namespace PressureSensorViewer.Core.Services;

/// <summary>
/// Handles managing the data that's collected by a <see cref="DataCollectionService"/>.
/// </summary>
public class SensorDataManager
{
    private readonly ConcurrentDictionary<string, SensorDataCollection> _sensorData = new ConcurrentDictionary<string, SensorDataCollection>();
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Gets if the service has pressure sensor data.
    /// </summary>
    public bool HasData { get; private set; }
    
    public void Clear()
    {
        _sensorData.Clear();
        HasData = false;
    }

    public void BuildSensorDataContainers(IEnumerable<string> sensorNames, int filterSampleSize)
    {
        foreach (string sensorName in sensorNames)
        {
            // Existing containers keep their samples and filter size; only new names get a
            // container with the given size.
            if (_sensorData.ContainsKey(sensorName)) continue;

            _sensorData[sensorName] = new SensorDataCollection(filterSampleSize);
        }
    }

    public Result AddSample(string sensorName, PressureSample pressureSample, TimeSpan maxSampleSpan)
    {
        try
        {
            // An unknown sensor name makes the indexer throw, which is caught, logged and returned
            // as a failed Result, leaving HasData unchanged.
            _sensorData[sensorName].AddSample(pressureSample, maxSampleSpan);
            HasData = true;
            
            return Result.Ok;
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
            return new Result(exception);
        }
    }
    
    public IEnumerable<PressureSample> GetProcessedData(string sensorName)
    { 
        _sensorData.TryGetValue(sensorName, out SensorDataCollection? sensorData);

        // An unknown name gives an empty sequence, not null.
        if (sensorData is null) return Array.Empty<PressureSample>();
        
        return sensorData.ProcessedSamples;
    }

    public void UpdateFilterSampleSize(int filterSampleSize)
    {
        foreach (SensorDataCollection sensorDataCollection in _sensorData.Values)
        {
            // Changes the filter size of containers that already exist; containers built later
            // take the size passed to BuildSensorDataContainers.
            sensorDataCollection.FilterSampleSize = filterSampleSize;
        }
    }
}
