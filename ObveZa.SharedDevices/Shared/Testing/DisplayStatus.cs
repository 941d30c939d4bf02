/*
 * Holds fixed display labels for device test progress and outcome, availability and activity
 * states.
 */
namespace ObveZa.SharedDevices.Shared.Testing
{
    public static class DisplayStatus
    {
        /// <summary>
        /// The values are the shown text itself, with spaces and capitals, so string comparisons
        /// against them must match exactly.
        /// </summary>
        public const string NotTested = "Not Tested";
        public const string Testing = "Testing";
        public const string Passed = "Passed";
        public const string Failed = "Failed";
        public const string Available = "Available";
        public const string Unavailable = "Unavailable";
        public const string Active = "Active";
        public const string Inactive = "Inactive";
        public const string Incomplete = "Incomplete";
    }
}
