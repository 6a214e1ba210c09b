/*
 * Declares executing a named command string with an object parameter, visible only inside this
 * assembly.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	internal interface IParameterizedCommandExecutor
	{
		void ExecuteParameterizedCommand(string command, object parameter);
	}
}
