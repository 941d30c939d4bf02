/*
 * Finds CALBEDOR I2C dongles on the system's serial ports, probes each dongle's I2C addresses for
 * pressure sensors, and keeps the results in three dictionaries: interfaces by port, sensors by
 * generated name, and sensors grouped by port. LoadHardwareAsync drives the sequence. Clear closes
 * earlier interfaces, registry data is loaded, and each port gets a dongle that must connect,
 * report a firmware part number and pass the latency check. Addresses are scanned only if a COM
 * port was registered. Problems are logged and sent to the user as hardware messages instead of
 * being thrown.
 */
using ObveZa.PressureMeterDevices;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.ResultModels;

using NLog;

using PressureSensorViewer.Core.Helpers;
using PressureSensorViewer.Core.Models.Messages;
using PressureSensorViewer.Core.Models.PressureSensorData;
using PressureSensorViewer.Core.Models.SerialPortLatency;
using PressureSensorViewer.Core.Models.UserMessages;

namespace PressureSensorViewer.Core.Services;

public class DeviceManager
{
    /// <summary>
    /// Addresses 1 through 127 are probed, so each dongle scan makes 127 probe calls, and address 0
    /// is never tried.
    /// </summary>
    private const int MinimumScanAddress = 1;
    private const int MaximumScanAddress = 127;
    private const string DefaultSensorPrefix = "Sensor ";
    private const int StartingSensorNumber = 1;
    private static readonly TimeSpan ScanDelayTime = TimeSpan.FromMilliseconds(1); 
    
    /// <summary>
    /// Sensors are named in discovery order across all ports; the counter advances only when a
    /// sensor is found, and Clear resets it to 1.
    /// </summary>
    private int _genericSensorNumber = StartingSensorNumber;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly ApplicationMessengerService _messenger;
    private readonly SerialPortLatencyUtility _latencyUtility = new SerialPortLatencyUtility();
    
    // Results
    public bool IsHardwareUpdating { get; private set; } = false;
    public Dictionary<string, ISerialInterface> SerialInterfaces { get; } = new Dictionary<string, ISerialInterface>();
    /// <summary>
    /// Keyed by the generated sensor name. DataCollectionService reads this dictionary on every
    /// loop pass.
    /// </summary>
    public Dictionary<string, TrackedPressureSensor> AllPressureSensors { get; } = new Dictionary<string, TrackedPressureSensor>();
    /// <summary>
    /// Filled only during scanning. A port whose scan found no sensors is removed again.
    /// </summary>
    public Dictionary<string, List<TrackedPressureSensor>> PressureSensorsForPort { get; } = new Dictionary<string, List<TrackedPressureSensor>>();

    public DeviceManager(ApplicationMessengerService messenger)
    {
        _messenger = messenger;
    }

    public async Task LoadHardwareAsync()
    {
        // Clear runs first so interfaces from an earlier load are closed before their ports are
        // opened again.
        Clear();
        
        _messenger.SendApplicationStatusMessage("Scanning hardware...");
        
        // The flag is set before any awaited work, and FinishLoadingHardware resets it and
        // announces the end.
        IsHardwareUpdating = true;
        _messenger.Send(new UpdatingHardwareMessage());
        
        await LoadConnectedInterfacesAsync();

        // When no COM port is in the registry data, scanning is skipped and the report has already
        // told the user. FinishLoadingHardware still runs, so listeners see loading end.
        if (HostHardwareConnectedReport().Success)
        {
            await ScanSerialPortsForDevicesAsync();
        }
        
        FinishLoadingHardware();
    }

    private void FinishLoadingHardware()
    {
        IsHardwareUpdating = false;
        
        _messenger.Send(new HardwareUpdatedMessage());
    }

    /// <summary>
    /// Clears devices that may have been loaded.
    /// </summary>
    public void Clear()
    {
        // Names restart at "Sensor 1" on the next scan.
        _genericSensorNumber = StartingSensorNumber;
        
        foreach (ISerialInterface serialInterface in SerialInterfaces.Values)
        {
            // Interfaces are closed before the dictionary is emptied, because after that nothing
            // would still reference them.
            serialInterface.Close();
        }
        
        SerialInterfaces.Clear();

        AllPressureSensors.Clear();
        PressureSensorsForPort.Clear();
    }

    public async Task LoadConnectedInterfacesAsync()
    {
        // Registry data must be loaded first, because the build step goes over the utility's
        // SerialPortRegistryData.
        LoadSerialPortRegisterData();

        await BuildInterfaceDeviceObjectsAsync();
    }

