/*
 * Two full-control steps that both end on an empty final message. The first keeps it up for
 * TimeSpan.MaxValue with no next task. The second hands over to the kiosk main task.
 */
using System;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// This ViewStep will never activate the next view automatically.
    /// </summary>
    internal class NullViewStep : FullControlViewStep
    {
        public NullViewStep()
        {
            // The step is kept from timing out, so the empty message stays until something else
            // navigates away.
            CanTimeout = false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            string message = string.Empty;
            return new FinalMessageView(message, TimeSpan.MaxValue, null);
        }
    }

    internal class RestartKioskOrderViewStep : FullControlViewStep
    {
        protected OrderViewTask GetNextViewTask()
        {
            return new KioskMainViewTask();
        }

        protected override FrameworkElement GetOrderContent()
        {
            // A one-millisecond duration makes the empty message pass almost straight on to
            // KioskMainViewTask.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(1);
            return new FinalMessageView(string.Empty, timeSpan, GetNextViewTask());
        }
    }
}
