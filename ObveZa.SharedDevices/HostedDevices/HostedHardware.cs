using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using NLog;
using System;
using System.Linq;

namespace ObveZa.SharedDevices.HostedDevices;

/// <summary>
/// Base type for hosted hardware
/// </summary>
/// <typeparam name="T">The type of the device hosting us.</typeparam>
public abstract class HostedHardware<T> 
    where T : IHostDevice
{
    /// <summary>
    /// Constant value for Error Status.
    /// </summary>
    protected const string ErrorStatus = "Error";
    /// <summary>
    /// Constant value for Ok Status.
    /// </summary>
    protected const string OkStatus = "Ok";

    /// <summary>
    /// The device hosting us.
    /// </summary>
    protected readonly T _hostDevice;

    /// <summary>
    /// Our friendly name.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// The name of the signal on the host device that we represent (i.e. Host's call it)
    /// </summary>
    public string SignalName { get; protected set; }

    /// <summary>
    /// Our status.
    /// </summary>
    public string Status { get; protected set; } = "Initializing";
    /// <summary>
    /// Whether we're ready to use.
    /// </summary>
    public bool IsReadyToUse { get; protected set; } = false;

    /// <summary>
    /// Logger.
    /// </summary>
    protected readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// C'tor using individual values for info
    /// </summary>
    /// <param name="deviceName">The name of device hosted.</param>
    /// <param name="hostSignalName">The name of the signal represented on the host.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <exception cref="ArgumentException"></exception>
    public HostedHardware(string deviceName, string hostSignalName, T hostDevice)
    {
        // This must be assigned before CheckArguments, which reads the host's signal names.
        _hostDevice = hostDevice;
        // If a check throws, the constructor fails and no half-built instance is returned.
        CheckArguments(deviceName, hostSignalName);

        Name = deviceName;
        SignalName = hostSignalName;
        
        SetReady();
    }

    /// <summary>
    /// C'tor using a hardware config object for some info
    /// </summary>
    /// <param name="hardwareConfig">Config object containing the name and signal name.</param>
    /// <param name="hostDevice">The host device.</param>
    /// <exception cref="ArgumentException"></exception>
    public HostedHardware(IHostedHardwareConfig hardwareConfig, T hostDevice)
    {
        _hostDevice = hostDevice;

        // Only Name and HostSignalName are read from the config.
        var deviceName = hardwareConfig.Name;
        var hostSignalName = hardwareConfig.HostSignalName;
        CheckArguments(deviceName, hostSignalName);

        Name = deviceName;
        SignalName = hostSignalName;

        // Status changes from "Initializing" to "Ready" only after every argument check has
        // passed.
        SetReady();
    }

    private void CheckArguments(string deviceName, string hostSignalName)
    {
        if (string.IsNullOrWhiteSpace(deviceName))
        {
            throw new ArgumentException("HostedHardware requires a device name.");
        }

        if (string.IsNullOrWhiteSpace(hostSignalName))
        {
            throw new ArgumentException("HostedHardware requires a signal name on host.");
        }

        // Enumerable.Contains uses the default string comparer, so the match is exact and
        // case-sensitive. A null host device throws here.
        if (!_hostDevice.SignalNames.Contains(hostSignalName))
        {
            throw new ArgumentException($"Hosted device '{_hostDevice.Name}'" +
                $" does not have signal named '{hostSignalName}'");
        }
    }

    private void SetReady()
    {
        Status = "Ready";
        IsReadyToUse = true;
    }
}
