/*
 * Instruction whose type character is fixed to Read; address, command and optional parameters pass
 * straight to the base.
 */
using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.PressureMeterDevices.Additel.Instructions
{
	public class AdditelReadInstruction : AdditelInstruction
	{
		public AdditelReadInstruction(DeviceAddress deviceAddress, string command,
			IEnumerable<string> parameters = null)
			: base(deviceAddress, command, AdditelCommandType.Read, parameters)
		{
		}
	}
}
