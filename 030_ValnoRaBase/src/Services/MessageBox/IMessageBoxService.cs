/*
 * Service contract that shows a titled message box for an owner and returns the WPF
 * MessageBoxResult.
 */
using System.Windows;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.Base.Services.MessageBox
{
    public interface IMessageBoxService
    {
        MessageBoxResult ShowMessage(DependencyObject owner, string title, string message, MessageBoxButtonEx button);
    }
}
