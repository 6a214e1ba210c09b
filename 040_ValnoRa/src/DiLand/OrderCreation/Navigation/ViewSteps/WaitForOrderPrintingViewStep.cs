/*
 * Marks the view state as printing and, outside demo mode, polls every 500 ms on a background task
 * until the order looks ready to print, waiting at most 120 seconds. Each pass loads the order by
 * key in a fresh Session that is disposed before the sleep.
 */
using System;
using System.Linq;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using System.Windows.Controls;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Threading.Tasks;
using ValnoRa.Base.Converters;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class WaitForOrderPrintingViewStep : ExecuteRelayJobViewStep
    {
        public WaitForOrderPrintingViewStep()
        {
            this.IsIndeterminate = false;
        }

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            return viewState.Order != null && viewState.Order.SupportsPrintingProgress;
        }
        //nel caso di modalità di pagamento in attesa non c'è il metodo di pagamentoi e quindi l'ordine è in testa alla corda e
        //riesce ad arrivare prima alla stampa...quindi non trova le pagine e va in timeout....
        
        protected override void OnExecute()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            // This is set before the demo check, so demo installations are flagged as printing
            // too.
            state.IsPrintingAnOrder = true;

            if (DiLandApp.Core.LicensedFeatures.Demo)
                return;

            var cts = new System.Threading.CancellationTokenSource();
            var result = Task.Factory.StartNew(() =>
            {
                while (!cts.IsCancellationRequested)
                {
                    Logger.Info("Test");

                    using (var session = new DevExpress.Xpo.Session())
                    {
                        Order order = session.GetObjectByKey<Order>(state.Order.Oid);

                        // Ready means at least one page has a composed file on disk, and every
                        // line with a product has an envelope and at least one page.
                        if (this.IsAnyPageComposed(order))
                        {
                            if (order.Lines.Where(x => x.Product != null).All(x => x.OrderEnvelope != null && x.Pages.Count > 0))  //correzione trovare l'envelop sulle linee
                                break;
                        }
                    }
                    System.Threading.Thread.Sleep(500);
                }
            });
            Logger.Info("Begin");
            // Waits at most 120 seconds; on timeout the polling task is told to stop.
            result.Wait(TimeSpan.FromSeconds(120));
            // The loop sees the cancellation only at its next check, so one more poll may still
            // run after the wait ends.
            cts.Cancel();
            Logger.Info("End");
        }

        /// <summary>
        /// Returns true as soon as any non-null page of any non-null line has an existing composed
        /// file; an order with no pages gives false.
        /// </summary>
        private bool IsAnyPageComposed(Order order)
        {
            var sortedPages = order.Lines.Where(aLine => aLine != null).SelectMany(aLine => aLine.Pages).Where(aPage => aPage != null).ToList();
            foreach (var aPage in sortedPages)
            {
                if (aPage.ComposedFile.Exists)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts an order with no lines, or whose first line by Position has no pages, as
        /// composed; otherwise the first sorted page's composed file decides.
        /// </summary>
        private bool IsFirstPageComposed(Order order)
        {
            OrderLine line = order.Lines.OrderBy(x => x.Position).FirstOrDefault();
            if (line == null)
                return true;

            OrderPage page = line.GetSortedPages().FirstOrDefault();
            if (page == null)
                return true;

            if (page.ComposedFile.Exists)
                return true;

            return false;
        }
    }
}
