/*
 * Keeps samples ordered by timestamp and trims old ones on each add, so the collection stays
 * within an optional count cap and an optional time span. AddSample inserts and trims, GetLatest
 * reads the newest entry, and enumeration runs oldest first. A sample with the same timestamp as
 * an existing one replaces it.
 */
using System;

namespace ObveZa.UnitModels.DataSampleModels;

using System.Collections;

public class DataSampleCollection<T> : IEnumerable<T> where T : IDataSample
{
    private const int MinimumAllowedMaxSampleCount = 2;
    private const int MinimumAllowedMaxSampleSpanMilliseconds = 10;

    /// <summary>
    /// Sorted ascending by timestamp, so First is the oldest entry and Last the newest.
    /// </summary>
    protected SortedDictionary<DateTime, T> _samples = new();

    protected DateTime? LastUpdatedTime { get; private set; } = null;
    
    public int? MaxSampleCount { get; set; }
    public TimeSpan? MaxSampleSpan { get; set; }

    /// <summary>
    /// A null limit disables that limit. A count below 2 or a span below 10 ms throws
    /// ArgumentException.
    /// </summary>
    public DataSampleCollection(int? maxSampleCount = null, TimeSpan? maxSampleSpan = null)
    {
        switch (maxSampleCount)
        {
            case < MinimumAllowedMaxSampleCount when maxSampleCount != null:
            {
                var exceptionMessage = $"{nameof(DataSampleCollection<T>)}: Maximum sample count must be at "
                                       + $"least {MinimumAllowedMaxSampleCount} samples, if set.";
                throw new ArgumentException(exceptionMessage, nameof(maxSampleCount));
            }
            default:
                MaxSampleCount = maxSampleCount;
            break;
        }

        switch (maxSampleSpan?.TotalMilliseconds)
        {
            case < MinimumAllowedMaxSampleSpanMilliseconds:
            {
                var exceptionMessage = $"{nameof(DataSampleCollection<T>)}: Maximum sample span must be at "
                                       + $"least {MinimumAllowedMaxSampleSpanMilliseconds} milliseconds, if set.";
                throw new ArgumentException(exceptionMessage, nameof(maxSampleSpan));
            }
            default:
                MaxSampleSpan = maxSampleSpan;
                break;
        }
    }
    
    public virtual void AddSample(T sample)
    {
        var timestamp = sample.Timestamp;
        _samples[timestamp] = sample;
        
        // A null cap makes the lifted comparison false, so nothing is trimmed. One removal is
        // enough because each call adds at most one entry.
        if (_samples.Count > MaxSampleCount)
        {
            var staleTimestamp = _samples.First().Key;
            _samples.Remove(staleTimestamp);
        }

        if (MaxSampleSpan != null)
        {
            // The cutoff is taken from the added sample's timestamp. With a 5 s span, a sample at
            // t = 10 s removes every entry older than t = 5 s.
            var staleTimestamp = timestamp - MaxSampleSpan.Value;
            // ToArray snapshots the keys first, because removing from the dictionary while
            // enumerating its key collection would throw.
            var pressureSamplesToRemove = _samples.Keys.Where(x => x < staleTimestamp).ToArray();
            foreach (var pressureSampleTimestamp in pressureSamplesToRemove)
            {
                _samples.Remove(pressureSampleTimestamp);
            }
        }
        
        LastUpdatedTime = sample.Timestamp;
    }

    public virtual void Clear()
    {
        _samples.Clear();
    }

    public Result<T> GetLatest()
    {
        try
        {
            // An empty store gives a failed Result. Otherwise the newest value converts implicitly
            // to a successful Result<T>.
            if (!_samples.Any())
            {
                var message = "Collection is empty.";
                return new Result<T>(new Exception(message));
            }

            return _samples.Values.Last();
        }
        catch (Exception e)
        {
            return new(e);
        }
    }

    public IEnumerator<T> GetEnumerator() => _samples.Values.GetEnumerator();
    
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
