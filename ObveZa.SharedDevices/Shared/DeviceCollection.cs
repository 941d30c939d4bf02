using System;
using System.Collections.Generic;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Represents a collection of devices, with unique names.
/// </summary>
/// <typeparam name="T">The device type contained.</typeparam>
public class DeviceCollection<T> : IEnumerable<T> where T : IDevice
{
    /// <summary>
    /// Names match ignoring case, so "Pump" and "PUMP" count as the same device and the second one
    /// is rejected.
    /// </summary>
    private readonly Dictionary<string, T> _devicesByName = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Adds the device.
    /// </summary>
    /// <param name="device">The device to add.</param>
    /// <returns>True if device added, false if device name coincides with one already added.</returns>
    public Result AddDevice(T device)
    {
        // Failures come back as a Result instead of being thrown. The catch also turns a null
        // device into a failed Result.
        try
        {
            string? deviceName = device.Name;
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                string message = "Device name is required in order to add device.";
                return new Result(new Exception(message));
            }

            // TryAdd keeps the first device under a name; a duplicate leaves the collection
            // unchanged.
            if (!_devicesByName.TryAdd(deviceName, device))
            {
                string message = $"A device named '{deviceName}' has already been added.";
                return new Result(new Exception(message));
            }

            return Result.Ok;
        }
        catch (Exception e)
        {
            return new Result(e);
        }
    }

    /// <summary>
    /// Determines whether the collection contains a device with provided name.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <returns></returns>
    public bool HasDevice(string deviceName)
    {
        // Unlike TryGetDevice, this passes a null name straight to the dictionary, which throws
        // ArgumentNullException.
        return _devicesByName.ContainsKey(deviceName);
    }

    /// <summary>
    /// Tries the get device with the provided name.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="device">The device, if found.</param>
    /// <returns></returns>
    public bool TryGetDevice(string deviceName, out T device)
    {
        // Dictionary lookups throw on a null key, so null is handled here as "not found".
        if (deviceName is null)
        {
            device = default;
            return false;
        }

        return _devicesByName.TryGetValue(deviceName, out device);
    }

    public IEnumerator<T> GetEnumerator()
    {
        // The dictionary does not guarantee insertion order, and adding devices while enumerating
        // throws InvalidOperationException.
        return _devicesByName.Values.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Clears the collection.
    /// </summary>
    public void Clear()
    {
        _devicesByName.Clear();
    }
}
