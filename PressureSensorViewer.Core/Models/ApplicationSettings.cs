/*
 * Holds the app's changeable settings: whether startup is complete, whether data is being
 * collected, where trace data is saved and how its file name is chosen, and which pressure units
 * the plot uses. Plot units start at PSI.
 */
using PressureSensorViewer.Core.Models.DataCollection;
using PressureSensorViewer.Core.Models.DataStoring;

using ObveZa.UnitModels.PressureModels;
using System.IO;

namespace PressureSensorViewer.Core.Models;

/// <summary>
/// Model to represent Porc application settings.
/// </summary>
public class ApplicationSettings
{
    public static readonly PressureUnits DefaultPressureUnits = PressureUnits.PSI;
    public static readonly DataRetentionOption DefaultDataRetentionOption = DataRetentionOption.ThirtySeconds;

    public bool StartupComplete { get; set; }
    public bool IsCollectingData { get; set; }

    public string TraceDataFolder { get; set; } = string.Empty;
    public string TraceFileName { get; set; } = string.Empty;

    public bool SavingToFile { get; set; }
    public FileNameLogicOption FileNameLogicSetting { get; set; }
    public PressureUnits PlottingPressureUnits { get; set; } = DefaultPressureUnits;

    public string GetFullFilePath()
    {
        // With both strings left at their empty defaults, the combined path is also empty.
        return Path.Combine(this.TraceDataFolder, this.TraceFileName);
    }
}
