/*
 * Sets to zero the quantity of every image on the order line whose Oid equals the key given at
 * construction, then commits; if no line matches, nothing changes but the commit still runs.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps {
    internal class ResetQuantitiesViewStep : ExecuteRelayJobViewStep {
        private readonly int orderLineKey;

        public ResetQuantitiesViewStep(int orderLineKey) {
            this.orderLineKey = orderLineKey;
        }

        protected override void OnExecute() {
            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;

            // Every line is checked, not just the first match.
            foreach (var orderLine in order.Lines.ToList()) {
                if (orderLine.Oid == orderLineKey) {
                    foreach (var image in orderLine.Images) {
                        image.Quantity = 0;
                    }
                }
            }

            viewState.UnitOfWork.CommitChanges();
        }
    }
}
