/*
 * Shows the orders of the current unit of work in a templated list view or data grid, narrowed by
 * a replaceable predicate, and previews images of the selected order when it has a single line.
 * OnApplyTemplate finds the optional template parts, hooks their selection events and fills the
 * list. Each selection change rebuilds the image preview. The registered commands act on the
 * selected order: processing it and starting a printing task on the view navigator, processing all
 * unprocessed orders, deleting it, printing unlock receipts, or archiving passport photos to a
 * chosen directory. When a data grid exists it supplies the selection in place of the list view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class OrdersToBeProcessedView : DataOrderViewBase
    {
        #region ctors

        /// <summary>
        /// Points the default style key at this type, so WPF looks for a default template keyed to
        /// this class and not to the base class.
        /// </summary>
        static OrdersToBeProcessedView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (OrdersToBeProcessedView),
                                                     new FrameworkPropertyMetadata(typeof (OrdersToBeProcessedView)));
        }

        public OrdersToBeProcessedView()
        {
            // This one collection instance is kept for the view's lifetime; UpdateCurrentImages
            // clears it, refills it and sets it as the images list box source.
            CurrentImages = new ObservableCollection<OrderLineImage>();

            // By default the list hides orders that are already processed or that came from
            // Solnovex. Callers can replace this predicate, and a null predicate shows every
            // order.
            Filter = (x => !x.IsProcessed && !x.FromSolnovex);
        }

        #endregion

        #region public properties 

        public ObservableCollection<OrderLineImage> CurrentImages { get; private set; }

        public Predicate<Order> Filter { get; set; }

        /// <summary>
        /// Resource key of a style that OnLoaded applies when it has content; a resource that is
        /// not a Style turns into null through the as cast.
        /// </summary>
        public string StyleName { get; set; }

        #endregion

        #region public methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Every template part is optional: a missing or differently typed part leaves its
            // field null, and no handler is attached for it.
            listView = GetTemplateChild("PART_ListView") as ListView;
            if (listView != null)
            {
                listView.SelectionChanged += WhenListViewSelectionChanged;
            }

            dataGrid = GetTemplateChild("PART_DataGrid") as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.SelectionChanged += WhenDataGridSelectionChanged;
            }

            imagesContainer = GetTemplateChild("PART_ImagesContainer") as FrameworkElement;
            imagesListBox = GetTemplateChild("PART_ImagesListBox") as ListBox;
            
            // The list is filled only after the parts are looked up, because UpdateListView sets
            // ItemsSource on whichever of the two controls exists.
            UpdateData();

            
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // FindResource throws when the key cannot be found, so a StyleName must name an
            // existing resource.
            if (StringUtils.HasContent(StyleName))
            {
                Style = FindResource(StyleName) as Style;
            }

            DialogControl.ExpandToMax(this);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Adds this view's commands to those the base class registers, each name tied to one
        /// private handler.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("Process", Process);
            r.Register("ProcessAll", ProcessAll);
            r.Register("Delete", Delete);
            r.Register("PrintSolnovexOrderUnlockReceipt", PrintSolnovexOrderUnlockReceipt);
            r.Register("PrintDiLandWebOrderUnlockReceipt", PrintDiLandWebOrderUnlockReceipt);
            r.Register("ArchivePassportPhotosOnUsb", ArchivePassportPhotosOnUsb);
        }

        protected override void UpdateData()
        {
            base.UpdateData();
            
            UpdateListView();
        }

        #endregion

        #region private methods

        private void ArchivePassportPhotosOnUsb()
        {
            // Needs a selection; an order with no passport photo line only gets a message, and a
            // cancelled directory picker (null) ends without running the job.
            Order o = GetSelectedOrder();
            if (o == null)
            {
                return;
            }

            if (!o.Lines.Any(x => x.Product.IsPassportPhoto))
            {
                ViewUtils.ShowMessage(this, "S_Texts_NoPassportCalmeLionThisOrder", MessageBoxButton.OK, result =>
                                                                                                          {});
                return;
            }

            DirectoryInfoEx d = DialogUtils.SelectDirectory();
            if (d != null)
            {
                var job = new ArchivePassportPhotosOnUsbJob(o.Oid, d, string.Empty);
                ExecuteJobWindow.ExecuteJob(this, job, false);
            }
        }
        
        private void Delete()
        {
            Order selected = GetSelectedOrder();
            if (selected == null)
            {
                return;
            }

            // Runs only after the user confirms; committing and then reloading removes the deleted
            // order from the list.
            Action action = delegate
                                {
                                    selected.Delete();
                                    UnitOfWork.CommitChanges();
                                    UpdateData();
                                };

            ViewUtils.ShowConfirmation(this, "S_Views_Orders_DeleteConfirmation", action);
        }

        /// <summary>
        /// The data grid wins whenever it exists, even if a list view is also present; a selected
        /// item that is not an Order gives null.
        /// </summary>
        private Order GetSelectedOrder()
        {
            if (dataGrid != null)
            {
                return dataGrid.SelectedItem as Order;
            }

            return listView.SelectedItem as Order;
        }

        private void PrintDiLandWebOrderUnlockReceipt()
        {
            Order order = GetSelectedOrder();
            if (order == null)
            {
                return;
            }

            // Printing needs both a printer name and the enabling setting; if either is missing
            // the user sees the printer-not-configured message and nothing prints.
            if (StringUtils.IsNullOrEmpty(DiLandApp.Core.Settings.DiLandWebUnlockOrderReceiptPrinter) ||
                !DiLandApp.Core.Settings.PrintDiLandWebUnlockOrderReceipt)
            {
                ViewUtils.ShowMessage(this, "S_Texts_PrinterIsNotConfigured", MessageBoxButton.OK);
                return;
            }

            DiLandApp.Core.PrintDiLandWebOrderUnlockReceipt(order);
        }

        private void PrintSolnovexOrderUnlockReceipt()
        {
            Order order = GetSelectedOrder();
            if (order == null)
            {
                return;
            }

            // A receipt is printed only when a printer name is set and Solnovex receipt printing
            // is enabled.
            if (StringUtils.IsNullOrEmpty(DiLandApp.Core.Settings.SolnovexUnlockOrderReceiptPrinter) ||
                !DiLandApp.Core.Settings.PrintSolnovexUnlockOrderReceipt)
            {
                ViewUtils.ShowMessage(this, "S_Texts_PrinterIsNotConfigured", MessageBoxButton.OK);
                return;
            }

            DiLandApp.Core.PrintSolnovexOrderUnlockReceipt(order);
        }

        private void Process()
        {
            // The checks run in this order: a selection, a view navigator, then availability of
            // every channel the order uses; any failure stops before the confirmation is shown.
            Order order = GetSelectedOrder();
            if (order == null)
            {
                return;
            }

            ViewNavigator<OrderViewState> n = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (n == null)
            {
                return;
            }

            if (!order.AreAllUsedChannelsAvailable())
            {
                ViewUtils.ShowMessage(this, "S_Views_ProductIsNotAvailable", MessageBoxButton.OK);
                return;
            }

            Action a = delegate
                           {
                               // An already processed order is not processed again: its lines go
                               // through ProcessOrderLinesJob, and the navigator's order becomes
                               // the first order the job reports, looked up by global unique id in
                               // the navigator's unit of work. First() throws if the job reports
                               // none.
                               if (order.IsProcessed)
                               {

                                   ProcessOrderLinesJobResult r = ExecuteJobWindow.ExecuteJob<ProcessOrderLinesJobResult>(
                                       this,
                                       new ProcessOrderLinesJob(order.Lines),
                                       false);
                                   n.ViewState.Order = DomainHelper.GetOrderByGlobalUniqueId(n.ViewState.UnitOfWork,
                                                                                             r.CreatedOrders.First());
                               }
                               else
                               {
                                   // An unprocessed order is processed and committed through this
                                   // view's unit of work, then looked up by its key in the
                                   // navigator's unit of work.
                                   order.Process();
                                   UnitOfWork.CommitChanges();
                                   n.ViewState.Order = n.ViewState.UnitOfWork.GetObjectByKey<Order>(order.Oid);
                               }
                               // Unprotect is skipped when neither lookup found an order.
                               if (n.ViewState.Order != null)
                               {
                                   n.ViewState.Order.Unprotect();
                               }

                               // After the commit, the order processor and the printer queue are
                               // woken, and the navigator starts a task that waits for printing,
                               // prints, starts USB archiving, starts the kiosk service and
                               // restarts the kiosk order.
                               UnitOfWork.CommitChanges();
                               DiLandApp.Core.Server.WakeUpOrderProcessor();
                               PrinterQueue.Instance.WakeUp();
                               n.StartTask(new SimpleViewTask(new WaitForOrderPrintingViewStep(),
                                                              new OrderPrintingViewStep(true),
                                                              new StartArchiveOnUsbViewStep(),
                                                              new StartingKioskServiceViewStep(),
                                                              new RestartKioskOrderViewStep()),
                                           false,
                                           true);
                           };

            ViewUtils.ShowConfirmation(this, "S_Views_Orders_UnprocessedOrderProcessConfirmation", a);
        }

        private void ProcessAll()
        {
            // Does nothing without a view navigator or when no unprocessed order exists, so the
            // confirmation is only shown when there is work.
            ViewNavigator<OrderViewState> n = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (n == null)
            {
                return;
            }

            List<Order> orders =
                DomainHelper.GetOrders(UnitOfWork).Where(x => !x.IsProcessed).ToList();
            if (orders.Count <= 0)
            {
                return;
            }

            // The order list is fetched before the confirmation is shown. This list ignores
            // Filter, so it can include unprocessed Solnovex orders that this screen hides.
            ViewUtils.ShowConfirmation(this, "S_Views_Orders_ProcessAllOrdersConfirmation", delegate
                                      {
                                          // The relay job hands all of its work back to the UI
                                          // thread through Dispatcher.Invoke, so processing,
                                          // committing and waking happen on the dispatcher thread
                                          // while the job window is open; orders with an
                                          // unavailable channel are left unprocessed and are not
                                          // reported.
                                          ExecuteJobWindow.ExecuteJob(this, new RelayJob(delegate
                                                                                {
                                                                                    Dispatcher.Invoke(new Action(delegate
                                                                                                          {
                                                                                                              foreach (
                                                                                                                  Order o in
                                                                                                                      orders)
                                                                                                              {
                                                                                                                  if (o.AreAllUsedChannelsAvailable())
                                                                                                                  {
                                                                                                                      o.Process();
                                                                                                                  }
                                                                                                              }
                                                                                                              UnitOfWork.CommitChanges();
                                                                                                              DiLandApp.Core.Server.WakeUpOrderProcessor();
                                                                                                              PrinterQueue.Instance.WakeUp();
                                                                                                          }));

                                                                                }),
                                                                  false);
                                      });
        }

        private void UpdateCurrentImages()
        {
            // Without both image parts the preview is left untouched. An order with more than one
            // line, or with no lines, hides the container and resets lastOpenedLine; for example,
            // two lines set clearImages to true, and the method returns with the container hidden.
            if (imagesListBox == null || imagesContainer == null)
            {
                return;
            }

            CurrentImages.Clear();
            Order selectedOrder = GetSelectedOrder();
            if (selectedOrder == null)
            {
                lastOpenedLine = null;
                return;
            }

            List<OrderLine> lines = selectedOrder.Lines.ToList();
            bool clearImages = false;
            if (lines.Count > 1)
            {
                clearImages = true;
            }

            OrderLine line = lines.FirstOrDefault();
            // Reselecting an order whose first line equals, by ==, the line already recorded
            // returns here; lastOpenedLine is what this check reads.
            if (line == lastOpenedLine)
            {
                return;
            }

            if (line == null)
            {
                clearImages = true;
            }

            if (clearImages)
            {
                imagesContainer.Visibility = Visibility.Hidden;
                CurrentImages.Clear();
                lastOpenedLine = null;
                return;
            }

            lastOpenedLine = line;
            // A line with composition XML is still recorded as lastOpenedLine but adds no images,
            // and the container keeps its current visibility.
            if (StringUtils.HasContent(line.FlexyCompositionXml))
            {
                return; //design solution
            }

            // Images are gathered from the lines only when they all belong to a single order.
            if (lines.Select(x => x.Order).Distinct().Count() == 1)
            {
                foreach (OrderLine orderLine in lines)
                {
                    CurrentImages.AddRange(orderLine.GetImages());
                }
            }

            imagesListBox.ItemsSource = CurrentImages;

            // The first image is selected and scrolled into view, and the container is shown, only
            // when at least one image was found; with none, visibility stays as it was.
            if (CurrentImages.Count > 0)
            {
                imagesListBox.SelectedIndex = 0;
                imagesContainer.Visibility = Visibility.Visible;
                imagesListBox.ScrollIntoView(CurrentImages.First());
            }
        }

        private void UpdateListView()
        {
            // Every call reloads all orders from the unit of work and then applies Filter when it
            // is set; both controls get the same list instance as their source.
            List<Order> orders = DomainHelper.GetOrders(UnitOfWork).ToList();
            if (Filter != null)
            {
                orders = orders.Where(x => Filter(x)).ToList();
            }

            if (listView != null)
            {
                listView.ItemsSource = orders;
            }
            if (dataGrid != null)
            {
                dataGrid.ItemsSource = orders;
            }
        }

        /// <summary>
        /// Both selection handlers run the same refresh, which reads the selection through
        /// GetSelectedOrder and ignores the event arguments.
        /// </summary>
        private void WhenDataGridSelectionChanged(object sender,
                                                  SelectionChangedEventArgs e)
        {
            UpdateCurrentImages();
        }

        private void WhenListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCurrentImages();
        }

        /// <summary>
        /// First line of the order last previewed, or null after a reset; UpdateCurrentImages
        /// compares it with == to skip repeated work.
        /// </summary>
        private OrderLine lastOpenedLine;
        private FrameworkElement imagesContainer;
        private ListBox imagesListBox;
        private ListView listView;
        private DataGrid dataGrid;

        #endregion
    }
}
