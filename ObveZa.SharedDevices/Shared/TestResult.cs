using System;

namespace ObveZa.SharedDevices.Shared
{
    /// <summary>
    /// Core data of a test result used for reporting purposes primarily.
    /// </summary>
    public class TestResult
    {
        /// <summary>
        /// The timestamp when result occurred.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.Now;

        /// <summary>
        /// Attempt number test was run.
        /// </summary>
        public int TestRunAttempt { get; set; }

        /// <summary>
        /// Type of test.
        /// </summary>
        /// <example>"Resistance", "Pressure", "Voltage", "All Off", etc.</example>
        /// <remarks>Simple types for reporting and filtering purposes.</remarks>
        public string TestType { get; set; } = string.Empty;

        /// <summary>
        /// Whether criteria to pass the test was met.
        /// </summary>
        public bool Passed { get; set; }

        /// <summary>
        /// Null, the default, means no value is attached. Nothing here ties Value to Passed.
        /// </summary>
        private double? _value = default;
        /// <summary>
        /// A value (optionally) attached to the result.
        /// </summary>
        /// <example>verification pressure, resistance, etc.</example>
        public double? Value { get => _value; set => _value = value; }
    }
}
