/*
 * Shows one dry-lab order as a panel of buttons, one per order line, plus multi-process controls,
 * and runs the order-level commands (edit, delete, process, suspend, print envelope, archive
 * passport photos, show details) that are registered by name in a command registry. Changes go
 * through the view's unit of work. After processing, suspending or clicking a line, the code
 * commits, refreshes the order's dry-lab status and wakes the printer queue, and when processing
 * also the order processor, so background work picks the change up. The order constructor chains
 * to the parameterless one, which builds the XAML and registers commands before the order is bound
 * and the line buttons are built by UpdateData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class DryLabSingleOrderControl
    {
        /// <summary>
        /// Queues the delete, process and suspend work through BeginInvoke instead of running it
        /// inside the command handler.
        /// </summary>
        private readonly DispatcherViewManager dispatcherViewManager;
        private readonly Order order;
        /// <summary>
        /// Maps command names to the private handlers below; it is filled once in the parameterless
        /// constructor.
        /// </summary>
        private readonly CommandRegistry registry;
        /// <summary>
        /// Owns the order's unit of work that every commit in this control goes through, and is
        /// given UpdateData as its refresh callback.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;

        /// <summary>
        /// Chaining to this() makes InitializeComponent and the command registration run before any
        /// field below is set, so the named XAML elements exist when their visibility is changed
        /// here.
        /// </summary>
        public DryLabSingleOrderControl(Order order) : this()
        {
            this.order = order;
            DataContext = order;
            viewManager = new UnitOfWorkViewManager(this, order.UnitOfWork, UpdateData);
            dispatcherViewManager = new DispatcherViewManager(this);

            // Editing is offered only for selvalor orders in studios with the feature enabled.
            // Otherwise the button stays collapsed as declared in XAML.
            if (order.IsFromSelvaLor && DomainHelper.IsStudio && DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate("2021-03"))
            {
                EditOrderButton.Visibility = Visibility.Visible;
            }

            // These labs never see the envelope print button, whatever its XAML default.
            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                PrintOrderEnvelopeButton.Visibility = Visibility.Collapsed;
            }

            // Builds the line buttons once now; later rebuilds depend on the view manager calling
            // UpdateData.
            UpdateData();
        }
        /// <summary>
        /// Holds the inline multi-process controls, which are built only when IsDSLab is set, so
        /// this stays empty in other labs and the per-line printer-parameter steps in ProcessOrder
        /// and WhenOrderLineButtonClick are skipped there. It is cleared and refilled on every
        /// UpdateOrderLineButtons call, so its keys match the lines currently shown.
        /// </summary>
        private readonly Dictionary<OrderLine, DryLabOrderLineMultiProcessControl> visibleMultiProcessControlPerOrderLine =
            new Dictionary<OrderLine, DryLabOrderLineMultiProcessControl>();

        public DryLabSingleOrderControl()
        {
            InitializeComponent();
            registry = new CommandRegistry(this);
            registry.Register("EditOrder", EditOrder);
            registry.Register("DeleteOrder", DeleteOrder);
            registry.Register("ProcessOrder", ProcessOrder);
            registry.Register("SuspendOrder", SuspendOrder);
            registry.Register("ShowSelvaLorDetails", ShowSelvaLorDetails);
            registry.Register("PrintOrderEnvelope", PrintOrderEnvelope);
            registry.Register("ArchivePassportPhotosOnUsb", ArchivePassportPhotosOnUsb);
        }

        public Order Order
        {
            get { return order; }
        }

        /// <summary>
        /// Removes this control from its parent through the animation helper; delete uses it once
        /// the order is marked deleted.
        /// </summary>
        public void HideThisControl()
        {
            AnimationHelper.RemoveChild(this);
        }

        /// <summary>
        /// Switches back to the single-process panel and has every control in the multi-process
        /// panel process its toggled selections and reset them; ShowMultiProcess is the opposite
        /// switch.
        /// </summary>
        public void ProcessAndHideMultiProcess()
        {
            OrderLineSingleProcessControlsPanel.Visibility = Visibility.Visible;
            OrderLineMultiProcessControlsPanel.Visibility = Visibility.Collapsed;
            // Each child is cast to DryLabOrderLineMultiProcessControl, which holds because
            // UpdateOrderLineButtons adds only that type to this panel.
            foreach (DryLabOrderLineMultiProcessControl control in OrderLineMultiProcessControlsPanel.Children)
            {
                control.ProcessAndClearToggles();
            }
        }

        public void ShowMultiProcess()
        {
            OrderLineSingleProcessControlsPanel.Visibility = Visibility.Collapsed;
            OrderLineMultiProcessControlsPanel.Visibility = Visibility.Visible;
        }

        private void ArchivePassportPhotosOnUsb()
        {
            // Needs at least one line whose product is a passport photo; lines with no product do
            // not count.
            if (!order.Lines.Any(x => x.Product != null && x.Product.IsPassportPhoto))
            {
                ViewUtils.ShowMessage(this, "S_Texts_NoPassportCalmeLionThisOrder", MessageBoxButton.OK, result => { });
                return;
            }

            // A null result means no folder was chosen, and then nothing happens.
            DirectoryInfoEx selectedDirectory = DialogUtils.SelectDirectory();
            if (selectedDirectory != null)
            {
                ArchivePassportPhotosOnUsbJob job = new ArchivePassportPhotosOnUsbJob(order.Oid, selectedDirectory);
                job.Executed += (sender, e) =>
                    {
                        // On success the flag is written through a separate unit of work by key,
                        // then the bound order is reloaded so the view's copy picks up the
                        // committed ArchiveTypeDone value.
                        if (e.JobExecution.Succedeed)
                        {
                            using (UnitOfWork uw = new UnitOfWork())
                            {
                                Order localObj = uw.GetObjectByKey<Order>(order.Oid);
                                localObj.ArchiveTypeDone = true;
                                uw.CommitChanges();
                                order.Reload();
                            }
                        }
                    };
                WindowsApp.Windows.ExecuteJobWindow.ExecuteJob(this, job);
            }
        }

        private void DeleteOrder()
        {
            // Declining the confirmation leaves the order untouched.
            if (!DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Views_EditPhotos_DryLabDeleteOrder")))
            {
                return;
            }

            dispatcherViewManager.BeginInvoke(
                () =>
                    {
                        bool isSomethingGoneWrong = false;
                        try
                        {
                            // Reloads first so the suspend checks see the current line state
                            // before the status change.
                            order.Reload();
                            // Every line that can still be suspended is asked to stop on its
                            // output profile, and it is marked paused only when that call reports
                            // success; lines that cannot be suspended are left as they are.
                            order.Lines.ToList().ForEach(
                                x =>
                                {
                                    if (x.CanSuspendProcessing())
                                    {
                                        OnDisplayWait(
                                            () =>
                                            {
                                                if (x.OutputProfileChannel.OutputProfile.SuspendProcessingOrderLine(x))
                                                {
                                                    x.IsPaused = true;
                                                }
                                            });
                                    }
                                });

                            // The status change and the pause flags are committed together in the
                            // view's unit of work, and the control is removed only after that
                            // commit.
                            order.Status = OrderStatus.Deleted;
                            viewManager.UnitOfWork.CommitChanges();
                            HideThisControl();
                        }
                        catch
                        {
                            // Any exception from reload, suspend or commit is swallowed here and
                            // leads to the fallback below.
                            isSomethingGoneWrong = true;
                        }

                        if (isSomethingGoneWrong)
                        {
                            // Fallback: a fresh unit of work loads the order by key and marks it
                            // deleted, so the deletion is still saved when the view's unit of work
                            // failed. If the order no longer exists, the control stays visible.
                            using (UnitOfWork externalUnitOfWork = new UnitOfWork())
                            {
                                Order remoteOrder = externalUnitOfWork.GetObjectByKey<Order>(order.Oid);
                                if (remoteOrder != null)
                                {
                                    remoteOrder.Status = OrderStatus.Deleted;
                                    externalUnitOfWork.CommitChanges();
                                    HideThisControl();
                                }
                            }
                        }
                    });
        }

        private void EditOrder()
        {
            // These labs always open the general order view.
            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                this.StartNewTask("S_Views_DryLab_EditOrder", new OpenOrderViewTask(order.Oid));
                return;
            }

            // Any line with non-empty composition XML also sends the user to the general order
            // view; otherwise the dry-lab editor opens with an undefined path position.
            if (order.Lines.Any(x => x.FlexyCompositionXml.HasContent()))
            {
                this.StartNewTask("S_Views_DryLab_EditOrder", new OpenOrderViewTask(order.Oid));
            }
            else
            {
                this.StartNewTask("S_Views_DryLab_EditOrder", new DryLabEditOrderViewTask(order.Oid, CurrentPathPosition.Undefined));
            }
        }

        /// <summary>
        /// Pauses the UI thread for about 100 ms after showing the wait indicator and before
        /// running the action. The caller blocks on the event, so the action always runs on the
        /// calling thread and the wait indicator is hidden afterwards. If the action throws,
        /// HideWait still runs.
        /// </summary>
        private void OnDisplayWait(Action action)
        {
            WindowsUtils.FindAncestor<IOrderView>(this).DisplayWait();
            ManualResetEvent ev = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(
                state1 =>
                {
                    Thread.Sleep(100);
                    ev.Set();
                });
            ev.WaitOne();
            try
            {
                action();
            }
            finally
            {
                WindowsUtils.FindAncestor<IOrderView>(this).HideWait();
            }
        }

        private void PrintOrderEnvelope()
        {
            DiLandApp.Core.PrintOrderEnvelope(order, true);
        }

        private void ProcessOrder()
        {
            // Three cases: if any line is paused, the whole order is resumed; else if every line
            // can be processed, the order is processed; otherwise a message is shown. The commit
            // and wake-up steps at the end run in all three cases, except when the white-border
            // confirmation below is declined.
            dispatcherViewManager.BeginInvoke(
                () =>
                    {
                        order.Reload();
                        if (order.Lines.Any(x => x.IsPaused))
                        {
                            // Resuming puts the order's queue entries back to waiting, then clears
                            // each line's pause flag and resumes its pages not yet printed.
                            PrinterQueue.Instance.ChangeOrderPrinterQueueStatus(OrderLinePrinterQueueStatus.Waiting, order);
                            order.Lines.ForEach(
                                ol =>
                                {
                                    ol.IsPaused = false;
                                    ol.ResumeNonReallyPrintedPages();
                                });
                        }
                        else if (order.CanProcessAllLines())
                        {
                            if (order.ThereArePrintsWithWhiteBordersOnAnotherChannel())
                            {
                                if (!DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Views_DryLab_SomeLinesWithWhiteBorders")))
                                {
                                    // This return skips the commit and the wake-up calls, so
                                    // nothing is saved.
                                    return;
                                }
                            }
                            // The line collection and then each line are reloaded so processing
                            // works on current data.
                            order.Lines.Reload();

                            order.Lines.ForEach(
                                x =>
                                {
                                    x.Reload();
                                    x.ClearCache(); // to avoid possible memory leak
                                });

                            // Before the order is processed, printer choices from an inline
                            // control are applied to its line, but only when that control has at
                            // least one printer selected; lines without such a control keep their
                            // existing parameters.
                            foreach (OrderLine ol in order.Lines.ToList())
                            {
                                if (visibleMultiProcessControlPerOrderLine.ContainsKey(ol))
                                {
                                    DryLabOrderLineMultiProcessControl control = visibleMultiProcessControlPerOrderLine[ol];
                                    if (control.AnyPrinterIsSelected())
                                    {
                                        control.SetOrderLineProcessParameters();
                                    }
                                }
                            }

                            order.Process();
                        }
                        else
                        {
                            ViewUtils.ShowMessage(this, "S_Views_DryLab_EditOrder_CannotProcessOrder", MessageBoxButton.OK, result => { });
                        }

                        // After the commit the status is refreshed, the inline controls redraw
                        // their printer state, and both the order processor and the printer queue
                        // are woken so the saved change is picked up.
                        viewManager.UnitOfWork.CommitChanges();
                        order.RefreshDryLabStatus(true);
                        visibleMultiProcessControlPerOrderLine.Values.ForEach(x => x.UpdatePrintersPanelStatus());
                        DiLandApp.Core.Server.WakeUpOrderProcessor();
                        PrinterQueue.Instance.WakeUp();
                    });
        }

        private void ShowSelvaLorDetails()
        {
            // Nothing is shown when the details are null.
            string details = order.GetSelvaLorDetails();
            // Nothing is shown when the order has no selvalor details.
            if (details != null)
            {
                ViewUtils.ShowMessage(this, details, MessageBoxButton.OK, result => { });
            }
        }

        private void SuspendOrder()
        {
            dispatcherViewManager.BeginInvoke(
                () =>
                    {
                        // Works on a snapshot list of the lines.
                        var orderLines = order.Lines.ToList();
                        // Acts as a toggle: if any line is still unpaused, the whole order is
                        // paused; only when every line is already paused is it resumed. For
                        // example, with two lines where one is paused, the order is paused.
                        if (orderLines.Any(x => !x.IsPaused))
                        {
                            // Pausing first sets the order's queue entries to paused, then asks
                            // each suspendable line's output profile to stop it behind the wait
                            // indicator.
                            PrinterQueue.Instance.ChangeOrderPrinterQueueStatus(OrderLinePrinterQueueStatus.Paused, order);
                            orderLines.ForEach(
                                x =>
                                {
                                    if (x.CanSuspendProcessing())
                                    {
                                        OnDisplayWait(
                                            () =>
                                            {
                                                if (x.OutputProfileChannel.OutputProfile.SuspendProcessingOrderLine(x))
                                                {
                                                    x.IsPaused = true;
                                                }
                                            });
                                    }
                                    x.IsPaused = true;
                                });
                        }
                        else
                        {
                            // Resume path: queue entries go back to waiting, and each line is
                            // unpaused and its pages not yet printed are resumed.
                            PrinterQueue.Instance.ChangeOrderPrinterQueueStatus(OrderLinePrinterQueueStatus.Waiting, order);
                            orderLines.ForEach(
                                x =>
                                {
                                    x.IsPaused = false;
                                    x.ResumeNonReallyPrintedPages();
                                });
                        }

                        // Unlike ProcessOrder, only the printer queue is woken here, not the order
                        // processor.
                        viewManager.UnitOfWork.CommitChanges();
                        order.RefreshDryLabStatus(true);
                        PrinterQueue.Instance.WakeUp();
                    }
                );
        }

        /// <summary>
        /// Rebuilds the line buttons, then shows the retailer account code only when the order has
        /// a retailer configuration.
        /// </summary>
        private void UpdateData()
        {
            UpdateOrderLineButtons();

            if (order.RetailerConfiguration != null)
            {
                RetailerConfigurationInfo.Text = order.RetailerConfiguration.AccountAndRetailerCode;
                RetailerConfigurationInfo.Visibility = Visibility.Visible;
            }
            else
            {
                RetailerConfigurationInfo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds every line button and both sets of multi-process controls from scratch,
        /// clearing the lookup dictionary and all panels first so no control from an earlier build
        /// remains.
        /// </summary>
        private void UpdateOrderLineButtons()
        {
            visibleMultiProcessControlPerOrderLine.Clear();
            OrderLineVisibleMultiProcessControlsPanel.Children.Clear();
            OrderLineButtonsPanel.Children.Clear();
            if (OrderLineButtonsPanel.Children.Count == 0)
            {
                OrderLineButtonsPanel.Children.Clear();
                // Status is refreshed before the buttons are created, so the buttons bind to
                // current dry-lab state.
                order.RefreshDryLabStatus(true);
                OrderLineMultiProcessControlsPanel.Children.Clear();
                // Lines are laid out by product full name. A line with a product gets a processing
                // button and a multi-process control; a line with no product but with a
                // description gets a confirmation button; a line with neither gets nothing. For
                // example, lines A with a product, B with only a description and C with neither
                // give two buttons and one multi-process control.
                foreach (OrderLine orderLine in order.Lines.OrderBy(x => x.ProductFullName))
                {
                    if (orderLine.Product != null)
                    {
                        Button button = new Button
                        {
                            Content = new DryLabOrderLineButton(),
                            DataContext = orderLine,
                            Foreground = Brushes.White
                        };
                        button.Click += WhenOrderLineButtonClick;
                        OrderLineButtonsPanel.Children.Add(button);

                        // In these labs a second, inline copy of the multi-process control is
                        // shown under the buttons with its product name hidden, and it is
                        // registered in the dictionary so processing can read its printer
                        // selection.
                        if (DiLandApp.Core.SystemSettings.IsDSLab)
                        {
                            DryLabOrderLineMultiProcessControl visibleMultiProcessControl = new DryLabOrderLineMultiProcessControl(orderLine);
                            visibleMultiProcessControl.ProductNameTextBlock.Visibility = Visibility.Collapsed;
                            visibleMultiProcessControl.PrintersPanel.Margin = new Thickness(0);
                            visibleMultiProcessControlPerOrderLine[orderLine] = visibleMultiProcessControl;
                            OrderLineVisibleMultiProcessControlsPanel.Children.Add(visibleMultiProcessControl);
                        }

                        // This copy sits in the panel that ShowMultiProcess reveals, and
                        // ProcessAndHideMultiProcess processes it.
                        DryLabOrderLineMultiProcessControl multiProcessControl = new DryLabOrderLineMultiProcessControl(orderLine);
                        OrderLineMultiProcessControlsPanel.Children.Add(multiProcessControl);
                    }
                    else if (orderLine.Description.HasContent())
                    {
                        // The local copy is what the click handler below captures.
                        OrderLine itemLine = orderLine;
                        Button button = new Button
                        {
                            Content = new DryLabOrderLineButton(),
                            DataContext = itemLine,
                            Foreground = Brushes.White
                        };
                        button.Click += delegate
                        {
                            // After confirmation the item line is marked processed and committed
                            // at once, with no printer or queue involvement.
                            this.ShowConfirmation(
                                "S_Texts_ProcessItemProductConfirmation",
                                () =>
                                {
                                    itemLine.ItemProductProcessed = true;
                                    viewManager.UnitOfWork.CommitChanges();
                                    order.RefreshDryLabStatus(true);
                                });
                        };
                        OrderLineButtonsPanel.Children.Add(button);
                    }
                }
            }
        }

        private void WhenOrderLineButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            OrderLine orderLine = (OrderLine)button.DataContext;
            bool saveAndWakeUp = false;
            // The action depends on the line's dry-lab status: paused lines are resumed,
            // processing lines are suspended, and any other status starts processing. The commit
            // and wake-up at the end run only when saveAndWakeUp was set.
            switch (orderLine.DryLabStatus)
            {
                case DryLabStatus.Paused:
                    // Lines whose profile processes as pending go back to pending status before
                    // they resume.
                    if (orderLine.OutputProfileChannel.OutputProfile.ProcessAsPending)
                    {
                        orderLine.Status = OrderLineStatus.Pending;
                    }

                    PrinterQueue.Instance.ChangeOrderLinePrinterQueueStatus(OrderLinePrinterQueueStatus.Waiting, orderLine);
                    orderLine.IsPaused = false;
                    orderLine.ResumeNonReallyPrintedPages();
                    saveAndWakeUp = true;
                    break;
                case DryLabStatus.Processing:
                    // The flag is set inside the waited action, so a line that cannot be suspended
                    // causes no commit. A line whose suspend call fails is still committed, but it
                    // is neither paused nor moved in the queue.
                    if (orderLine.CanSuspendProcessing())
                    {
                        OnDisplayWait(
                            () =>
                            {
                                if (orderLine.OutputProfileChannel.OutputProfile.SuspendProcessingOrderLine(orderLine))
                                {
                                    PrinterQueue.Instance.ChangeOrderLinePrinterQueueStatus(OrderLinePrinterQueueStatus.Paused, orderLine);
                                    orderLine.IsPaused = true;
                                }
                                saveAndWakeUp = true;
                            });
                    }
                    break;
                default:
                    // Profiles that process as pending skip the printability, border and
                    // printer-selection checks entirely.
                    if (orderLine.OutputProfileChannel.OutputProfile.ProcessAsPending)
                    {
                        orderLine.Process();
                        saveAndWakeUp = true;
                    }
                    else
                        if (orderLine.OutputProfileChannel.CanPrint(orderLine))
                    {
                        if (orderLine.OutputProfileChannel.PrintsWithWhiteBordersOnAnotherChannel)
                        {
                            if (!DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Views_DryLab_SomeLinesWithWhiteBorders")))
                            {
                                // Declining returns before anything is changed or committed.
                                return;
                            }
                        }

                        // When the inline control has printers selected, that control takes over
                        // the processing and this handler returns without its own commit or
                        // wake-up.
                        if (visibleMultiProcessControlPerOrderLine.ContainsKey(orderLine))
                        {
                            DryLabOrderLineMultiProcessControl control = visibleMultiProcessControlPerOrderLine[orderLine];
                            if (control.AnyPrinterIsSelected())
                            {
                                control.ProcessAndClearToggles();
                                return;
                            }
                        }


                        // Default path: the line is reloaded and its cache cleared, stats are
                        // registered for it on the order, it is processed, and the order's
                        // envelopes are reloaded to reflect the processing.
                        orderLine.Reload();
                        orderLine.ClearCache();
                        orderLine.Order.RegisterStats(orderLine.Oid);
                        orderLine.Process();
                        orderLine.Order.Envelopes.Reload();

                        saveAndWakeUp = true;
                    }
                    else
                    {
                        ViewUtils.ShowMessage(this, "S_Views_DryLab_EditOrder_CannotProcessOrderLine", MessageBoxButton.OK, result => { });
                    }

                    break;
            }

            // Saves in the view's unit of work, then refreshes status and printer panels and wakes
            // both background workers, as ProcessOrder does.
            if (saveAndWakeUp)
            {
                viewManager.UnitOfWork.CommitChanges();
                order.RefreshDryLabStatus(true);
                visibleMultiProcessControlPerOrderLine.Values.ForEach(x => x.UpdatePrintersPanelStatus());
                DiLandApp.Core.Server.WakeUpOrderProcessor();
                PrinterQueue.Instance.WakeUp();
            }
        }
    }
}