    private async Task BuildInterfaceDeviceObjectsAsync()
    {
        // Ports are handled one at a time, each waiting for its connect and checks to finish.
        foreach (SerialPortRegistry registry in _latencyUtility.SerialPortRegistryData.Values)
        {
            await CreateSerialInterfaceForRegistryAsync(registry);
            
            // A small delay in time is required for the scan to work. 
            await Task.Delay(ScanDelayTime);
        }
    }

    private async Task CreateSerialInterfaceForRegistryAsync(SerialPortRegistry registry)
    {
        string portName = registry.PortName;
        
        CALBEDORDongle dongle;

        try
        {
            dongle = new CALBEDORDongle(portName, baudRate: CALBEDORDongle.DefaultBaudRate);
            
            // Ensure there isn't any delay between communications to the interface device. 
            dongle.ReadDelay = TimeSpan.Zero;
            dongle.ReceiveDelay = TimeSpan.Zero;
        }
        catch (Exception exception)
        {
            // If the dongle cannot even be constructed, the port is skipped and nothing is added
            // to SerialInterfaces.
            _logger.Error(exception);
            NotifyUser(exception);
            return;
        }
        
        // Attempt to connect to the interface device on the selected port. 
        Result result = await dongle.ConnectAsync();
        // A port that fails to connect is reported with its name and skipped.
        if (result.Failure)
        {
            Exception exception = result.Exception;
            _logger.Error(exception);

            string message = exception.Message;
            string nextMessage = $"Failed to connect to {portName}.\n{message}";
            
            NotifyUser(nextMessage, UserMessageSeverity.Error);
            return;
        }
        
        // Check that the port is a known and compatible device.
        Result<string> part = dongle.QueryFirmwarePartNumber();
        // The part-number query is the compatibility probe. The dongle is already open, so it is
        // closed before the port is dropped.
        if (part.Failure)
        {
            string message = $"Device on port {portName} is not an CALBEDOR I2C device and won't be used for sensor communication.";
            _logger.Warn(message);
            NotifyUser(message, UserMessageSeverity.Warning);
            
            dongle.Close();
            return;
        }

        // Check if the serial port latency is compatible. 
        Result latencyResult = SerialPortLatencyUtility.CheckLatency(registry);

        // The latency check uses the registry entry, not the open dongle. On failure the dongle is
        // closed; if the check passed and registry.LatencyFixed is set, the user only gets a
        // warning and the port is kept.
        if (latencyResult.Failure)
        {
            Exception exception = latencyResult.Exception;
            _logger.Error(exception);
            NotifyUser(exception);
            
            dongle.Close();
            return;
        }
        else if (registry.LatencyFixed)
        {
            string message = $"Latency time on port {portName} changed to 1ms so it can be " +
                             $"used in this application.";
            _logger.Warn(message);
            NotifyUser(message, UserMessageSeverity.Warning);
        }

        // Save it in the list of serial ports.
        SerialInterfaces[portName] = dongle;
    }

    public async Task ScanSerialPortsForDevicesAsync()
    {
        foreach (ISerialInterface serialInterface in SerialInterfaces.Values)
        {
            // Only CALBEDOR dongles are scanned; other ISerialInterface entries get no port list.
            if (serialInterface is not CALBEDORDongle dongle) continue;

            string portName = serialInterface.PortName;
            // The list must exist before scanning, because each found sensor is appended to it
            // inside the probe.
            PressureSensorsForPort[portName] = new List<TrackedPressureSensor>(); 
            
            bool hasDevicesToCommunicateWith = await ScanDevicesOnDongleAsync(dongle);
            
            // Disconnect interface devices that didn't find any external devices.
            if (!hasDevicesToCommunicateWith)
            {
                // The closed dongle stays in SerialInterfaces; only its port list is removed.
                dongle.Close();
                PressureSensorsForPort.Remove(portName);
            }
        }
        
        // Notify user of hardware scan results.
        int deviceCount = AllPressureSensors.Count;
        _messenger.SendApplicationStatusMessage($"Scan complete, {deviceCount} devices found");
        
        string message = $"Scan complete, {deviceCount} device(s) found";
        _messenger.SendApplicationStatusMessage(message);

        bool noDevices = deviceCount == 0;
        // This count includes dongles closed for having no sensors, so the warning appears when at
        // least one dongle passed the checks but no address answered.
        bool isHardwareConnected = SerialInterfaces.Count > 0;
        if (noDevices && isHardwareConnected)
        {
            NotifyUser(message, UserMessageSeverity.Warning);
        }
    }

