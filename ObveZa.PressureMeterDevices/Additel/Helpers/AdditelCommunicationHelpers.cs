using System.Globalization;
using ObveZa.PressureMeterDevices.Additel.Instructions;
using ObveZa.SerialDeviceModels.Shared;
using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;

namespace ObveZa.PressureMeterDevices.Additel.Helpers;

/// <summary>
/// Provides helper methods for communicating with an Additel device.
/// </summary>
public static class AdditelCommunicationHelpers
{
    /// <summary>
    /// Represents a response string indicating a successful operation.
    /// </summary>
    public const string OK = "OK";

    /// <summary>
    /// Represents the command termination string for Additel communication.
    /// </summary>
    public static readonly string CommandTermination = "\n";

    /// <summary>
    /// Represents the character used to separate fields in a string communicating with an Additel device.
    /// </summary>
    public const char Separator = ':';

    /// <summary>
    /// Custom format string passed to DeviceAddress.ToString, so the padding it produces depends on
    /// that type.
    /// </summary>
    private const string ThreeByteAddressFormat = "00#";
    private const string ErrorCode = "E";
    private const string FeedbackCode = "F";
    private const string DataHeader = "*P";
    private const char DataSeparator = ' ';
    /// <summary>
    /// A sample line has space-separated fields: header, value, units.
    /// </summary>
    private const int DataHeaderIndex = 0;
    private const int DataValueIndex = 1;
    private const int DataUnitsIndex = 2;
    private static readonly int ExpectedDataFields = 3;
    /// <summary>
    /// A reply has colon-separated fields: address, code, echoed command, then one or more data
    /// fields.
    /// </summary>
    private const int AddressIndex = 0;
    private const int CodeIndex = 1;
    private const int CommandIndex = 2;
    private const int DataIndex = 3;
    private const int MinimumReturnLength = 4;

    /// <summary>
    /// Gets the communication address as a string.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <returns>The communication address.</returns>
    public static string GetCommunicationAddress(DeviceAddress deviceAddress)
    {
        return deviceAddress.ToString(ThreeByteAddressFormat);
    }

    /// <summary>
    /// Processes the response from the Additel device.
    /// </summary>
    /// <param name="instruction">The instruction sent to the device.</param>
    /// <param name="response">The response received from the device.</param>
    /// <returns>A result containing the processed response.</returns>
    public static Result<string> ProcessResponse(IAdditelInstruction instruction, string response)
    {
        // Data that itself contains ':' is split across several fields here and joined back
        // together at the end.
        string[] fields = response.Split(Separator);
        int returnLength = fields.Length;
        if (returnLength < MinimumReturnLength)
        {
            string error = $"Additel response '{response}' has incorrect number of fields.";
            return new Result<string>(new Exception(error));
        }

        // Confirm address.
        int.TryParse(fields[AddressIndex], out int returnedAddressInt);
        DeviceAddress deviceAddress = instruction.DeviceAddress;
        if (returnedAddressInt != (byte)deviceAddress)
        {
            string error = $"Returned address {returnedAddressInt} does not match sent address {deviceAddress}.";
            return new Result<string>(new Exception(error));
        }

        // Confirm echoed command.
        string sentCommand = instruction.Command;
        string returnedCommand = fields[CommandIndex];
        // Ordinal, case-sensitive comparison, so the echo must match the sent command exactly.
        if (returnedCommand != sentCommand)
        {
            string error = $"Echoed command {returnedCommand} does not match sent command {sentCommand}.";
            return new Result<string>(new Exception(error));
        }

        // Check the code.
        string returnedCode = fields[CodeIndex];
        // Address and command are checked before the code, so an error reply with a mismatched
        // echo is reported as a mismatch. Any code other than "E" is treated as success.
        if (returnedCode == ErrorCode)
        {
            string errorString = fields[DataIndex];
            var error = ProcessResponseError(errorString);
            return new Result<string>(error.Exception);
        }

        // Process the returned data.
        int dataLength = returnLength - MinimumReturnLength + 1;
        if (dataLength == 1)
        {
            return fields[DataIndex];
        }

        string[] data = new string[dataLength];
        Array.Copy(fields, DataIndex, data, 0, dataLength);
        return string.Join(Separator.ToString(), data);
    }

