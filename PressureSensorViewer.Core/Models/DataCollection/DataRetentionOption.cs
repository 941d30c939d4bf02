/*
 * Pairs a display label with how long data is kept. It offers four preset choices from 30 seconds
 * to 2 minutes, gathered in ascending order in AllOptions.
 */
using System;
using System.Collections.Generic;

namespace PressureSensorViewer.Core.Models.DataCollection
{
    public class DataRetentionOption
    {
        public string DisplayName { get; }
        public TimeSpan KeepTime { get; }

        public DataRetentionOption(string displayName, TimeSpan keepTime)
        {
            DisplayName = displayName;
            KeepTime = keepTime;
        }

        /// <summary>
        /// Static fields initialize in the order they are written, so these must stay above
        /// AllOptions or the list would hold nulls.
        /// </summary>
        public static readonly DataRetentionOption ThirtySeconds = new DataRetentionOption("30 seconds", TimeSpan.FromSeconds(30));
        public static readonly DataRetentionOption OneMinute = new DataRetentionOption("1 minute", TimeSpan.FromMinutes(1));
        public static readonly DataRetentionOption NinetySeconds = new DataRetentionOption("1.5 minutes", TimeSpan.FromMinutes(1.5));
        public static readonly DataRetentionOption TwoMinutes = new DataRetentionOption("2 minutes", TimeSpan.FromMinutes(2));

        /// <summary>
        /// The list is mutable and shared, so any code that adds to it or removes from it changes
        /// the choices everywhere.
        /// </summary>
        public static readonly List<DataRetentionOption> AllOptions = new List<DataRetentionOption>()
        {
            ThirtySeconds, OneMinute, NinetySeconds, TwoMinutes
        };

    }
}
