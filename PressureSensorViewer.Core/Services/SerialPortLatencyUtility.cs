/*
 * Walks the Windows registry below a fixed local-machine path and reads each device entry's port
 * name and latency timer. It stores one SerialPortRegistry for each port that is currently
 * present. LoadSerialPortRegisterData opens the root, clears earlier results and checks for
 * administrator rights, then starts a recursive walk. The walk stops going deeper at any key that
 * holds a Device Parameters subkey. When running as administrator, a latency other than 1 ms is
 * rewritten and read back. Failures are logged and collected into an ErrorList rather than thrown.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using NLog;

using ObveZa.UnitModels;
using ObveZa.UnitModels.ResultModels;

using PressureSensorViewer.Core.Models.SerialPortLatency;

using System.IO.Ports;
using System.Security.Principal;

namespace PressureSensorViewer.Core.Services;

/* Helpers classes for RegistryKey:
 * https://learn.microsoft.com/en-us/dotnet/api/microsoft.win32.registrykey
 */

/// <summary>
/// Provides port and latency information stored in Windows registry.
/// </summary>
public class SerialPortLatencyUtility
{
    private const string FTDIRootRegisterDirectory = @"SYSTEM\CurrentControlSet\Enum\FTDIBUS";
    private const string DeviceParametersKey = "Device Parameters";
    private const string LatencyParametersKey = "LatencyTimer";
    private const string PortNameParametersKey = "PortName";

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by port name. If two device entries report the same port name, Add throws inside
    /// AddSerialPortRegistry, and that second entry comes back as a failed Result.
    /// </summary>
    public Dictionary<string, SerialPortRegistry> SerialPortRegistryData { get; } = [];

    public SerialPortLatencyUtility()
    {
    }

    public ErrorList LoadSerialPortRegisterData()
    {
        var errors = new ErrorList();

        // open registers if available
        var rootKeyResult = GetFTDIRootKey();
        if (rootKeyResult.Failure)
        {
            errors.AddResultIfError(rootKeyResult);
            return errors;
        }

        // The root key stays open until the whole recursive walk has returned.
        using var rootKey = rootKeyResult.Data;
        // The dictionary is cleared only after the root opens, so a scan that fails at the root
        // leaves the previous results in place.
        SerialPortRegistryData.Clear();

        // check if asAdmin
        using var identity = WindowsIdentity.GetCurrent();
        // Administrator rights decide whether subkeys are opened writable, and a writable key is
        // what lets the latency be corrected later.
        var asAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);