    private static Result ProcessResponseError(string returnedCode)
    {
        return new Result(new NotImplementedException());
    }

    /// <summary>
    /// Processes the response for an OK command.
    /// </summary>
    /// <param name="sentInstruction">The sent instruction.</param>
    /// <param name="response">The received response.</param>
    /// <returns>A result indicating whether the response is OK.</returns>
    public static Result<bool> ProcessOkResponse(IAdditelInstruction sentInstruction, string response)
    {
        var returnDataResult = ProcessResponse(sentInstruction, response);
        if (returnDataResult.Failure)
        {
            return new Result<bool>(returnDataResult.Exception);
        }

        string returnData = returnDataResult.Data;
        // Exact ordinal match, so "ok" or "OK " yields a successful Result holding false.
        bool success = returnData == OK;
        return success;
    }

    /// <summary>
    /// Gets the pressure from the sample data string.
    /// </summary>
    /// <param name="sampleString">The sample data string.</param>
    /// <returns>A result containing the pressure.</returns>
    public static Result<Pressure> GetPressureFromSampleData(string sampleString)
    {
        // Split on a single space, so doubled spaces create empty fields that shift the value and
        // units positions. Fields after the third are ignored.
        string[] dataFields = sampleString.Split(DataSeparator);
        if (dataFields.Length < ExpectedDataFields)
        {
            string error = $"Data string '{sampleString}' is incomplete and requires {ExpectedDataFields} fields.";
            return new Result<Pressure>(new ArgumentException(error, nameof(sampleString)));
        }

        string header = dataFields[DataHeaderIndex];
        bool headerMatches = header == DataHeader;
        if (!headerMatches)
        {
            string error = $"Data string '{sampleString}' does not start with {DataHeader}.";
            return new Result<Pressure>(new ArgumentException(error, nameof(sampleString)));
        }

        // InvariantCulture means "12.5" parses the same on every machine, and a decimal comma
        // fails.
        bool valueWasParsed = double.TryParse(dataFields[DataValueIndex], CultureInfo.InvariantCulture, out double pressureValue);
        if (!valueWasParsed)
        {
            string error = $"Failed to parse pressure value from '{sampleString}'";
            return new Result<Pressure>(new ArgumentException(error, nameof(sampleString)));
        }

        string units = dataFields[DataUnitsIndex];
        // The units text must be something GetPressureUnits accepts, otherwise the whole sample is
        // rejected.
        var pressureUnitsResult = AdditelUnitHelpers.GetPressureUnits(units);
        if (pressureUnitsResult.Failure)
        {
            return new Result<Pressure>(pressureUnitsResult.Exception);
        }

        Pressure pressure = new Pressure(pressureValue, pressureUnitsResult.Data);
        return pressure;
    }

    /// <summary>
    /// Creates an instruction to get the serial number from an Additel device.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <returns>An instruction to get the serial number.</returns>
    public static IAdditelInstruction CreateGetSerialNumberInstruction(DeviceAddress deviceAddress)
    {
        string command = AdditelCommand.ReadSerialNumber;
        // Reading the serial number takes no parameters.
        IEnumerable<string> empty = Enumerable.Empty<string>();
        return new AdditelReadInstruction(deviceAddress, command, empty);
    }

