/*
 * Drives a USB-to-I2C dongle over a serial port by exchanging short text command lines, each ended
 * by a carriage return. Query, MasterWrite and MasterRead build the text with
 * CALBEDORDongleHelpers and pass it to SendPacket, which writes it and gathers the reply through
 * Receive; the reply bytes then go back to the helpers to be parsed into a Result.
 * _communicationLock keeps each write-then-read exchange together across threads, and SendPacket
 * also locks the port's stream around each write and its reply. Connect must open the port first,
 * because SendPacket fails while the stream is unavailable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using NLog;

namespace ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;

/// <summary>
/// Simplified version using sync methods to interface with the CALBEDOR Dongle which
/// converts USB to I2C communication.
/// </summary>
public class CALBEDORDongle : BaseDevice, ISerialInterface
{
    /// <summary>
    /// With both delays at zero, Query reads straight after its write and SendPacket starts
    /// receiving straight after sending; configs or callers can raise either one.
    /// </summary>
    private static readonly TimeSpan DefaultReadDelay = TimeSpan.Zero;
    private static readonly TimeSpan DefaultReceiveDelay = TimeSpan.Zero;
    /// <summary>
    /// Receive gives up after this long when no carriage return has arrived.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(500);

    public const int DefaultBaudRate = 115200;

    public string Status => IsConnected ? "Connected" : "Not Connected";
    public bool IsConnected => SerialPort.IsOpen;
    public bool IsI2C { get; } = true;
    /// <summary>
    /// Holds the name exactly as given, which may differ from the formatted SerialPort.PortName,
    /// for example 3 here against COM3 there.
    /// </summary>
    public string PortName { get; private set; }
    public string ConnectionInfo => SerialPort.PortName;
    public SerialPort SerialPort { get; private set; }
    public TimeSpan ReadDelay { get; set; } = DefaultReadDelay;
    public TimeSpan ReceiveDelay { get; set; } = DefaultReceiveDelay;
    public TimeSpan ReceiveTimeout { get; set; } = DefaultTimeout;

    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Monitor locks are re-entrant, so Query can hold this lock and still enter it again inside
    /// MasterWrite and MasterRead on the same thread.
    /// </summary>
    private readonly object _communicationLock = new object();

    /// <summary>
    /// Receive stops collecting once this many bytes have arrived, even if no terminator has come.
    /// </summary>
    private const int DefaultBufferSize = 100;

    string IDevice.Name => base.Name;

    #region Constructors

    public CALBEDORDongle(string portName, int baudRate = DefaultBaudRate) : base("CALBEDORDongle")
    {
        SerialPort = SerialPortHelpers.CreateSerialPort(portName, baudRate);

        PortName = portName;
        SetName("CALBEDORDongle on " + SerialPort.PortName);
    }

    public CALBEDORDongle(IDeviceConfig deviceConfig) : base(deviceConfig, "CALBEDORDongle")
    {
        SerialPort = SerialPortHelpers.CreateSerialPort(deviceConfig, DefaultBaudRate);
        // PortName keeps the raw CommPort text, while the port itself gets the formatted name.
        PortName = deviceConfig.CommPort;

        if (string.IsNullOrWhiteSpace(deviceConfig.Name))
        {
            SetName("CALBEDORDongle on " + SerialPort.PortName);
        }

        // Set optional timings
        if (deviceConfig.ReadDelayInSeconds is not null)
        {
            // Config timings are in seconds, so 0.25 becomes a 250 ms delay; null values keep the
            // defaults.
            ReadDelay = TimeSpan.FromSeconds((double)deviceConfig.ReadDelayInSeconds);
        }

        if (deviceConfig.ReceiveDelayInSeconds is not null)
        {
            ReceiveDelay = TimeSpan.FromSeconds((double)deviceConfig.ReceiveDelayInSeconds);
        }

        if (deviceConfig.ReceiveTimeoutInSeconds is not null)
        {
            ReceiveTimeout = TimeSpan.FromSeconds((double)deviceConfig.ReceiveTimeoutInSeconds);
        } 
    }

    #endregion

    #region Interface Methods

    public Result Connect()
    {
        try
        {
            // Calling Connect on a port that is already open returns success without reopening it.
            if (SerialPort.IsOpen)
            {
                return Result.Ok;
            }

            SerialPort.Open();

            // Open returning without an exception is not taken as success on its own; IsOpen is
            // checked again afterwards.
            if (!IsConnected)
            {
                var exceptionMessage = _loggerHeader + "SerialPort Open() was successful but " +
                                       "device connection did not open.";
                var exception = new Exception(exceptionMessage);
                _logger.Error(exception);
                return new Result(exception);
            }

            return Result.Ok;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, _loggerHeader + "Failed to connect or initialize.");
            return new Result(exception);
        }
    }

    public async Task<Result> ConnectAsync()
    {
        // Runs the blocking Connect on a thread-pool thread, so the caller is not blocked while
        // the port opens.
        return await Task.Run(() =>
        {
            return Connect();
        });
    }

    public Result Close()
    {
        try
        {
            // Failures while closing are logged and returned rather than thrown.
            SerialPort.Close();
            return Result.Ok;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Failed to close serial port.");
            return new Result(exception);
        }
    }

    #endregion
    
    #region Query

    /// <summary>
    /// Method for querying data from an I2C device.
    /// </summary>
    public Result<byte[]> Query(
        DeviceAddress deviceAddress, 
        IEnumerable<byte> commandBytes,
        int? requestedDataBytes = null, 
        TimeSpan? readDelay = null,
        TimeSpan? timeout = null)
    {
        // The dongle's read command carries a byte count, so a query without one fails before
        // anything is sent.
        if (requestedDataBytes is null)
        {
            var exceptionMessage = _loggerHeader + "CALBEDORDongle requires setting number of bytes" +
                                   " to request over I2C.";
            var exception = new ArgumentNullException(nameof(requestedDataBytes), exceptionMessage);
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }

        // Issue commands in a lock to prevent any potentially rapid requests off
        // activating the i2c master timeout error.
        lock (_communicationLock)
        {
            // Holding the lock across the write, the delay and the read keeps another thread's
            // MasterWrite or MasterRead from running between them.
            var masterWriteResult = MasterWrite(deviceAddress, commandBytes);

            if (masterWriteResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to query data, master write failed.");
                // A failed write ends the query, and the read is never attempted.
                return new Result<byte[]>(masterWriteResult.Exception);
            }

            // Wait a little to account for device latency
            var delay = readDelay ?? ReadDelay;
            // A per-call readDelay overrides the ReadDelay property for this query only.
            Thread.Sleep(delay);

            var masterReadResult = MasterRead(deviceAddress, requestedDataBytes.Value, timeout);
            
            if (masterReadResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to query data, master read failed.");
            }

            // The read result is returned as is, whether it succeeded or failed; failures are only
            // logged here.
            return masterReadResult;
        }
    }

    /// <summary>
    /// Send a command, no response data expected.
    /// </summary>
    /// <param name="deviceAddress"></param>
    /// <param name="commandBytes"></param>
    public Result Send(DeviceAddress deviceAddress, IEnumerable<byte> commandBytes)
    {
        return MasterWrite(deviceAddress, commandBytes);
    }
    
    public Result MasterWrite(byte deviceAddress, IEnumerable<byte> dataBytes)
    {
        // deviceAddress is converted back to DeviceAddress implicitly, and the built message
        // already ends with the terminator, so SendPacket adds none.
        var message = CALBEDORDongleHelpers.BuildMasterWriteCommand(deviceAddress, dataBytes);

        Result<byte[]> sendPacketResult;

        lock (_communicationLock)
        {
            sendPacketResult = SendPacket(message);

            if (sendPacketResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to write message.");
                return sendPacketResult;
            }
        }

        var response = sendPacketResult.Data;
        // Parsing happens outside the lock because it only reads the local response; a write
        // counts as a success only when answered by a status reply with code 00.
        var processResult = CALBEDORDongleHelpers.ProcessWriteResponse(response);
        
        if (processResult.Failure)
        {
            _logger.Error(processResult.Exception, _loggerHeader + "Failed to process write response.");
            return processResult;
        }
        
        return Result.Ok;
    }

    public Result<byte[]> MasterRead(byte deviceAddress, int requestedDataBytes, TimeSpan? timeout = null)
    {
        // Validate request size
        if (requestedDataBytes is < CALBEDORDongleHelpers.MinimumReadBytes
            or > CALBEDORDongleHelpers.MaximumReadBytes)
        {
            // Checking the range before the cast below keeps (byte)requestedDataBytes lossless;
            // values such as 0 or 97 fail here with no serial traffic.
            var exceptionMessage = $"Request bytes value of {requestedDataBytes} is invalid," +
                                   $" it must be between {CALBEDORDongleHelpers.MinimumReadBytes} and {CALBEDORDongleHelpers.MaximumReadBytes}.";
            var exception = new ArgumentException(exceptionMessage, nameof(requestedDataBytes));
            return new Result<byte[]>(exception);
        }

        var message = CALBEDORDongleHelpers
            .BuildMasterReadCommand(deviceAddress, (byte)requestedDataBytes);

        Result<byte[]> sendPacketResult;

        lock (_communicationLock)
        {
            sendPacketResult = SendPacket(message, timeout);

            if (sendPacketResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to request bytes from device.");
                return sendPacketResult;
            }
        }

        var response = sendPacketResult.Data;
        // A reply starting with * yields the data bytes, while any S status reply, even a success
        // code, counts as a failure for a read.
        var processResult = CALBEDORDongleHelpers.ProcessReadResponse(response);

        if (processResult.Failure)
        {
            _logger.Error(processResult.Exception, _loggerHeader + "Failed to process write response.");
        }

        return processResult;
    }
    
    #endregion

    #region Serial Methods

    // All other methods in this class rely on this method to send a packet and get a response
    public Result<byte[]> SendPacket(string message, TimeSpan? timeout = null)
    {
        try
        {
            // A terminator is appended only when it is missing, so built commands are never sent
            // with two.
            var messageToSend = message.EndsWith(CALBEDORDongleHelpers.MessageTermination) ? 
                message : $"{message}{CALBEDORDongleHelpers.MessageTermination}";

            byte[] responseBytes;
            string responseString;
            
            // Locking the stream keeps each write and its reply together, even for callers that
            // skip _communicationLock, such as the firmware queries. BaseStream throws when the
            // port is closed, so an unopened port ends in the catch below.
            lock (SerialPort.BaseStream)
            {
                SerialPort.BaseStream.Flush(); // This sends what is still buffered
                SerialPort.DiscardInBuffer(); // and this drops late or extra bytes of an earlier reply

                _logger.Trace("{LoggerHeader}Packet sent: {SentMessage}.", _loggerHeader, messageToSend);
                // SerialPort.Write encodes the string with the port's Encoding property, not with
                // DefaultEncoding.
                SerialPort.Write(messageToSend);

                // Receive polling starts only after ReceiveDelay has passed.
                Thread.Sleep(ReceiveDelay);

                var receiveResult = Receive(timeout);
                if (receiveResult.Failure)
                {
                    return receiveResult;
                }

                responseBytes = receiveResult.Data;
            }

            // The trace text is built after the stream lock is released, so logging does not hold
            // up other senders.
            responseString = ByteToStringHelpers.ByteArrayToDisplayString(responseBytes);
            _logger.Trace("{LoggerHeader}Raw bytes received: {ResponseString}.", _loggerHeader, responseString);
            
            return responseBytes;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "{LoggerHeader}Failed to send data.", _loggerHeader);
            return new Result<byte[]>(exception);
        }
    }

    /// <summary>
    /// Returns everything read, which can include bytes after the terminator; ProcessReadResponse
    /// later trims at the first carriage return.
    /// </summary>
    private Result<byte[]> Receive(TimeSpan? timeout = null)
    {
        var bytesRead = new List<byte>();
        using var cancellationTokenSource = new CancellationTokenSource();
        var stream = SerialPort.BaseStream;
        var bytesReadCount = 0;
        var termCharFound = false;

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        var usedTimeout = timeout ?? ReceiveTimeout;
        _logger.Trace($"Used timeout = {usedTimeout.TotalMilliseconds}ms.");
        // The token is never passed to Read; it serves only as a clock that the loop condition
        // checks, set in whole milliseconds by the cast.
        cancellationTokenSource.CancelAfter((int)usedTimeout.TotalMilliseconds);

        try
        {
            do
            {
                // The loop polls BytesToRead without sleeping and reads only what is already
                // buffered on each pass.
                int dataToReadSize = SerialPort.BytesToRead;
                byte[] dataRead = new byte[dataToReadSize];
                int bytesReadThisIteration = stream.Read(dataRead, 0, dataToReadSize);

                bytesRead.AddRange(dataRead.Take(bytesReadThisIteration));
                bytesReadCount += bytesReadThisIteration;

                // The search covers only this pass's chunk, which is enough because bytes from
                // earlier passes were checked when they arrived.
                if (dataRead.Contains((byte)CALBEDORDongleHelpers.MessageTermination))
                {
                    termCharFound = true;
                }
            } while (bytesReadCount < DefaultBufferSize &&
                     !termCharFound &&
                     !cancellationTokenSource.IsCancellationRequested);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, _loggerHeader + "Failed to receive data through serial port.");
            return new Result<byte[]>(exception);
        }
        finally
        {
            stopwatch.Stop();
        }

        var message = $"{_loggerHeader}Bytes received: {bytesReadCount}, " +
                      $"Termination char found: {termCharFound}, " +
                      $"Time taken to complete: {stopwatch.ElapsedMilliseconds}ms.";
        _logger.Trace(message);

        // A timeout is reported only when time ran out and no terminator came. A terminator found
        // after the deadline still counts as success, and reaching DefaultBufferSize without a
        // terminator returns the bytes gathered so far.
        if (!termCharFound && cancellationTokenSource.IsCancellationRequested)
        {
            return new Result<byte[]>(new TimeoutException($"{_loggerHeader}No whole reply within {usedTimeout.TotalMilliseconds}ms."));
        }

        return bytesRead.ToArray();
    }

    #endregion

    #region Dongle Commands

    public Result<string> QueryFirmwarePartNumber()
    {
        // A dongle command is one char plus the terminator, sent straight through SendPacket.
        var commandChar = USBI2CCommand.ReadFirmwarePartNumber;
        var message = CALBEDORDongleHelpers.BuildDongleCommand(commandChar);

        var sendPacketResult = SendPacket(message);
        byte[] response;
        Result<string> stringResult;

        if (sendPacketResult.Failure)
        {
            var errorMessage = _loggerHeader + "Failed to query firmware part number.";
            
            _logger.Error(errorMessage);
            var sendPacketException = sendPacketResult.Exception; 
            return new Result<string>(sendPacketException);
        }

        response = sendPacketResult.Data;

        // An empty reply would make GetDongleDataString fail on First, so it is rejected here with
        // a clearer message.
        if (response.Length == 0)
        {
            var exceptionMessage = _loggerHeader + "Failed to query firmware part number, no data received.";
            var exception = new Exception(exceptionMessage);
            _logger.Error(exceptionMessage); // No exception to log here
            return new Result<string>(exception);
        }
            
        // The helper trims whitespace, including the trailing carriage return, and drops the
        // echoed command char when the reply starts with it.
        stringResult = CALBEDORDongleHelpers.GetDongleDataString(response, commandChar);

        if (stringResult.Failure)
        {
            var exceptionMessage = _loggerHeader + $"Failed to query firmware part number.";
            var exception = new Exception(exceptionMessage, stringResult.Exception);
            _logger.Error(exception);
            return new Result<string>(exception);
        }
            
        return stringResult;
    }

    /// <summary>
    /// Works the same way as QueryFirmwarePartNumber, but with the firmware revision command char.
    /// </summary>
    public Result<string> QueryFirmwareRevision()
    {
        var commandChar = USBI2CCommand.ReadFirmwareRevision;
        var message = CALBEDORDongleHelpers.BuildDongleCommand(commandChar);

        var sendPacketResult = SendPacket(message);
        byte[] response;
        Result<string> stringResult;

        if (sendPacketResult.Failure)
        {
            var errorMessage = _loggerHeader + "Failed to query firmware revision.";
            
            _logger.Error(errorMessage);
            var sendPacketException = sendPacketResult.Exception; 
            return new Result<string>(sendPacketException);
        }

        response = sendPacketResult.Data;

        if (response.Length == 0)
        {
            var exceptionMessage = _loggerHeader + "Failed to query firmware revision, no data received.";
            var exception = new Exception(exceptionMessage);
            _logger.Error(exceptionMessage); // No exception to log here
            return new Result<string>(exception);
        }
            
        stringResult = CALBEDORDongleHelpers.GetDongleDataString(response, commandChar);

        if (stringResult.Failure)
        {
            var exceptionMessage = _loggerHeader + $"Failed to query firmware revision.";
            var exception = new Exception(exceptionMessage, stringResult.Exception);
            _logger.Error(exception);
            return new Result<string>(exception);
        }
            
        return stringResult;
    }
    #endregion

}
