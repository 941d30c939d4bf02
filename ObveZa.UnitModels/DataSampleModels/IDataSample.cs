namespace ObveZa.UnitModels.DataSampleModels;

/// <summary>
/// IDataSample, use this to define generic containers that collect data.
/// </summary>
public interface IDataSample
{
    /// <summary>
    /// Collections key samples by this value, so two samples with equal timestamps replace each
    /// other.
    /// </summary>
    DateTime Timestamp { get; }
    double Data { get; }
}
