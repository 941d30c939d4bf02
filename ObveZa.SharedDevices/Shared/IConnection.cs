using System.Threading.Tasks;
using ObveZa.UnitModels;

namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Provides connect and close methods.
/// </summary>
public interface IConnection
{
    /// <summary>
    /// Information describing the connection to hardware.
    /// </summary>
    string ConnectionInfo { get; }

    /// <summary>
    /// Whether the connection to hardware is established.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Attempts connecting to hardware asynchronously
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// Should return immediately and should not stall.
    /// </remarks>
    Task<Result> ConnectAsync();

    /// <summary>
    /// Attempts connecting to hardware
    /// </summary>
    /// <returns>
    /// Returns <see cref="Result.Ok"/> if device reachable. If not returns error.
    /// </returns>
    /// <remarks>
    /// Should not stall.
    /// </remarks>
    Result Connect();

    /// <summary>
    /// Closes the connection to hardware, free up handles, ports, etc.
    /// </summary>
    Result Close();
}
