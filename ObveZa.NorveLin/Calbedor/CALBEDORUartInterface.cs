using ObveZa.NorveLin.Calbedor.CommandSet;
using ObveZa.NorveLin.Calbedor.Helpers;
using ObveZa.SerialDeviceModels.Exceptions;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using NLog;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;

namespace ObveZa.NorveLin.Calbedor;

/// <summary>
/// 
/// This object communicates directly with <see cref="SerialPort"/> devices.
/// 
/// For more information, see the Calbedor UART specification PDF.
/// </summary>
public class CALBEDORUartInterface : BaseDevice, ISerialInterface
{
    /// <summary>
    /// The default timeout for messages in general.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// The amount of time to wait after checking if the message is complete.
    /// </summary>
    private static readonly TimeSpan WaitTimeBetweenReceiveChecks = TimeSpan.FromMilliseconds(1);

    /// <summary>
    /// Gets the logger for this instance.
    /// </summary>
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Gets or sets the interval for the receive timeout.
    /// </summary>
    public TimeSpan ReceiveTimeout { get; set; } = DefaultTimeout;

    /// <summary>
    /// Shadows the base class <see cref="IDevice.Name"/> with
    /// a more qualified <see cref="string"/> value.
    /// </summary>
    string IDevice.Name => base.Name;

    /// <summary>
    /// Gets the port this device is connected on.
    /// </summary>
    public SerialPort SerialPort { get; private set; }

    /// <summary>
    /// Gets the connection status for this object.
    /// </summary>
    public string Status => SerialPort.IsOpen ? "Connected" : "Not Connected";

    /// <summary>
    /// Gets if the device is connected.
    /// </summary>
    public bool IsConnected => SerialPort.IsOpen;

    /// <summary>
    /// Indicates whether this device is an I2C controller.
    /// </summary>
    public bool IsI2C => false;

    /// <summary>
    /// Gets the port name this interface connects on.
    /// </summary>
    public string PortName => SerialPort.PortName;

    /// <summary>
    /// Gets the connection information for this object.
    /// </summary>
    public string ConnectionInfo => SerialPort.PortName;

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="portName">COM port of device in format "COM 1", "COM 3", etc.</param>
    /// <param name="baudRate">Default is 115200.</param>
    public CALBEDORUartInterface(string portName, int baudRate = CALBEDORUartInterfaceHelpers.DefaultBaudRate)
        : base(nameof(CALBEDORUartInterface))
    {
        SerialPort = SerialPortHelpers.CreateSerialPort(portName, baudRate);
        // Write(string) in SendPacket converts text with SerialPort.Encoding. The raw-byte trace
        // uses SerialPortHelpers.DefaultEncoding. Setting both to the same encoding keeps the
        // logged bytes equal to the bytes written.
        SerialPort.Encoding = SerialPortHelpers.DefaultEncoding;
    }

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="serialPort">COM port of device.</param>
    public CALBEDORUartInterface(SerialPort serialPort)
        : base(nameof(CALBEDORUartInterface)) => SerialPort = serialPort;

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="deviceConfig">The device configuration.</param>
    /// <param name="fallbackBaudRate">Optional fallback for the baud rate.</param>
    public CALBEDORUartInterface(IDeviceConfig deviceConfig, int fallbackBaudRate = CALBEDORUartInterfaceHelpers.DefaultBaudRate)
            : base(deviceConfig)
    {
        // Create serial port from device config.
        SerialPort = deviceConfig.CreateSerialPort(fallbackBaudRate);
        // Matched to the encoding used for the raw-byte trace in SendPacket, as in the port-name
        // constructor.
        SerialPort.Encoding = SerialPortHelpers.DefaultEncoding;

        // Check for optional config settings.
        if (deviceConfig.ReceiveTimeoutInSeconds.HasValue)
        {
            // Overrides the 500 ms default for every call that passes no timeout; 0.25 seconds
            // becomes 250 ms. Receive truncates it to whole milliseconds.
            ReceiveTimeout = TimeSpan.FromSeconds(deviceConfig.ReceiveTimeoutInSeconds.Value);
        }
    }

    /// <summary>
    /// Asynchronously opens the port.
    /// </summary>
    /// <returns>A task containing a result if the port was successfully opened or not.</returns>
    public async Task<Result> ConnectAsync() => await Task.Run(Connect);

