/*
 * Serial-port transport for RheoLink boards. Each packet is turned into a text query by
 * RheoLinkUartInterfaceHelpers and written to the port, and a query then polls the port until a
 * termination byte arrives or a timeout passes. The device address, requested size and read delay
 * given to Query and Send are ignored, because the reply is framed by the termination byte alone.
 * SendPacket, SendAndReceive and Receive all lock on the port's BaseStream, and since that lock is
 * reentrant, SendAndReceive can hold it across a full write and read so that no other caller can
 * slip a command in between. The port must be opened with Connect before sending, and exceptions
 * come back as failed Results.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObveZa.NorveLin.RheoLink.Helpers;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.SerialAdapters;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.SharedDevices.Configs;
using ObveZa.SharedDevices.Shared;
using ObveZa.UnitModels;
using NLog;

namespace ObveZa.NorveLin.RheoLink
{
    public class RheoLinkUartInterface : BaseDevice, ISerialInterface
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A port passed to the SerialPort constructor keeps its own Encoding, which
        /// SerialPort.Write uses for the string. SendPacket, though, logs bytes made with
        /// DefaultEncoding, so the logged bytes may differ from what is sent.
        /// </summary>
        public SerialPort SerialPort { get; private set; }

        /// <summary>
        /// Default for ReceiveTimeout; the config's ReceiveTimeoutInSeconds or a per-call timeout
        /// replaces it.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Pause between polls of the input buffer; the real sleep can be longer, depending on the
        /// OS timer.
        /// </summary>
        private static readonly TimeSpan WaitTimeBetweenReceiveChecks = TimeSpan.FromMilliseconds(1);

        public TimeSpan ReceiveTimeout { get; set; } = DefaultTimeout;

        string IDevice.Name => base.Name;

        public string Status => SerialPort.IsOpen ? "Connected" : "Not Connected";

        public bool IsConnected => SerialPort.IsOpen;
        /// <summary>
        /// Always false, so the base board builds UART-format messages and really closes this port.
        /// </summary>
        public bool IsI2C => false;

        public string PortName => SerialPort.PortName;

        public string ConnectionInfo => SerialPort.PortName;

        public RheoLinkUartInterface(
            string portName,
            int baudRate)
            : base("RheoLinkUartInterface")
        {
            SerialPort = SerialPortHelpers.CreateSerialPort(portName, baudRate);
            SerialPort.Encoding = SerialPortHelpers.DefaultEncoding;
        }

        public RheoLinkUartInterface(
            SerialPort serialPort)
            : base("RheoLinkUartInterface")
        {
            SerialPort = serialPort;
        }

        /// <summary>
        /// The config's receive timeout is in seconds, so a value of 2 gives 2000 ms.
        /// </summary>
        public RheoLinkUartInterface(
            IDeviceConfig deviceConfig, 
            int fallbackBaudRate = BaseRheoLinkBoard.DefaultBaudRate)
            : base(deviceConfig)
        {
            SerialPort = SerialPortHelpers.CreateSerialPort(deviceConfig, fallbackBaudRate);
            SerialPort.Encoding = SerialPortHelpers.DefaultEncoding;

            if (deviceConfig.ReceiveTimeoutInSeconds.HasValue)
            {
                ReceiveTimeout = TimeSpan.FromSeconds(deviceConfig.ReceiveTimeoutInSeconds.Value);
            }
        }

        /// <summary>
        /// Runs the synchronous Connect on a thread-pool thread.
        /// </summary>
        public async Task<Result> ConnectAsync()
        {
            return await Task.Run(() => { return Connect(); });
        }

        public Result Connect()
        {
            try
            {
                // An already open port returns Ok without reopening, and the board then still
                // reruns its Initialize.
                if (SerialPort.IsOpen)
                {
                    return Result.Ok;
                }

                SerialPort.Open();

                if (!IsConnected)
                {
                    var errorMessage = _loggerHeader + $"SerialPort.Open() was successful but device connection did not open.";
                    return new Result(new Exception(errorMessage));
                }

                return Result.Ok;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, _loggerHeader + $"RheoLinkUartInterfaceFailed to connect or initialize.");
                return new Result(ex);
            }
        }

        public Result Close()
        {
            try
            {
                SerialPort.Close();

                return Result.Ok;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, _loggerHeader + "Failed to close serial port.");
                return new Result(ex);
            }
        }

        /// <summary>
        /// The reply is passed through RheoLinkUartInterfaceHelpers.ProcessResponse before the
        /// board does its own framing step. A null timeout falls back to ReceiveTimeout inside
        /// Receive.
        /// </summary>
        public Result<byte[]> Query(
            DeviceAddress deviceAddress,
            IEnumerable<byte> commandBytes,
            int? requestedDataBytes = null,
            TimeSpan? readDelay = null,
            TimeSpan? timeout = null)
        {
            var sendAndWaitResult = SendAndReceive(commandBytes, timeout);
            if (sendAndWaitResult.Failure)
            {
                _logger.Error(_loggerHeader + "Failed to write message.");
                return sendAndWaitResult;
            }

            var response = sendAndWaitResult.Data;

            var processed = RheoLinkUartInterfaceHelpers.ProcessResponse(response);
            if (processed.Failure)
            {
                _logger.Error(processed.Exception, _loggerHeader + "Failed to process query response.");
            }

            return processed;
        }

        public Result Send(
            DeviceAddress deviceAddress,
            IEnumerable<byte> commandBytes)
        {
            return SendPacket(commandBytes);
        }

        /// <summary>
        /// Can be called on its own for fire-and-forget commands; the query bytes are built as a
        /// string, and that string is what gets written.
        /// </summary>
        public Result SendPacket(IEnumerable<byte> commandBytes)
        {
            var encodedQuery = RheoLinkUartInterfaceHelpers.BuildEncodedQueryPacket(commandBytes);

            byte[] bytes = SerialPortHelpers.DefaultEncoding.GetBytes(encodedQuery);

            var outputBytes = ByteToStringHelpers.ByteArrayToDisplayString(bytes);
            _logger.Trace(_loggerHeader + $"Sending raw bytes: {outputBytes}.");
            _logger.Trace(_loggerHeader + $"Sending encoded packet: {encodedQuery}.");

            try
            {
                // This is the same lock that SendAndReceive already holds, so a reply read right
                // after the write belongs to this command.
                lock (SerialPort.BaseStream)
                {
                    SerialPort.BaseStream.Flush();
                    SerialPort.DiscardInBuffer(); // drops late or extra bytes of an earlier reply

                    SerialPort.Write(encodedQuery);
                }

                return Result.Ok;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, _loggerHeader + "Failed to send data.");
                return new Result(ex);
            }
        }

        /// <summary>
        /// Holds the lock from write to read so that no other thread's SendPacket can discard this
        /// reply or interleave its own. A failure to send is turned into a byte-array Result
        /// carrying the same exception.
        /// </summary>
        public Result<byte[]> SendAndReceive(
            IEnumerable<byte> commandBytes,
            TimeSpan? timeout = null)
        {
            try
            {
                byte[] response;
                lock (SerialPort.BaseStream)
                {
                    var sendResult = SendPacket(commandBytes);
                    if (sendResult.Failure)
                    {
                        return new Result<byte[]>(sendResult.Exception);
                    }

                    var receiveResult = Receive(timeout);
                    if (receiveResult.Failure)
                    {
                        return receiveResult;
                    }

                    response = receiveResult.Data;
                }

                var outputBytes = ByteToStringHelpers.ByteArrayToDisplayString(response);
                _logger.Trace(_loggerHeader + $"Raw bytes received: {outputBytes}.");

                return response;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, _loggerHeader + "Failed to receive data.");
                return new Result<byte[]>(ex);
            }
        }

        /// <summary>
        /// Each pass reads only the bytes already buffered, appends them, and checks that chunk for
        /// the termination byte. The loop runs until it finds one or the timeout token fires, and
        /// any bytes that follow the terminator in the same chunk are kept. The stopwatch is used
        /// only for the trace log.
        /// </summary>
        private Result<byte[]> Receive(TimeSpan? timeout = null)
        {
            var dataBytes = new List<byte>();
            using var cancellationTokenSource = new CancellationTokenSource();
            var serialStream = SerialPort.BaseStream;
            var numberOfBytesReceived = 0;
            bool endFound = false;

            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            var currentTimeout = timeout ?? ReceiveTimeout;
            _logger.Trace($"{_loggerHeader}Used timeout = {currentTimeout.TotalMilliseconds}ms.");
            // The token serves only as a timer and is never passed to Read; the timeout is cut to
            // whole milliseconds, so 0.5 s becomes 500 ms.
            cancellationTokenSource.CancelAfter((int)currentTimeout.TotalMilliseconds);
            try
            {
                lock (SerialPort.BaseStream)
                {
                    do
                    {
                        // Asking only for the bytes already present lets this loop and its timeout
                        // govern the wait, rather than Read.
                        var bytesToRead = SerialPort.BytesToRead;
                        var buffer = new byte[bytesToRead];

                        var bytesRead = serialStream.Read(buffer, 0, bytesToRead);

                        dataBytes.AddRange(buffer.Take(bytesRead));
                        numberOfBytesReceived += bytesRead;

                        if (buffer.Contains(RheoLinkUartInterfaceHelpers.MessageTermination))
                        {
                            endFound = true;
                        }

                        Thread.Sleep(WaitTimeBetweenReceiveChecks);
                    } while (!endFound &&
                             !cancellationTokenSource.IsCancellationRequested);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, _loggerHeader + "Failed to receive data.");
                return new Result<byte[]>(ex);
            }
            finally
            {
                timer.Stop();
            }

            var logMessage = $"{_loggerHeader}" +
                             $"Bytes received: {numberOfBytesReceived}, " +
                             $"Termination char found: {endFound}, " +
                             $"Time taken to complete: {timer.ElapsedMilliseconds}ms.";
            _logger.Trace(logMessage);

            // Bytes collected without a terminator are dropped and reported only as a count in the
            // log above.
            if (!endFound)
            {
                return new Result<byte[]>(new TimeoutException($"{_loggerHeader}No whole reply within {currentTimeout.TotalMilliseconds}ms."));
            }

            return dataBytes.ToArray();
        }
    }
}
