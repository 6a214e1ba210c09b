/*
 * Lists completed orders loaded through an XPO UnitOfWork and offers two named commands: "Reopen"
 * starts an OpenOrderViewTask for the selected order, and "Delete" removes the selected orders
 * after confirmation. Each UpdateData replaces the unit of work and reloads the list. Delete must
 * therefore commit on the same unit that loaded the selected items, and it reloads afterwards.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for RecoveredOrdersView.xaml
    /// </summary>
    public partial class RecoveredOrdersView : UserControl
    {
        /// <summary>
        /// Binds the "Reopen" and "Delete" command names to this control's handlers.
        /// </summary>
        private readonly CommandRegistry registry;
        private UnitOfWork unitOfWork;

        public RecoveredOrdersView()
        {
            InitializeComponent();

            registry = new CommandRegistry(this);
            registry.Register("Reopen", () => ReopenOrder());
            registry.Register("Delete", () => Delete());

            UpdateData();
        }
        private void Delete()
        {
            if (lv.SelectedItems.Count > 0)
            {
                ViewUtils.ShowConfirmation(this, "S_Views_Orders_DeleteConfirmation", () =>
                {
                    // The selected items were loaded by the current unitOfWork, so deleting them
                    // and committing that unit persists the change.
                    var selectedOrders = lv.SelectedItems.Cast<Order>();
                    
                    foreach (var o in selectedOrders)
                    {
                        o.Delete();
                    }
                    
                    unitOfWork.CommitChanges();
                    // Reloads with a fresh unit of work so the deleted orders disappear from the
                    // list.
                    UpdateData();
                });
            }
        }
        private void ReopenOrder()
        {
            // Only the single SelectedItem is reopened, even when several rows are selected.
            var order = lv.SelectedItem as Order;
            if (order != null)
            {
                var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
                if (viewNavigator != null)
                {
                    // The task receives the order's Oid, not the object loaded by this view's unit
                    // of work.
                    viewNavigator.StartTask(new OpenOrderViewTask(order.Oid), true, true);
                }
            }
        }
        private void UpdateData()
        {
            unitOfWork = new UnitOfWork();
            
            // Only orders with Completed status are kept. ToList fixes the result as the
            // ListView's items until the next reload.
            lv.ItemsSource = new XPCollection<Order>(unitOfWork)
                .Where(x => x.Status == OrderStatus.Completed)
                .ToList();
        }
    }
}
