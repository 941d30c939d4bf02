using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.PressureMeterDevices.Additel.Instructions;

/// <summary>
/// Represents an instruction for an Additel device.
/// </summary>
public interface IAdditelInstruction
{
    /// <summary>
    /// Gets the address of the device to which the instruction is addressed.
    /// </summary>
    DeviceAddress DeviceAddress { get; }

    /// <summary>
    /// Gets the command of the <see cref="IAdditelInstruction"/>.
    /// </summary>
    string Command { get; }

    /// <summary>
    /// The data instructions/commands, in the form of a string.
    /// </summary>
    /// <returns>The invocation string, which must have EOL termination.</returns>
    string Build();
}
