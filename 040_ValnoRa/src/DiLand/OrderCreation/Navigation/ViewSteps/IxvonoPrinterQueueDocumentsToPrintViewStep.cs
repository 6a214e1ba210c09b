/*
 * Order step that appears only while the printer queue reports documents to print. When shown, it
 * displays the queue view.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class IxvonoPrinterQueueDocumentsToPrintViewStep : OrderViewStep
    {
        public IxvonoPrinterQueueDocumentsToPrintViewStep()
        {
            Title = "S_Views_IxvonoPrinterQueueDocumentsToPrint_Title";
        }

        protected override bool Display()
        {
            // Checked by the navigator. When this returns false, the step is skipped entirely.
            return PrinterQueueDocument.HasDocumentsToPrint();
        }

        protected override FrameworkElement GetOrderContent()
        {
            // A new view is built on each call, so no view state is kept between visits.
            return new IxvonoPrinterQueueDocumentsToPrintView();
        }
    }
}
