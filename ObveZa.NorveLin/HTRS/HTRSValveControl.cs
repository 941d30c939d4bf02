using ObveZa.NorveLin.RheoLink;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.SharedDevices.ValveControls;
using ObveZa.UnitModels;
using System.IO.Ports;
using static ObveZa.NorveLin.RheoLink.CommandSet.RheoLinkCommand;

namespace ObveZa.NorveLin.HTRS;

/// <summary>
/// Houses a device for communicating with HTRS Valves.
/// </summary>
public class HTRSValveControl : BaseRheoLinkBoard, IValveControl
{
    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    public HTRSValveControl(string deviceName, string portName, int deviceAddress = RheoLinkDefaultAddress, int baudRate = DefaultBaudRate)
        : base(deviceName, portName, deviceAddress, baudRate)
    { /* nothing to do */ }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="serialPort">The serial port.</param>
    public HTRSValveControl(string deviceName, SerialPort serialPort, int deviceAddress = RheoLinkDefaultAddress)
        : base(deviceName, serialPort, deviceAddress)
    { /* nothing to do */ }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    public HTRSValveControl(string deviceName, ISerialInterface serialInterface, int deviceAddress = RheoLinkDefaultAddress)
        : base(deviceName, serialInterface, deviceAddress)
    { /* nothing to do */ }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceConfig">The device configuration.</param>
    /// <param name="serialInterface">An optional serial interface to use; otherwise creates one from the device config if unspecified.</param>
    public HTRSValveControl(IDeviceConfig deviceConfig, ISerialInterface? serialInterface = default)
        : base(deviceConfig, serialInterface)
    { /* nothing to do */ }

    /// <summary>
    /// Exposes the base device name through <see cref="IDevice"/>.
    /// </summary>
    string IDevice.Name => base.Name;

    /// <summary>
    /// Gets the current position of the valve.
    /// </summary>
    /// <returns>The position of the valve.</returns>
    public Result<int> GetValvePosition()
    {
        // Defer to base.
        return GetStatus();
    }

    /// <summary>
    /// Sets the position of the valve.
    /// </summary>
    /// <param name="position">The position to set the valve to.</param>
    /// <returns>If the valve was successfully set.</returns>
    public Result<int> SetValvePosition(int position)
    {
        // Send the command.
        var setPositionResult = SetPosition(position);
        // SetPosition sends only the low byte of position, so 300 goes out as 44. The comparison
        // below uses the full value, so a position outside 0 to 255 never succeeds.
        if (setPositionResult.Failure)
        {
            return new Result<int>(setPositionResult.Exception);
        }

        // Wait until it's done.
        var waitResult = WaitForValveMove();
        // The position is read back only after movement has stopped. If the valve is still moving
        // after ten seconds by default, the wait fails first.
        if (waitResult.Failure)
        {
            return new Result<int>(waitResult.Exception);
        }

        // Check if the position is correct.
        var currentPositionResult = GetValvePosition();
        if (currentPositionResult.Failure)
        {
            return currentPositionResult;
        }

        // Verify it hit the position.
        var currentPosition = currentPositionResult.Data;
        // The status byte read back is taken as the position. A byte equal to a defined error
        // status never reaches this point, because GetStatus reports it as a failure.
        if (currentPosition != position)
        {
            return new Result<int>(new Exception("Set position action failed"));
        }

        // Return success.
        return currentPositionResult;
    }

    /// <summary>
    /// Homes the valve.
    /// </summary>
    /// <returns>A result indicating the operation was successful or not.</returns>
    public Result HomeValve()
    {
        // Send the command.
        var homeResult = HomePosition();
        // Homing has no target to compare against, so success rests only on movement stopping
        // within the wait timeout.
        if (homeResult.Failure)
        {
            return new Result(homeResult.Exception);
        }

        // Wait until it's done.
        var waitResult = WaitForValveMove();
        return waitResult;
    }
}
