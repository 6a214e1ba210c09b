/*
 * Contract that runs a command named by a string, with one object parameter.
 */
namespace ValnoRa.Base.ComponentModel
{
    public interface IParameterizedCommandExecutor
    {
        void ExecuteParameterizedCommand(string command, object parameter);
    }
}