    /// <summary>
    /// Creates an instruction to set the sample rate of an Additel device.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <param name="samplesPerSecond">The number of samples per second.</param>
    /// <returns>An instruction to set the sample rate.</returns>
    public static IAdditelInstruction CreateSetSampleRateInstruction(DeviceAddress deviceAddress, int samplesPerSecond)
    {
        string command = AdditelCommand.MeasureRate;
        const string scanUnits = "1";
        string samplesPerUnits = $"{samplesPerSecond}";
        var parameters = new List<string>
        {
            // The first parameter is the time unit of measuring interval
            // The second parameter is the number of measurements per that unit of time.
            // 1:6 = 1 second / 6 measures per second = 0.1666666 seconds per measure
            scanUnits,
            samplesPerUnits,
        };
        return new AdditelWriteInstruction(deviceAddress, command, parameters);
    }

    /// <summary>
    /// Creates an instruction to get the sample rate of an Additel device.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <returns>An instruction to get the sample rate.</returns>
    public static IAdditelInstruction CreateGetSampleRateInstruction(DeviceAddress deviceAddress)
    {
        string command = AdditelCommand.MeasureRate;
        return new AdditelReadInstruction(deviceAddress, command);
    }

    /// <summary>
    /// Parses a string representing the scan rate and returns the result as a double.
    /// </summary>
    /// <param name="rateString">The string representing the scan rate.</param>
    /// <returns>The result containing the parsed scan rate as a double.</returns>
    public static Result<double> ParseStringForScanRate(string rateString)
    {
        // Expects at least two colon-separated values, and a reply with no ':' throws
        // IndexOutOfRangeException instead of returning a Result. The second value is divided by
        // the first, so "1:10" gives 10, matching the interval:count form used by
        // CreateSetSampleRateInstruction.
        const int valuesIndex = 0;
        const int samplesPerSecondIndex = 1;
        string[] values = rateString.Split(Separator);
        string valueString = values[valuesIndex];
        string samplesString = values[samplesPerSecondIndex];
        bool parsedValue = double.TryParse(valueString, CultureInfo.InvariantCulture, out double valuesPerSecond);
        bool parsedSamples = double.TryParse(samplesString, CultureInfo.InvariantCulture, out double samplesPerSecond);
        if (!parsedValue || !parsedSamples)
        {
            string error = "Failed to parse measurement rate.";
            return new Result<double>(new Exception(error));
        }

        // Values:SamplesPerSecond 
        double secondsPerSample = samplesPerSecond / valuesPerSecond;
        return secondsPerSample;
    }

    /// <summary>
    /// Creates an instruction to set the pressure units of an Additel device.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <param name="units">The pressure units.</param>
    /// <returns>An instruction to set the pressure units.</returns>
    public static Result<IAdditelInstruction> CreateSetPressureUnitsInstruction(DeviceAddress deviceAddress, PressureUnits units)
    {
        string command = AdditelCommand.PressureUnits;
        // Units with no shorthand fail here, before anything is sent to the device.
        var shorthandResult = AdditelUnitHelpers.GetPressureUnitsShorthand(units);
        if (shorthandResult.Failure)
        {
            return new Result<IAdditelInstruction>(shorthandResult.Exception);
        }

        string abbreviation = shorthandResult.Data;
        var parameters = new List<string> { abbreviation };
        return new AdditelWriteInstruction(deviceAddress, command, parameters);
    }

    /// <summary>
    /// Creates an instruction to set the continuous data setting of an Additel device.
    /// </summary>
    /// <param name="deviceAddress">The device address.</param>
    /// <param name="enabled">Indicates whether continuous data setting is enabled.</param>
    /// <returns>An instruction to set the continuous data setting.</returns>
    public static IAdditelInstruction CreateSetContinuousDataSettingInstruction(DeviceAddress deviceAddress, bool enabled)
    {
        // 1: On
        // 0: Off
        string parameterValue = enabled ? "1" : "0";
        string command = AdditelCommand.ContinuousData;
        var parameters = new List<string> { parameterValue };
        return new AdditelWriteInstruction(deviceAddress, command, parameters);
    }
}