        return LoadFTDIRegistersRecursive(rootKey, asAdmin);
    }

    /// <summary>
    /// Check if the serial port's registry latency (as described in the registry) is correct. 
    /// If not correct, display a message to the user.
    /// </summary>
    /// <param name="registry"></param>
    /// <returns></returns>
    public static Result CheckLatency(SerialPortRegistry registry)
    {
        // Has no side effects: it only builds a failed Result naming the port, its current latency
        // and the required latency. The caller decides how to show it.
        if (!registry.LatencyTimerCorrect)
        {
            var correctLatency = SerialPortRegistry.CorrectLatencyTimerMilliseconds;
            var exception = new Exception($"CALBEDOR I2C device on port '{registry.PortName}' has " +
                $"incorrect latency of {registry.LatencyTimerMilliseconds}ms. " +
                $"Set COM port latency to {correctLatency}ms through Windows Device Manager to use this COM port in this application.");
            return new Result(exception);
        }

        return Result.Ok;
    }

    private ErrorList LoadFTDIRegistersRecursive(RegistryKey? currentRegistryKey, bool asAdmin)
    {
        var errorList = new ErrorList();

        // A null key produces one recorded error instead of an exception.
        if (currentRegistryKey == null)
        {
            var ex = new Exception("No child key to load.");
            errorList.AddException(ex);
            _logger.Error(ex);
            return errorList;
        }

        IEnumerable<string> subkeyNames;
        try
        {
            // If reading subkey names fails, the error is recorded and only this branch of the
            // walk ends.
            subkeyNames = currentRegistryKey.GetSubKeyNames();
        }
        catch (Exception ex)
        {
            errorList.AddException(ex);
            _logger.Error(ex);
            return errorList;
        }

        // A key that owns Device Parameters is treated as a device entry, and its other subkeys
        // are not searched.
        if (subkeyNames.Contains(DeviceParametersKey))
        {
            var addPortResult = AddSerialPortDeviceParameters(currentRegistryKey, asAdmin);
            errorList.AddResultIfError(addPortResult);
            return errorList;
        }

        // if not, keep going recursively
        foreach (var subKeyName in subkeyNames)
        {
            // A child that cannot be opened is recorded and skipped, so its siblings are still
            // scanned. Errors from every depth are merged into one list.
            var openChildKeyResult = OpenSubKey(currentRegistryKey, subKeyName, asAdmin);
            if (openChildKeyResult.Failure)
            {
                errorList.AddResultIfError(openChildKeyResult);
            }
            else
            {
                // Each child key is disposed after its subtree is walked.
                using var currentChildKey = openChildKeyResult.Data;
                var childErrors = LoadFTDIRegistersRecursive(currentChildKey, asAdmin);
                errorList.AddErrorList(childErrors);
            }
        }

        return errorList;
    }

    private Result AddSerialPortDeviceParameters(RegistryKey currentRegistryKey, bool asAdmin)
    {
        Result<RegistryKey> getSubkeyResult;
        var attempt = 0;
        // Makes at most two tries. The first uses the writable flag from the admin check; the
        // second opens read-only, so an admin whose write access is refused can still read the
        // values. For a non-admin, both tries are the same read-only open.
        do
        {
            if (attempt == 0)
            {
                getSubkeyResult = OpenSubKey(currentRegistryKey, DeviceParametersKey, asAdmin);
            }
            else
            {
                getSubkeyResult = OpenSubKey(currentRegistryKey, DeviceParametersKey, false);
            }
            attempt++;
        }
        while (getSubkeyResult.Failure && attempt < 2);

        if (getSubkeyResult.Failure)
        {
            var ex = new Exception($"Failed to get device parameters registry for {currentRegistryKey.Name}.", getSubkeyResult.Exception);
            _logger.Error(ex);
            return new Result(ex);
        }

        var deviceParameters = getSubkeyResult.Data;
        // AddSerialPortRegistry takes over the opened key and closes it in its finally block.
        return AddSerialPortRegistry(deviceParameters, asAdmin);
    }

    private Result AddSerialPortRegistry(RegistryKey deviceParameters, bool asAdmin)
    {
        try
        {
            var correctedLatencyTimer = false;
            var latencyTimer = GetLatencyValue(deviceParameters);
            var portName = (string?) deviceParameters.GetValue(PortNameParametersKey);
            if (string.IsNullOrWhiteSpace(portName))
            {
                var portNameEx = new Exception("Registry port name is invalid.");
                _logger.Error(portNameEx);
                return new Result(portNameEx);
            }

            // Correction is tried only with admin rights and an existing value. A missing latency
            // stays null, which makes the SerialPortRegistry constructor throw; the catch below
            // turns that into a failed Result.
            var timerHasValue = latencyTimer.HasValue;
            var incorrectLatency = latencyTimer != SerialPortRegistry.CorrectLatencyTimerMilliseconds;
            if (asAdmin && timerHasValue && incorrectLatency)
            {
                correctedLatencyTimer = FixPortLatency(deviceParameters);
                // The value is read back after writing, so on success 16 becomes 1. If the write
                // fails, the old value is kept and correctedLatencyTimer stays false.
                latencyTimer = GetLatencyValue(deviceParameters);
            }

            var registry = new SerialPortRegistry(portName, latencyTimer, correctedLatencyTimer);
            // Only ports listed by SerialPort.GetPortNames are stored. Entries for ports not
            // currently present are skipped but still return success.
            var portNames = SerialPort.GetPortNames();
            if (portNames.Contains(portName))
            {
                SerialPortRegistryData.Add(portName, registry);
            }
            return Result.Ok;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return new Result(ex);
        }
        finally
        {
            // Closes the key on every path, including early returns and exceptions.
            deviceParameters.Close();
        }
    }

    private static int? GetLatencyValue(RegistryKey deviceParameters)
    {
        // Gives null when the value is missing. A value of a non-integer registry type makes the
        // cast throw, and the caller's catch handles it.
        var latencyValue = (int?) deviceParameters.GetValue(LatencyParametersKey);
        return latencyValue;
    }

    private Result<RegistryKey> GetFTDIRootKey()
    {
        var getRoot = OpenLocalMachineSubKey(FTDIRootRegisterDirectory);

        if (getRoot.Failure)
        {
            // A missing root key is reported as no such serial ports installed, with the original
            // error kept as the inner exception.
            var ex = new Exception("Failed to scan ports, no FTDI serial ports are installed.", getRoot.Exception);
            _logger.Error(ex);
            return new Result<RegistryKey>(ex);
        }

        return getRoot;
    }

    private Result<RegistryKey> OpenLocalMachineSubKey(string registryPath)
    {
        try
        {
            // Opens read-only and returns null for a missing path. Both null and thrown errors
            // become failed Results.
            var registryKey = Registry.LocalMachine.OpenSubKey(registryPath);
            if (registryKey == null)
            {
                var ex = new Exception($"Failed to open registry at '{registryPath}'.");
                _logger.Error(ex);
                return new Result<RegistryKey>(ex);
            }

            return registryKey;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return new Result<RegistryKey>(ex);
        }
    }

    private Result<RegistryKey> OpenSubKey(RegistryKey registryKey, string subKeyName, bool writable)
    {
        try
        {
            // The writable flag is passed straight through. An exception here is wrapped in a
            // message naming the subkey.
            var subKey = registryKey.OpenSubKey(subKeyName, writable);
            if (subKey == null)
            {
                var ex = new Exception($"Unable to get '{subKeyName}' registry key.");
                _logger.Error(ex);
                return new Result<RegistryKey>(ex);
            }

            return subKey;
        }
        catch (Exception ex)
        {
            var getSubkey = new Exception($"Unable to get '{subKeyName}' registry key.", ex);
            _logger.Error(getSubkey);
            return new Result<RegistryKey>(getSubkey);
        }
    }

    private bool FixPortLatency(RegistryKey deviceParameters)
    {
        try
        {
            // SetValue throws if the key was opened read-only; that case returns false.
            deviceParameters.SetValue(LatencyParametersKey, SerialPortRegistry.CorrectLatencyTimerMilliseconds);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return false;
        }
    }
}
