/*
 * Writes pressure traces to a CSV file using CsvHelper. StartFileTrace or CreateCSVAndWriteHeaders
 * must run first. It records the path and sensor order, overwrites the file with comment lines for
 * start time and units, then appends a header row: a timestamp column plus one column per sensor.
 * Each SaveSamplesToTraceFileAsync call reopens the file in append mode and adds one row in the
 * same sensor order. TraceHasData is cleared when headers are written and set once a row is
 * stored.
 */
using CsvHelper;
using CsvHelper.Configuration;
using NLog;

using ObveZa.UnitModels;
using ObveZa.UnitModels.PressureModels;
using PressureSensorViewer.Core.Models;
using System.Dynamic;
using System.Globalization;
using System.IO;


namespace PressureSensorViewer.Core.Services;

public class TraceFileWriter
{
    /// <summary>
    /// Used as the number of decimal places in Math.Round: 14.5051 becomes 14.51.
    /// </summary>
    private const int SignificantDigitsForCSVData = 2;
    private const MidpointRounding DefaultRounding = MidpointRounding.AwayFromZero;
    /// <summary>
    /// At least two integer digits and exactly three decimals: 5.2 seconds is written as 05.200.
    /// </summary>
    private const string CSVElapsedTimeFormat = "00.000";
    /// <summary>
    /// At least one integer digit and exactly two decimals: 0.5 is written as 0.50.
    /// </summary>
    private const string CSVPressureDataFormat = "#0.00";
    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the machine's locale.
    /// </summary>
    private static readonly CultureInfo CSVFileCultureInfo = CultureInfo.InvariantCulture;
    private const string TimestampHeader = "Timestamp (s)";

    public string TraceFilePath { get; private set; } = string.Empty;
    public bool TraceHasData { get; private set; }
    public PressureUnits PressureUnits { get; set; } = ApplicationSettings.DefaultPressureUnits;

    private string[] _sensorHeaders = [];
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public TraceFileWriter()
    {
    }

    /// <summary>
    /// Begins logging of data to a CSV file. Immediately writes headers to the CSV upon starting. Then writes a single
    /// data value to the CSV for each call to SaveSamplesToTraceFileAsync.
    /// </summary>
    /// <param name="traceFilePath">Path to save trace file and associated plot PNG.</param>
    /// <param name="sensorNames">Names of sensors in CSV headers.</param>
    /// <returns></returns>
    public Result StartFileTrace(string traceFilePath, string[] sensorNames)
    {
        // Create CSV and write headers
        var createResult = CreateCSVAndWriteHeaders(traceFilePath, sensorNames);
        if (createResult.Failure)
        {
            return createResult;
        }

        return Result.Ok;
    }

    public Result CreateCSVAndWriteHeaders(string traceFilePath, string[] sensorNames)
    {
        TraceFilePath = traceFilePath;
        // This array fixes the column order for every later data row. It stays set even if writing
        // the file fails afterwards.
        _sensorHeaders = sensorNames;

        var metadataError = WriteCSVMetaData();
        if (metadataError.Failure)
        {
            return metadataError;
        }

        // Write data as columns
        return WriteDataHeadersToCSV();
    }

    private Result WriteCSVMetaData()
    {
        try
        {
            // append: false truncates the file, so starting a trace on an existing path discards
            // what was there.
            using var streamWriter = new StreamWriter(TraceFilePath, append: false);
            using var csvWriter = new CsvWriter(streamWriter, CSVFileCultureInfo, leaveOpen: false);
            csvWriter.WriteComment($"Trace start time: {DateTime.Now}");
            csvWriter.NextRecord();

            csvWriter.WriteComment($"Pressure units: {PressureUnits}");
            csvWriter.NextRecord();

            return Result.Ok;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return new Result(ex);
        }
    }

    private Result WriteDataHeadersToCSV()
    {
        try
        {
            // Create empty ExpandoObject for headers
            var headerRecord = new ExpandoObject();
            // The ExpandoObject keys become header names in insertion order, so the timestamp
            // column comes first. TryAdd skips a name that is already present instead of throwing.
            headerRecord.TryAdd(TimestampHeader, null);

            foreach (var sensorName in _sensorHeaders)
            {
                headerRecord.TryAdd(sensorName, null);
            }

            // Convert to dynamic object for writing
            dynamic expandoHeaderRecord = headerRecord;


            using var streamWriter = new StreamWriter(TraceFilePath, append: true);
            // Cleared here so a new trace reports no data until a row is stored.
            TraceHasData = false;
            using var csvWriter = new CsvWriter(streamWriter, CSVFileCultureInfo, leaveOpen: false);

            // Write header record
            csvWriter.WriteDynamicHeader(expandoHeaderRecord);
            csvWriter.NextRecord();

            return Result.Ok;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            return new Result(ex);
        }
    }

    public async Task SaveSamplesToTraceFileAsync(TimeSpan timestamp,
        Dictionary<string, Pressure> pressureSamples)
    {
        // The row is built before the file is opened.
        List<string> fields = [];

        // A TimeSpan of 1.5 seconds gives 01.500.
        var timestampString = timestamp.TotalSeconds.ToString(CSVElapsedTimeFormat, CSVFileCultureInfo);
        fields.Add(timestampString);

        foreach (var sensorName in _sensorHeaders)
        {
            // Samples are looked up in header order, so the dictionary's order and any extra
            // entries do not affect the row.
            if (pressureSamples.TryGetValue(sensorName, out var pressure))
            {
                // Converted to the current PressureUnits before rounding: 14.696 becomes 14.70.
                // Changing PressureUnits mid-trace changes later rows but not the units comment
                // already written.
                var pressureRounded = Math.Round(pressure.GetValueForUnits(PressureUnits),
                    SignificantDigitsForCSVData, DefaultRounding);

                var dataString = pressureRounded.ToString(CSVPressureDataFormat, CSVFileCultureInfo);
                fields.Add(dataString);
            }
            else
            {
                fields.Add(string.Empty); // keeps the later values under their own sensors
            }
        }

        try
        {
            using var streamWriter = new StreamWriter(TraceFilePath, append: true);
            using var csvWriter = new CsvWriter(streamWriter, CSVFileCultureInfo, leaveOpen: false);
            csvWriter.WriteField(fields);
            await csvWriter.NextRecordAsync();
            // Set only after the row has been written without error.
            TraceHasData = true;
        }
        catch (Exception ex)
        {
            // Write failures are logged and swallowed. The task still completes normally, and
            // TraceHasData keeps its previous value.
            _logger.Error(ex);
        }
    }
}
