/*
 * Builds default trace file names from a fixed prefix, the current local time and the .csv
 * extension, so only calls made in different seconds get different names.
 */
using ObveZa.UnitModels.DataSampleModels;
using System;

namespace PressureSensorViewer.Core.Helpers
{
    public class FileWriterHelpers
    {
        public const string DefaultTraceFileExtension = ".csv";
        private const string DefaultTraceFilePrefix = "SampleSensorData";
        private const string GeneratedTraceFileDateTimeFormat = "yyyyMMdd_HHmmss";

        public static string GenerateTraceFileName()
        {
            var now = DateTime.Now;
            // The pattern yyyyMMdd_HHmmss gives a name like SampleSensorData_yyyyMMdd_HHmmss.csv
            // with the local date and time filled in.
            var nowString = now.ToString(GeneratedTraceFileDateTimeFormat);
            var fileName = $"{DefaultTraceFilePrefix}_{nowString}{DefaultTraceFileExtension}";
            return fileName;
        }        

    }
}