    /// <summary>
    /// Initializes the connection to the hardware.
    /// </summary>
    /// <returns>If the operation was successful or not.</returns>
    public Result Connect()
    {
        // Failures come back as a Result rather than an exception, so callers must check it.
        try
        {
            // Open the port.
            if (SerialPort.IsOpen)
            {
                // Opening a port that is already open throws, so a repeated Connect returns
                // success here instead.
                return Result.Ok;
            }

            SerialPort.Open();

            // Check if port is open
            if (!IsConnected)
            {
                // Open() returned without throwing, yet the port reports closed; this is reported
                // as a failure carrying a new exception.
                var exceptionMessage = _loggerHeader + "SerialPort.Open() was successful but device connection did not open.";
                return new Result(new Exception(exceptionMessage));
            }

            // Return success.
            return Result.Ok;
        }
        catch (Exception ex)
        {
            // Log exception.
            _logger.Error(ex, _loggerHeader + nameof(CALBEDORUartInterface) + "Failed to connect or initialize.");

            // Pass exception to result and return.
            return new Result(ex);
        }
    }

    /// <summary>
    /// Closes this instance.
    /// </summary>
    public Result Close()
    {
        // Close errors are logged and returned, never thrown.
        try
        {
            // Attempt to close the port; store result.
            SerialPort.Close();

            // Return success.
            return Result.Ok;
        }
        catch (Exception ex)
        {
            // Log exception.
            _logger.Error(ex, _loggerHeader + "Failed to close serial port.");

            // Pass exception to result and return.
            return new Result(ex);
        }
    }

    /// <summary>
    /// Sends a raw command to the device, returning the data part of the response
    /// after it has been checked for errors.
    /// </summary>
    /// <param name="deviceAddress">The address of the board.</param>
    /// <param name="commandBytes">The byte representation of the query command to send.</param>
    /// <param name="requestedDataBytes">Unused parameter only provided for compatibility with other available
    /// <see cref="ISerialInterface"/> implementations.</param>
    /// <param name="readDelay">Unused parameter only provided for compatibility with other available
    /// <see cref="ISerialInterface"/> implementations.</param>
    /// <param name="timeout">The amount of time to allow for waiting for and receiving a response from
    /// the device; defaults to the interface's preset value.</param>
    /// <returns>A result containing the bytes in the 'DATA' field of a response
    /// if the query was successful, or an exception in the event it is not.</returns>
    public Result<byte[]> Query(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes, int? requestedDataBytes = null, TimeSpan? readDelay = null, TimeSpan? timeout = null)
    {
        // Send the command packet.
        var sendDataResult = SendPacket(deviceAddress, commandBytes, timeout);
        // The failed result from SendPacket or Receive already holds the exception and is passed
        // on unchanged.
        if (sendDataResult.Failure)
        {
            // Log error.
            _logger.Error(_loggerHeader + "Failed to write message.");

            // Return.
            return sendDataResult;
        }

        // Isolate packet from response.
        var data = sendDataResult.Data;

        // Attempt to process the response packet.
        var responseResult = CALBEDORUartInterfaceHelpers.ProcessResponse(data);
        // A bad response is only logged here; the failed result still goes back to the caller.
        if (responseResult.Failure)
        {
            // Log error.
            _logger.Error(responseResult.Exception, _loggerHeader + "Failed to process query response.");
        }

        // Return processed response.
        return responseResult;
    }

    /// <summary>
    /// Sends a raw command to the device, but does not evaluate any response it might produce.
    /// Meant to be used for pass-through of commands; if a board supports queries the
    /// <see cref="Query(DeviceAddress, IEnumerable{byte}, int?, TimeSpan?, TimeSpan?)"/>
    /// method should be used instead.
    /// </summary>
    /// <param name="deviceAddress">The address of the board.</param>
    /// <param name="commandBytes">The byte representation of the query command to send.</param>
    /// <returns>A result containing an exception in the event the operation failed, or nothing
    /// if the operation completed successfully.</returns>
    public Result Send(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes) =>
        Query(deviceAddress, commandBytes);

