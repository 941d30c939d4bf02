/*
 * Instruction whose type character is fixed to Write; address, command and optional parameters
 * pass straight to the base.
 */
using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.PressureMeterDevices.Additel.Instructions
{
	public class AdditelWriteInstruction : AdditelInstruction
	{
		public AdditelWriteInstruction(DeviceAddress deviceAddress, string command,
			IEnumerable<string> parameters = null)
			: base(deviceAddress, command, AdditelCommandType.Write, parameters)
		{
		}
	}
}
