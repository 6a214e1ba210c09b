/*
 * Holds the selected orders and the search in sync with a list view built from the control
 * template. OnApplyTemplate takes the list and the search box, adds the operator and payment
 * columns when operators exist, and sends search-text changes to UpdateData. While the view is
 * loaded, every key pressed in the main window is passed to the search box, so typing anywhere
 * starts a search. UpdateData queues a search on the view's UnitOfWork through the
 * DispatcherViewManager and replaces the list's items. The registered commands read the list's
 * current selection. Delete changes the status of the orders, commits and searches again.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp.Windows;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// A searchable list of processed orders. Its commands reopen, reuse the photos of, delete,
    /// export, print envelopes for, or show SelvaLor details of the selected orders.
    /// </summary>
    public class DryLabProcessedOrdersView : DataOrderViewBase
    {
        #region Costruttori

        static DryLabProcessedOrdersView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DryLabProcessedOrdersView), new FrameworkPropertyMetadata(typeof(DryLabProcessedOrdersView)));
        }

        public DryLabProcessedOrdersView()
        {
            // Created once per view; UpdateData and the delete confirmation both queue their work
            // through it.
            this.dispatcherViewManager = new DispatcherViewManager(this);
        }

        #endregion

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // UpdateData and every command read this field, so they depend on the template having
            // been applied.
            this.ordersListView = (ListView)GetTemplateChild("PART_OrdersListView");

            // Si aggiungono le colonne per operatore e acconto/saldo (solo se c'e' almeno un operatore).
            var gridView = (GridView)this.ordersListView.View;
            // The three extra columns are appended after the template's own columns, and only when
            // at least one operator exists.
            if (OrderOperator.ThereAreOperators())
            {
                gridView.Columns.Add(new GridViewColumn
                {
                    Header = LocManager.GetString("S_Views_DryLab_OrdersListView_Operator"),
                    DisplayMemberBinding = new Binding("OperatorFullName")
                });

                gridView.Columns.Add(new GridViewColumn
                {
                    Header = LocManager.GetString("S_Views_DryLab_OrdersListView_PaymentStatus"),
                    DisplayMemberBinding = new Binding("TranslatedPaymentStatus")
                });
                // Bound to the raw amount and shown with the standard currency format string "C",
                // at a fixed width of 288.
                gridView.Columns.Add(new GridViewColumn
                {
                    Header = LocManager.GetString("S_Views_DryLab_OrdersListView_PartialPaymentAmount"),
                    Width = 288,
                    DisplayMemberBinding = new Binding("PartialPaymentAmount") { StringFormat = "C" }
                });
            }

            this.searchTextControl = (SearchTextControl)GetTemplateChild("PART_SearchTextControl");
            // Every change of the search text runs a new search through UpdateData.
            this.searchTextControl.SearchTextChanged += this.WhenSearchTextChanged;
        }

        #endregion

        #region OnLoaded

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Subscribing on the application's main window catches keys even when the focus is
            // outside this view. OnUnloaded removes the handler, so an unloaded view stops
            // receiving keys.
            Application.Current.MainWindow.PreviewKeyDown += this.WhenPreviewKeyDown;
        }

        #endregion

        #region OnUnloaded

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            Application.Current.MainWindow.PreviewKeyDown -= this.WhenPreviewKeyDown;
        }

        #endregion

        #region RegisterCommands

        /// <summary>
        /// Each name is bound to a parameterless method that acts on the list's current selection.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("OpenDryLabOrder", this.OpenDryLabOrder);
            r.Register("NewDryLabOrderWithThisPhotos", this.NewDryLabOrderWithThisPhotos);
            r.Register("DeleteOrder", this.DeleteOrder);
            r.Register("ExportOrder", this.ExportOrder);
            r.Register("PrintOrderEnvelope", this.PrintOrderEnvelope);
            r.Register("ShowSelvaLorDetails", this.ShowSelvaLorDetails);
        }

        #endregion

        #region UpdateData

        /// <summary>
        /// The lambda reads SearchText when it runs, not when it is queued, so the latest text is
        /// the one searched.
        /// </summary>
        protected override void UpdateData()
        {
            base.UpdateData();

            this.dispatcherViewManager.BeginInvoke(
                    () =>
                    {
                        // Recupera i dati da mostrare
                        string searchText = this.searchTextControl.SearchText;
                        ICollection<Order> orders;
                        // The search runs against this view's UnitOfWork, which is the same unit
                        // that DeleteOrder later commits.
                        orders = DomainHelper.SearchOrders(this.UnitOfWork, searchText);

                        // Mostra i dati.
                        this.ordersListView.ItemsSource = orders;
                    });
        }

        #endregion

        #region Metodi (private)

        private void DeleteOrder()
        {
            // The selection is copied now because the confirmation callback runs later. By then
            // the list's items may have been replaced.
            var orders = new ArrayList(this.ordersListView.SelectedItems);
            if (orders.Count > 0)
            {
                ViewUtils.ShowConfirmation(
                    this,
                    "S_Texts_DeleteTheSelectedOrders",
                    () =>
                    {
                        this.dispatcherViewManager.BeginInvoke(() =>
                        {
                            foreach (Order o in orders)
                            {
                                // Orders are only given the Trashed status; they are not removed
                                // as objects. All of them are saved in one commit.
                                o.Status = OrderStatus.Trashed;
                            }

                            // A single commit saves the status of every selected order; the new
                            // search then refreshes the list.
                            this.UnitOfWork.CommitChanges();
                            this.UpdateData();
                        });
                    });
            }
        }

        private void ExportOrder()
        {
            // Ordini selezionati
            var orders = new List<Order>(this.ordersListView.SelectedItems.Cast<Order>());

            // Righe degli ordini selezionati
            var orderLines = new List<OrderLine>();
            foreach (var order in orders)
            {
                foreach (var line in order.Lines)
                {
                    orderLines.Add(line);
                }
            }

            // Se non ci sono order lines da esportare, non si fa nulla.
            // Altrimenti richiede la cartella dove esportare e lancia l'esportazione.
            if (orderLines.Count > 0)
            {
                var target = DialogUtils.SelectDirectory();
                // A null directory stops here, so nothing is exported.
                if (target != null)
                {
                    ExecuteJobWindow.ExecuteJob(this, new ExportOrderLineImagesJob(target, orderLines), false);
                }
            }
        }

        private void NewDryLabOrderWithThisPhotos()
        {
            // SelectedItem is only one of the selected orders; it is null when nothing is
            // selected, and then the command does nothing.
            var order = this.ordersListView.SelectedItem as Order;
            if (order != null)
            {
                ViewUtils.StartNewTask(this, "S_Texts_Order", new NewDryLabOrderWithThisPhotosViewTask(order.Oid));
            }
        }

        private void OpenDryLabOrder()
        {
            var order = this.ordersListView.SelectedItem as Order;
            if (order != null)
            {
                // Verifica se l'ordine contiene item user-photo:
                // in tal caso esso (l'ordine) viene riaperto per aggiungere item utilizzando ciò che c'è in DryLab (QuickPrintManager).
                // (l'ordine viene riaperto solo nel caso in cui sia stato creato in passato e non stampato/terminato).
                if (order.Lines.Any(x => StringUtils.HasContent(x.FlexyCompositionXml) || x.Product is IPassportPhotoProduct))
                {
                    ViewUtils.StartNewTask(
                            this,
                            "S_Views_DryLab_EditOrder",
                            new OpenOrderViewTask(order.Oid));
                }
                else
                {
                    // ...altrimenti si apre una nuova view task per creare/ristampare l'ordine.
                    ViewUtils.StartNewTask(
                            this,
                            "S_Texts_Order",
                            new RecreateDryLabOrderViewTask(order.Oid));
                }
            }
        }

        private void PrintOrderEnvelope()
        {
            // One envelope is printed for each selected order, in selection order.
            var orders = new ArrayList(this.ordersListView.SelectedItems);
            if (orders.Count > 0)
            {
                foreach (Order order in orders)
                {
                    DiLandApp.Core.PrintOrderEnvelope(order, true);
                }
            }
        }

        private void ShowSelvaLorDetails()
        {
            var orders = new ArrayList(this.ordersListView.SelectedItems);
            if (orders.Count > 0)
            {
                // Only the first selected order is used, and no message appears when it has no
                // details.
                Order order = (Order)orders[0];
                var details = order.GetSelvaLorDetails();
                if (details != null)
                {
                    ViewUtils.ShowMessage(
                            this,
                            details,
                            MessageBoxButton.OK,
                            result => { });
                }
            }
        }

        #endregion

        #region Gestori eventi

        private void WhenPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled is not set, so the key still reaches its normal target after being passed
            // to the search box.
            this.searchTextControl.BeginSearch(e.Key);
        }

        private void WhenSearchTextChanged(object sender, EventArgs e)
        {
            this.UpdateData();
        }

        #endregion

        #region Campi

        private readonly DispatcherViewManager dispatcherViewManager;
        
        private ListView ordersListView;
        private SearchTextControl searchTextControl;

        #endregion


    }
}
