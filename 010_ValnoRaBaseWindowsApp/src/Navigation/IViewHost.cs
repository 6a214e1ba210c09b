/*
 * A view host exposes an untyped navigator and displays a given WPF element.
 */
using System.Windows;

namespace ValnoRa.Base.WindowsApp.Navigation
{
    public interface IViewHost
    {
        object ViewNavigator { get; }
        void DisplayView(FrameworkElement view);
    }
}
