/*
 * Contract with a single parameterless Confirm method that returns a bool.
 */
namespace ValnoRa.Base.ComponentModel
{
    public interface IConfirmable
    {
        bool Confirm();
    }
}
