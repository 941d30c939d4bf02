/*
 * Base for Additel instructions: stores address, command, read/write type and parameters, and
 * Build turns them into the text Query writes to the port. The read and write subclasses only fix
 * the type.
 */
using ObveZa.PressureMeterDevices.Additel.Helpers;
using ObveZa.SerialDeviceModels.Shared;

namespace ObveZa.PressureMeterDevices.Additel.Instructions
{
    public abstract class AdditelInstruction : IAdditelInstruction
    {
        private List<string> _parameters = new List<string>();
        private AdditelCommandType _commandType;

        public DeviceAddress DeviceAddress { get; }
        public string Command { get; }

        public AdditelInstruction(DeviceAddress deviceAddress, string command, AdditelCommandType commandType,
            IEnumerable<string> parameters = null)
        {
            DeviceAddress = deviceAddress;
            Command = command;
            _commandType = commandType;

            if (parameters != null)
            {
                // Copied into a new list, so later changes to the caller's sequence do not alter
                // the instruction; null keeps the empty list.
                _parameters = new List<string>(parameters);
            }
        } 

        public string Build()
        {
            var parts = new List<string>();

            var deviceAddressString = AdditelCommunicationHelpers.GetCommunicationAddress(DeviceAddress);

            parts.Add(deviceAddressString);
            parts.Add(_commandType.ToString());
            parts.Add(Command);
            parts.AddRange(_parameters);

            char separatorChar = AdditelCommunicationHelpers.Separator;
            // Address, type character, command and parameters are joined by Separator, then
            // CommandTermination follows with no separator before it; two parameters make five
            // fields.
            string withoutTerminator = string.Join($"{separatorChar}", parts);
            return withoutTerminator + AdditelCommunicationHelpers.CommandTermination;
        }
    }
}
