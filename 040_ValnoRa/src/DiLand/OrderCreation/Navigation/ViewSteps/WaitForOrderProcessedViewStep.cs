using System.Linq;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Waits until the order processor has taken every envelope of the order through (processed,
    /// or stopped in error), reading the order in a new Session every 500 ms.
    /// </summary>
    internal class WaitForOrderProcessedViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return ViewNavigator.ViewState.Order != null;
        }

        protected override void OnExecute()
        {
            var oid = ViewNavigator.ViewState.Order.Oid;
            while (true)
            {
                using (var session = new DevExpress.Xpo.Session())
                {
                    Order order = session.GetObjectByKey<Order>(oid);
                    if (order == null || order.Envelopes.All(x => x.Status != OrderEnvelopeStatus.Created && x.Status != OrderEnvelopeStatus.Queued && x.Status != OrderEnvelopeStatus.Processing))
                        return;
                }
                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