    private async Task<bool> ScanDevicesOnDongleAsync(CALBEDORDongle dongle)
    {
        bool hasDevices = false;
        
        // Scan every valid address and test if a pressure sensor is there.
        for (int i2cAddress = MinimumScanAddress; i2cAddress <= MaximumScanAddress; i2cAddress++)
        {
            bool didFindDevice = await ScanDeviceOnDongleAsync(dongle, i2cAddress);
            // The OR keeps the result true once any sensor answers, and the loop still probes
            // every remaining address.
            hasDevices |= didFindDevice;
        }
        
        return hasDevices;
    }

    /// <summary>
    /// Ports are taken from sensors flagged with HasCommunicationError, and Distinct makes a port
    /// with several failing sensors reconnect once. DataCollectionService calls this after a
    /// collection pass in which any sensor had that flag.
    /// </summary>
    public void ReconnectInterfaces()
    {
        // Need to close all existing interfaces and open them again
        // to clear communication errors. 
        IEnumerable<string> interfacesToBeReconnected = AllPressureSensors.Values
            .Where(s => s.HasCommunicationError).Select(x => x.PortName).Distinct();

        foreach (string portName in interfacesToBeReconnected)
        {
            SerialInterfaces.TryGetValue(portName, out ISerialInterface? serialInterface);

            // TryGetValue leaves null for an unknown port, so the pattern fails and that port is
            // skipped.
            if (serialInterface is CALBEDORDongle dongle)
            {
                dongle.Connect();    
            }
        }
    }

    private async Task<bool> ScanDeviceOnDongleAsync(CALBEDORDongle dongle, int i2cAddress)
    {
        string portName = dongle.PortName;
        
        _messenger.SendApplicationStatusMessage($"Checking I2C address {i2cAddress} on {portName}.");
        
        // The name is formed before probing, but the counter only advances on success, so misses
        // leave no gaps: sensors at addresses 5 and 9 on the first port become "Sensor 1" and
        // "Sensor 2".
        var deviceName = $"{DefaultSensorPrefix}{_genericSensorNumber}";
        
        var deviceFound = false;
        
        try
        {
            // The blocking probe runs on a thread-pool thread. The dictionaries and counter are
            // updated inside it, and because each probe is awaited before the next starts, those
            // updates happen one at a time.
            await Task.Run(() =>
            {
                Result<IPressureSensor> factoryResult = PressureSensorFactory.CheckForPressureSensor(dongle, i2cAddress, deviceName);

                // A failed factory result is reported to the user as an error for this address.
                if (factoryResult.Failure)
                {
                    Exception exception = factoryResult.Exception;
                    _logger.Error(exception);
                    
                    string message = $"Failed to find pressure sensor.\n{exception.Message}";
                    NotifyUser(message, UserMessageSeverity.Error);
                    return;
                }

                IPressureSensor? pressureSensor = factoryResult.Data;

                // A successful result with no sensor means nothing is at this address; the probe
                // returns quietly and deviceFound stays false.
                if (pressureSensor is null) return;
                
                deviceFound = true;
                
                var sensor = new TrackedPressureSensor(_messenger, 
                    pressureSensor, 
                    (DeviceAddress)i2cAddress, 
                    portName);
                
                AllPressureSensors[deviceName] = sensor;
                
                PressureSensorsForPort[portName].Add(sensor);
                
                _genericSensorNumber += 1;
            });
        }
        catch (Exception exception)
        {
            // An exception escaping the probe counts as no device, and it is logged but not shown
            // to the user.
            deviceFound = false;
            
            _logger.Error(exception);
        }

        return deviceFound;
    }

    public ErrorList LoadSerialPortRegisterData() => _latencyUtility.LoadSerialPortRegisterData();

    /// <summary>
    /// Succeeds when the registry data lists at least one port. Otherwise it logs, notifies the
    /// user, sets the status text and returns the failed result, which makes LoadHardwareAsync skip
    /// scanning.
    /// </summary>
    public Result HostHardwareConnectedReport()
    {
        if (_latencyUtility.SerialPortRegistryData.Count == 0)
        {
            var exception = new Exception("No COM ports are connected to the system, check device wiring and power connections.");
            _logger.Error(exception);
            NotifyUser(exception);
            _messenger.SendApplicationStatusMessage("No compatible hardware found");

            return new Result(exception);
        }

        return Result.Ok;
    }
    
    /// <summary>
    /// Every message from this class goes through here and is tagged SystemHardware.
    /// </summary>
    private void NotifyUser(string message, UserMessageSeverity severity)
    {
        UserMessageType hardwareMessageType = UserMessageType.SystemHardware;
        _messenger.NotifyUser(message, severity, hardwareMessageType);
    }

    private void NotifyUser(Exception exception)
    {
        string message = exception.Message;
        UserMessageSeverity severity = UserMessageSeverity.Error;

        NotifyUser(message, severity);
    }
}