    /// <summary>
    /// Writes a command packet and receives the response.
    /// </summary>
    /// <param name="deviceAddress">The address of the board.</param>
    /// <param name="commandBytes">The byte representation of the query command to send.</param>
    /// <param name="timeout">The amount of time to wait for a response.</param>
    /// <returns>A result indicating if the operation was successful.</returns>
    public Result<byte[]> SendPacket(byte deviceAddress, IEnumerable<byte> commandBytes, TimeSpan? timeout = null)
    {
        // Setup packet.
        var encodedCommand = CALBEDORUartInterfaceHelpers.BuildEncodedQueryPacket(deviceAddress, commandBytes);

        // Create a string representation of the byte sequence.
        var encodedBytes = SerialPortHelpers.DefaultEncoding.GetBytes(encodedCommand);
        // Built only for trace output; Write sends the string form.
        var rawOutputString = encodedBytes.ByteArrayToDisplayString();
        _logger.Trace(_loggerHeader + "Sending raw bytes: " + rawOutputString + ".");
        _logger.Trace(_loggerHeader + "Sending encoded packet: " + encodedCommand + ".");

        // Any exception from the port becomes a failed result rather than propagating. This
        // includes reaching BaseStream while the port is closed.
        try
        {
            // Aquire a lock on the connection during this operation.
            byte[] responseBytes;
            // Locking the port stream keeps each write together with its reply. Two threads
            // calling SendPacket on the same interface cannot interleave their bytes or take each
            // other's replies. Receive runs inside this lock, so the lock is held for up to the
            // full timeout.
            lock (SerialPort.BaseStream)
            {
                // Flush the stream to send what is buffered, and drop late or extra bytes of an earlier reply.
                SerialPort.BaseStream.Flush();
                // Without this, a terminator left over from an earlier reply could end Receive
                // before this reply arrives.
                SerialPort.DiscardInBuffer();

                // Write the command.
                SerialPort.Write(encodedCommand);

                // Receive the response.
                var receive = Receive(timeout);
                if (receive.Failure)
                {
                    // Returning here releases the lock, and no trace of received bytes is written.
                    return receive;
                }

                // Tell the compiler we're ok.
                responseBytes = receive.Data;
            }

            // Create output string.
            var rawInputString = responseBytes.ByteArrayToDisplayString();
            _logger.Trace(_loggerHeader + "Raw bytes received: " + rawInputString + ".");

            // Return the response.
            return responseBytes;
        }
        catch (Exception ex)
        {
            // Log the exception.
            _logger.Error(ex, _loggerHeader + "Failed to send data.");

            // Return the exception.
            return new Result<byte[]>(ex);
        }
    }

    /// <summary>
    /// Processes the response from the interface.
    /// </summary>
    /// <param name="timeout">An optional timeout to use if something different is desired.</param>
    /// <returns>A result containing an error if the operation failed or the received bytes
    /// if it did not.</returns>
    private Result<byte[]> Receive(TimeSpan? timeout = null)
    {
        // Setup object for storing numbers as they are read.
        var responseBytes = new List<byte>();

        // Setup a token.
        using var token = new CancellationTokenSource();

        // Setup serial port.
        var stream = SerialPort.BaseStream;
        // Counts bytes for the trace only; the response list is what is returned.
        var bytesRead = 0;
        var terminationByteFound = false;

        // Setup interval.
        var stopwatch = new Stopwatch();
        // Measures time for the trace only; the token enforces the timeout.
        stopwatch.Start();

        // Setup cancellation token.
        var timeoutValue = timeout ?? ReceiveTimeout;
        _logger.Trace($"{_loggerHeader}Used timeout = {timeoutValue.TotalMilliseconds}ms.");
        // Fractional milliseconds are dropped, so 1.9 ms waits 1 ms. A negative value other than
        // -1 throws here, outside the try, and surfaces as a SendPacket failure. A value of -1
        // never cancels, so the loop ends only on the terminator.
        token.CancelAfter((int)timeoutValue.TotalMilliseconds);

        // Store bytes in the buffer in the list until the
        // termination byte is found or the timeout expires.
        try
        {
            // As a do-while, at least one read happens even with a zero timeout, so bytes already
            // buffered are still collected.
            do
            {
                // Read the bytes.
                var bytesToRead = SerialPort.BytesToRead;
                // Asking only for bytes already buffered keeps each pass short. The timeout is
                // then checked between passes rather than inside a long read.
                var bytesBuffer = new byte[bytesToRead];

                // Read can return fewer bytes than requested; only numReadBytes of them are kept
                // below.
                var numReadBytes = stream.Read(bytesBuffer, 0, bytesToRead);

                // Store results.
                responseBytes.AddRange(bytesBuffer.Take(numReadBytes));
                bytesRead += numReadBytes;

                // If the buffer contains the termination byte, we're done.
                if (bytesBuffer.Contains((byte)CALBEDORUartInterfaceHelpers.MessageTermination))
                {
                    // The whole chunk is kept, so any bytes following the terminator in the same
                    // read stay in the returned array.
                    terminationByteFound = true;
                }

                // Otherwise, sleep and retry the comparison.
                Thread.Sleep(WaitTimeBetweenReceiveChecks);
            }
            while (!terminationByteFound && !token.IsCancellationRequested);
        }
        catch (Exception ex)
        {
            // Log the exception.
            _logger.Error(ex, _loggerHeader + "Failed to receive data.");

            // Return the results.
            return new Result<byte[]>(ex);
        }
        // Account for termination.
        finally
        {
            // Stops timing whether the loop ended normally or by exception.
            stopwatch.Stop();
        }

        // Log results.
        var logString = $"{_loggerHeader}Bytes received: {bytesRead}, " +
                        $"Termination char found: {terminationByteFound}, " +
                        $"Time taken to complete: {stopwatch.ElapsedMilliseconds}ms.";
        // A timeout is not a failure. The bytes gathered so far, possibly none, are returned, and
        // only this trace shows whether the terminator arrived. Judging an incomplete reply is
        // left to ProcessResponse in Query.
        _logger.Trace(logString);

        // Return the results.
        return responseBytes.ToArray();
    }
}
