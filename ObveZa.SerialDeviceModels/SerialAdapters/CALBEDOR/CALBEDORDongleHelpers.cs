/*
 * Builds the dongle's text commands and parses its replies. A command is a command char followed
 * by uppercase two-digit hex fields and a carriage return. A reply is either a status line, which
 * is S plus two hex digits and a carriage return, or a data line, which is * plus hex data and a
 * carriage return. ProcessWriteResponse accepts only a status line with code 00, and
 * ProcessReadResponse accepts only a data line. Both decode the bytes with DefaultEncoding before
 * parsing, and status codes become messages through _errorCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using NLog;

namespace ObveZa.SerialDeviceModels.SerialAdapters.CALBEDOR;

public static class CALBEDORDongleHelpers
{
    public const char MessageTermination = '\r';
    /// <summary>
    /// Counts the lead char and the closing carriage return, which are cut off before hex parsing.
    /// </summary>
    private const int ResponseOverheadBytes = 2;
    
    public const string StartChar = "*";
    public const string StatusChar = "S";
    
    public const int MinimumReadBytes = 1;
    /// <summary>
    /// MasterRead rejects requests outside MinimumReadBytes to MaximumReadBytes before it builds a
    /// read command.
    /// </summary>
    public const int MaximumReadBytes = 96;
    
    private const int ExpectedStatusResponseLength = 4; // 'S', 2 error chars and termination char - S + XX + \r
    private const int MinimumDataResponseLength = 4; // '*' + data Byte(s) + \r, Least is 1 data bytes - * + xx + \r
    
    private const int NoError = 0;
    
    public static readonly Encoding DefaultEncoding = SerialPortHelpers.DefaultEncoding;
    /// <summary>
    /// Codes missing from this table still fail, but with a generic undefined-code message.
    /// </summary>
    private static readonly Dictionary<int, string> _errorCodes = new Dictionary<int, string>
    {
        { 1, $"{StatusChar}01: Slave device did not acknowledge the address byte" },
        { 2, $"{StatusChar}02: Incorrect command string (data bytes may only contain characters 0-9 and A-F)" },
        { 3, $"{StatusChar}03: I2C master time-out (possibly due to locked or corrupted I2C bus)" },
        { 4, $"{StatusChar}04: Data length error" },
        { 5, $"{StatusChar}05: Bus collision error" },
        { 6, $"{StatusChar}06: Write collision error" },
    };
    
    

    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public static string BuildMasterWriteCommand(DeviceAddress deviceAddress, IEnumerable<byte> dataBytes)
    {
        var stringBuilder = new StringBuilder();

        var writeCommand = USBI2CCommand.MasterWrite;
        stringBuilder.Append(writeCommand);

        var writeInstructionByte = deviceAddress.SetAsWriteInstruction();
        var writeInstructionString = ByteToStringHelpers.ConvertByteToHexString(writeInstructionByte);
        stringBuilder.Append(writeInstructionString);
        
        // The count is written as a single byte in two hex digits, and dataBytes is enumerated
        // twice, once here and once for the data.
        byte bytesToWriteCount = (byte)dataBytes.Count();
        var bytesToWriteCountString = ByteToStringHelpers.ConvertByteToHexString(bytesToWriteCount);
        stringBuilder.Append(bytesToWriteCountString);

        var dataByteString = ByteToStringHelpers.ConvertByteArrayToHexString(dataBytes);
        stringBuilder.Append(dataByteString);

        // For address 0x50 and data {0x01, 0x02}, the result is the write command char followed by
        // A0, 02, 0102 and a carriage return.
        stringBuilder.Append(MessageTermination);

        return stringBuilder.ToString();
    }

    public static string BuildMasterReadCommand(DeviceAddress deviceAddress, byte bytesToRead)
    {
        var stringBuilder = new StringBuilder();
        
        var readCommand = USBI2CCommand.MasterRead;
        
        stringBuilder.Append(readCommand);
        
        var readInstructionByte = deviceAddress.SetAsReadInstruction();
        var readInstructionString = ByteToStringHelpers.ConvertByteToHexString(readInstructionByte);
        stringBuilder.Append(readInstructionString);
        
        var bytesToReadString = ByteToStringHelpers.ConvertByteToHexString(bytesToRead);
        stringBuilder.Append(bytesToReadString);
        
        // For address 0x50 and 4 bytes, the result is the read command char followed by A1, 04 and
        // a carriage return.
        stringBuilder.Append(MessageTermination);

        return stringBuilder.ToString();
    }

    public static string BuildDongleCommand(char commandChar) => $"{commandChar}{MessageTermination}";

    public static Result ProcessWriteResponse(byte[] response)
    {
        var fullResponseString = DefaultEncoding.GetString(response);
        // Passing false means code 00 is a success, so S00 plus a carriage return gives Result.Ok
        // and any other code gives a failure.
        return CheckStatusResponse(fullResponseString, false);
    }
    
    public static Result<byte[]> ProcessReadResponse(byte[] response)
    {
        var fullResponseString = DefaultEncoding.GetString(response);
        return ProcessReadResponse(fullResponseString);
    }

    public static Result<byte[]> ProcessReadResponse(string fullResponseString)
    {
        // Cut any redundant extra chars if present
        var containsMessageTermination = fullResponseString.Contains(MessageTermination.ToString());

        if (!containsMessageTermination)
        {
            var exceptionMessage = "Response is missing message termination, cannot process message.";
            var exception = new ArgumentException(exceptionMessage, nameof(fullResponseString));
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }
            
        // Everything after the first carriage return is dropped, so *0A1B, CR, S00, CR keeps only
        // *0A1B and its CR.
        var trimSize = fullResponseString.IndexOf(MessageTermination);
        var trimmedResponse = fullResponseString.Substring(0, trimSize + 1); // Add 1 to account for term char

        if (trimmedResponse.StartsWith(StatusChar)) // Status command response only
        {
            // With errorCodeExpected true, this result is always a failure, either S00 rejected or
            // an error code, so only its exception is passed on.
            var statusResponseResult = CheckStatusResponse(trimmedResponse, true);
            return new Result<byte[]>(statusResponseResult.Exception);
        }
        
        if (trimmedResponse.StartsWith(StartChar)) // Data command response
        {
            return ProcessDataResponse(trimmedResponse);
        }

        // Response must not be a valid'S' status or '*' data packet
        var invalidStartMessage = "Response does not start with valid data, '*' or 'S' expected.";
        var invalidStartException = new ArgumentException(invalidStartMessage, nameof(trimmedResponse));
        _logger.Error(invalidStartException);
        return new Result<byte[]>(invalidStartException);
    }
    
    public static Result CheckStatusResponse(string response, bool errorCodeExpected)
    {
        var statusCodeResult = GetStatusCodeFromResponse(response);

        if (statusCodeResult.Failure)
        {
            return statusCodeResult;
        }
            
        var statusCode = statusCodeResult.Data;
        return CheckStatusCode(statusCode, errorCodeExpected);
    }

    public static Result<int> GetStatusCodeFromResponse(string response)
    {
        // The checks run in order: S first, then the carriage return at the end, then a length of
        // at least four chars, so an empty string fails the first check.
        if (!response.StartsWith(StatusChar))
        {
            var exceptionMessage = $"Response does not start with correct char, '{StatusChar}' expected.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<int>(exception);
        }

        if (!response.EndsWith(MessageTermination.ToString()))
        {
            var exceptionMessage = $"Response does not end with correct char, '{MessageTermination}' expected.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<int>(exception);
        }

        if (response.Length < ExpectedStatusResponseLength)
        {
            var exceptionMessage = $"Response is not long enough to process, expecting {ExpectedStatusResponseLength} chars.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<int>(exception);
        }

        try
        {
            // Response without 'S' 'cr' for hex conversion
            var substringLength = response.Length - ResponseOverheadBytes; 
            // For S03 plus CR the length is 4 and the substring is 03, which parses as hex to 3
            // and maps to the I2C master time-out message; S0A would parse to 10 and give the
            // undefined-code message.
            var hexCode = response.Substring(1, substringLength); // Ignore start char 'S'
            // Non-hex digits make Parse throw, and the catch returns that as a failed Result.
            var statusCode = int.Parse(hexCode, System.Globalization.NumberStyles.HexNumber);
            
            return statusCode;
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
            return new Result<int>(exception);
        }
    }

    public static Result CheckStatusCode(int statusCode, bool errorCodeExpected)
    {
        // errorCodeExpected is true for read replies, where a plain success status carries no data
        // and so counts as a failure.
        if (statusCode == NoError && errorCodeExpected)
        {
            var exceptionMessage = "Response from device is 'S00' which is not valid for a read command.";
            var exception = new Exception(exceptionMessage);
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }

        if (statusCode == NoError)
        {
            return Result.Ok;
        }

        // TryGetValue leaves message null for unknown codes, and the next check replaces it.
        _errorCodes.TryGetValue(statusCode, out string? message);

        if (message is null)
        {
            message = $"Undefined error code '{statusCode}' returned from device.";
        }

        var errorCodeException = new Exception(message);
        _logger.Error(errorCodeException);
        return new Result(errorCodeException);
    }
    public static Result<byte[]> ProcessDataResponse(string response)
    {
        if (!response.StartsWith(StartChar))
        {
            var exceptionMessage = $"Response does not start with correct char, '{StartChar}' expected.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }

        if (!response.EndsWith(MessageTermination.ToString()))
        {
            var exceptionMessage = $"Response does not end with termination character, check response.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }

        // The minimum of four chars means *, at least two hex digits and the carriage return, so
        // *CR and *x CR both fail here.
        if (response.Length < MinimumDataResponseLength)
        {
            var exceptionMessage = $"Response is not long enough to process, change command to request at least one byte.";
            var exception = new ArgumentException(exceptionMessage, nameof(response));
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }

        try
        {
            // Read any non-'*' and non 'cr' return response
            var substringLength = response.Length - ResponseOverheadBytes; 
            // For *0A1B plus CR the length is 6, so the substring from index 1 with length 4 is
            // 0A1B, which goes to HexStringToBytes.
            var hexStringResponse = response.Substring(1, substringLength); // Ignore start char '*'
            var hexStringResult = StringToByteHelpers.HexStringToBytes(hexStringResponse);
            
            return hexStringResult;
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
            return new Result<byte[]>(exception);
        }
    }
    

    public static Result<string> GetDongleDataString(byte[] response, char sentCommand)
    {
        try
        {
            var dataStartIndex = 1;
            
            // Trim removes the carriage return and any other surrounding whitespace. A reply made
            // only of whitespace leaves an empty string, First then throws, and the catch turns
            // that into a failure.
            var stringResponse = DefaultEncoding.GetString(response).Trim();

            // An echoed command char at the start is dropped; otherwise the whole trimmed text is
            // returned.
            if (stringResponse.First() == sentCommand)
            {
                return stringResponse.Substring(dataStartIndex);
            }
            
            return stringResponse;
        }
        catch (Exception exception)
        {
            _logger.Error(exception);
            return new Result<string>(exception);
        }
    }
}
