/*
 * Turns routed command executions in this control into a plain CommandExecutionInvoked event whose
 * arguments hold the command parameter as a string. WhenCommandExecuted raises that event through
 * DelegateUtils and then marks the routed event handled.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for PageElementContextControl.xaml
    /// </summary>
    public partial class PageElementContextControl : UserControl
    {
        public PageElementContextControl()
        {
            InitializeComponent();
        }

        public event EventHandler<CommandEventArgs> CommandExecutionInvoked;

        protected void OnCommandExecutionInvoked(string command) {
            DelegateUtils.Invoke(this.CommandExecutionInvoked, new object[] { this, new CommandEventArgs(command) });
        }

        private void WhenCommandExecuted(Object sender, ExecutedRoutedEventArgs e) {
            // A null Parameter throws here, so each command routed to this handler must carry a
            // parameter.
            var command = e.Parameter.ToString();
            this.OnCommandExecutionInvoked(command);
            // Marking the event handled stops it from travelling further up the element tree.
            e.Handled = true;
        }
    }

    public class CommandEventArgs : EventArgs {
        public CommandEventArgs(string command) {
            this.Command = command;
        }

        public string Command { get; private set; }
    }
}
