/*
 * Lets a class expose a settable view navigator over state type T.
 */
namespace ValnoRa.Base.WindowsApp.Navigation
{
    public interface ISupportsViewNavigator<T>
    {
        ViewNavigator<T> Navigator { get; set; }
    }
}
