/*
 * Shows all order envelopes and returns a one-second auto-refresh interval to the base view. Users
 * can requeue every envelope in error or read the process error of the selected envelope.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;

    public class OrderEnvelopesView : DataOrderViewBase {
        private ListView listView;

        static OrderEnvelopesView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(OrderEnvelopesView), new FrameworkPropertyMetadata(
                                                typeof(OrderEnvelopesView)));
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            listView = (ListView) GetTemplateChild("PART_ListView");
        }

        protected override TimeSpan GetAutoRefreshInterval() {
            return TimeSpan.FromSeconds(1);
        }

        protected override void RegisterCommands(CommandRegistry r) {
            base.RegisterCommands(r);
            r.Register("DeleteAllOrderEnvelopesInError", DeleteAllOrderEnvelopesInError);
            r.Register("ShowOrderEnvelopeProcessError", ShowOrderEnvelopeProcessError);
        }
        
        protected override void UpdateData() {
            if (listView != null) {
                ICollection<OrderEnvelope> orderEnvelopes = DomainHelper.GetOrderEnvelopes(UnitOfWork);
                listView.ItemsSource = orderEnvelopes;
                // A selection is made only when nothing is selected, so the refresh every second
                // does not keep moving the user back to the first envelope.
                if (orderEnvelopes.Count > 0 && listView.SelectedItem == null) {
                    listView.SelectedIndex = 0;
                }
            }
        }

        private void DeleteAllOrderEnvelopesInError() {
            // The envelopes in error are queried before the confirmation, so the callback requeues
            // that set and not envelopes that failed in the meantime.
            ICollection<OrderEnvelope> envelopes = DomainHelper.GetOrderEnvelopesByStatus(UnitOfWork, OrderEnvelopeStatus.Error);
            if (envelopes.Count > 0) {
                ViewUtils.ShowConfirmation(this, "S_Views_OrderEnvelopes_DeleteAllOrderEnvelopesInError", () => {
                    foreach (OrderEnvelope envelope in envelopes) {
                        // Envelopes are not removed here: each goes back to Queued with its error
                        // text cleared, and one commit saves them all.
                        envelope.Status = OrderEnvelopeStatus.Queued;
                        envelope.ProcessError = string.Empty;
                    }
                    UnitOfWork.CommitChanges();
                    UpdateData();
                });
            }
        }

        private void ShowOrderEnvelopeProcessError() {
            // Nothing is shown when no envelope is selected or its error text is empty.
            var selectedItem = listView.SelectedItem as OrderEnvelope;
            if (selectedItem != null && !String.IsNullOrEmpty(selectedItem.ProcessError)) {
                ViewUtils.ShowMessage(this, selectedItem.ProcessError);
            }
        }
    }
}
