/*
 * Decides whether to run a composition pass over every page of the current order and, if so,
 * supplies a background job that does it. Initialize commits the view state's unit of work before
 * anything else, because the job loads the order again by key in its own new Session. The job
 * composes pages line by line and reports progress against the total page count. It aborts with an
 * exception on the first page that reports a composition error.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ComposeAllOrderPagesBeforePaymentViewStep : ExecuteJobViewStep
    {
        public override void Initialize()
        {
            base.Initialize();
            ViewNavigator.ViewState.UnitOfWork.CommitChanges();
        }

        protected override bool Display()
        {
            Order order = ViewNavigator.ViewState.Order;
            // The step is shown only if at least one distinct output profile, reached through a
            // line's non-null output channel, asks for composition errors to be checked; lines
            // without a channel are skipped.
            return order.Lines.Select(x => x.OutputProfileChannel).Where(x => x != null).Select(x => x.OutputProfile).Distinct().Any(x => x.CheckCompositionErrorsBeforeProcess);
        }

        protected override Job GetJob()
        {
            return new ComposeAllOrderPagesJob(ViewNavigator.ViewState.Order.Oid);
        }

        private class ComposeAllOrderPagesJob : Job
        {
            private readonly object orderKey;

            public ComposeAllOrderPagesJob(object orderKey)
            {
                this.orderKey = orderKey;
            }

            protected override void OnExecute()
            {
                Session session = new Session();
                var order = session.GetObjectByKey<Order>(orderKey);
                if (order == null)
                    return;

                int progressCount = order.Lines.Sum(x => x.CountTotalPages());
                int currentProgress = 0;

                // ToList takes a snapshot of the lines before pages are created from the flexy
                // composition.
                foreach (OrderLine orderLine in order.Lines.ToList())
                {
                    orderLine.CreatePagesFromFlexyComposition();
                    foreach (OrderPage page in orderLine.GetSortedPages())
                    {
                        page.Compose();

                        ReportProgress(++currentProgress, progressCount);

                        // The check comes after progress is reported, so the failing page is still
                        // counted before the job aborts.
                        if (page.HasCompositionError)
                            throw new ApplicationException("Error in composition!");
                    }
                }
            }
        }


    }
}
