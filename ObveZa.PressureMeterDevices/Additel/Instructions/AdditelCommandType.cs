/*
 * Wraps the single character that Build places after the address to mark an instruction as a
 * write, 'W', or a read, 'R'.
 */
namespace ObveZa.PressureMeterDevices.Additel.Instructions
{
    public class AdditelCommandType
	{
		public char Value { get; }

		public static readonly AdditelCommandType Write = new AdditelCommandType('W');
		public static readonly AdditelCommandType Read = new AdditelCommandType('R');

		public AdditelCommandType(char value)
		{
			this.Value = value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
