/*
 * Contract with a single Cancel method that returns a bool result.
 */
namespace ValnoRa.Base.ComponentModel
{
    public interface ICancellable
    {
        bool Cancel();
    }
}
