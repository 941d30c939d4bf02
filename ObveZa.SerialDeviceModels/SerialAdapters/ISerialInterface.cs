using System;
using System.Collections.Generic;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;

namespace ObveZa.SerialDeviceModels.SerialAdapters;

/// <summary>
/// Generic serial interface controller
/// </summary>
public interface ISerialInterface : IConnectedDevice
{
    /// <summary>
    /// Flag indicates if attached serial interface uses the I2C protocol
    /// </summary>
    bool IsI2C { get; }

    /// <summary>
    /// Name of the port as reported to dependency injection container, usually a serial/COM port name
    /// </summary>
    string PortName { get; }
        
    /// <summary>
    /// Send message over serial interface type; wait for communication bus acknowledege but no response back
    /// </summary>
    /// <param name="deviceAddress">Protocol target device Address</param>
    /// <param name="commandBytes">Command bytes to send without protocol information</param>
    /// <returns>Success result or exception on failure</returns>
    Result Send(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes);

    /// <summary>
    /// Query data through serial interface for response data
    /// </summary>
    /// <param name="deviceAddress">Protocol defined target Address</param>
    /// <param name="commandBytes">Bytes to send as query to get sensor response data</param>
    /// <param name="requestedDataBytes">Optional number of data bytes to read rather than bytes based on Response packet length, default null</param>
    /// <param name="readDelay">Amount of time to delay between the write of a query command and the start of response parsing, default null</param>
    /// <param name="timeout">Amount of time to wait for response before timing out, default null for no timeout</param>
    /// <returns>Returns success with a collection of bytes or failure with exception</returns>
    Result<byte[]> Query(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes, int? requestedDataBytes = null, TimeSpan? readDelay = null, TimeSpan? timeout = null);
}
