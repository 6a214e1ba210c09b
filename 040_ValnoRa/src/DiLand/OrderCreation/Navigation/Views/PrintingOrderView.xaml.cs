/*
 * Shows the printing progress of an order and moves to the next view when printing ends, fails or
 * stalls. OnLoaded builds one description, progress bar and counter per printable order line, then
 * starts three loops: a one-second DispatcherTimer that runs UpdateProgress, a scheduled
 * one-second job that runs UpdateProgressThread, and a 100 ms timer that redraws the countdown.
 * UpdateProgressThread writes the printer-issue flag, the expected remaining time and the
 * countdown start, which UpdateProgress and the countdown timer read. UpdateProgress in turn asks
 * for a new estimate through refreshPrintingStartingTime. OnUnloaded stops all loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;
using ValnoRa.Base.Logging;
using DomainHelper = ValnoRa.DiLand.Library.Domain.DomainHelper;
using System.Threading.Tasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class PrintingOrderView : OrderViewBase
    {
        /// <summary>
        /// Set only by the boolean constructor, so a view built with the parameterless constructor
        /// never shows the cancel button.
        /// </summary>
        private readonly bool canCancelOrder;
        private readonly DispatcherTimer removePhotosTextBlockTimer = new DispatcherTimer();
        /// <summary>
        /// Redraws the countdown every 100 ms from the estimate and start time kept by
        /// UpdateProgressThread.
        /// </summary>
        private readonly DispatcherTimer remainingTimeTimer;
        private readonly JobScheduler scheduler = new JobScheduler();
        /// <summary>
        /// Counter text blocks under each bar, tagged with the same line Oid as their bar so
        /// UpdateProgress can pair them.
        /// </summary>
        private List<TextBlock> descriptions = new List<TextBlock>();
        /// <summary>
        /// Estimated printing duration measured from printingStartingTime, with an 8-second margin
        /// included.
        /// </summary>
        private TimeSpan expectedRemainingTime = TimeSpan.Zero;
        /// <summary>
        /// Time of the last observed change in printed pages; the stall timeout is measured from
        /// it.
        /// </summary>
        private DateTime lastPrintDoneDateTime;
        /// <summary>
        /// Limits how often progress can ask for a new estimate, to once every 20 seconds.
        /// </summary>
        private DateTime lastRefreshPrintingStartingTime = DateTime.Now;
        /// <summary>
        /// Only the keys are used: the Oids of the lines shown, which UpdateProgressThread reloads.
        /// The values stay 0.
        /// </summary>
        private Dictionary<int, int> lineKeys = new Dictionary<int, int>();
        private ProgressBar orderProgressBar;
        private Panel panel;
        /// <summary>
        /// MinValue means no estimate yet; the countdown stays hidden, and the next scheduled job
        /// computes one.
        /// </summary>
        private DateTime printingStartingTime = DateTime.MinValue;
        private List<ProgressBar> progressBars = new List<ProgressBar>();
        private ItemsControl printersControl;
        private bool refreshPrintingStartingTime;
        private TextBlock remainingTimeTextBlock;
        private TextBlock removePhotosTextBlock;
        /// <summary>
        /// Starts at int.MinValue so the first UpdateProgress always takes the reset branch and
        /// records a baseline.
        /// </summary>
        private int totalDonePrints = int.MinValue;
        /// <summary>
        /// Written by UpdateProgressThread and read by UpdateProgress on its next tick.
        /// </summary>
        private bool thereAreIssuesOnPrintingPrinters;
        /// <summary>
        /// Drives UpdateProgress; it is stopped whenever a final outcome or a popup is pending, and
        /// restarted by the popup's retry choices.
        /// </summary>
        private DispatcherTimer timer;

        static PrintingOrderView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrintingOrderView), new FrameworkPropertyMetadata(typeof(PrintingOrderView)));
        }

        public PrintingOrderView()
            : base(null)
        {
            timer = new DispatcherTimer();
            timer.Tick += WhenTimerTick;
            timer.Interval = TimeSpan.FromSeconds(1);
            remainingTimeTimer = new DispatcherTimer();
            // Subtracts the time elapsed since the estimate was taken. Example: estimate 2:08
            // taken 30.4 s ago gives 97.6 s, truncated to 97 and shown as 00:01:37. Negative
            // results show as zero.
            remainingTimeTimer.Tick += delegate
            {
                if (remainingTimeTextBlock != null)
                {
                    if (printingStartingTime > DateTime.MinValue)
                    {
                        if (expectedRemainingTime > TimeSpan.Zero)
                        {
                            var thisExpectedRemainingTime = expectedRemainingTime - (DateTime.Now - printingStartingTime);

                            if (thisExpectedRemainingTime < TimeSpan.Zero)
                            {
                                thisExpectedRemainingTime = TimeSpan.Zero;
                            }

                            remainingTimeTextBlock.Text = TimeSpan.FromSeconds(Math.Truncate(thisExpectedRemainingTime.TotalSeconds)).ToString();
                            remainingTimeTextBlock.Visibility = Visibility.Visible;
                        }
                    }
                }
            };
            remainingTimeTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        public PrintingOrderView(bool canCancelOrder)
            : this()
        {
            this.canCancelOrder = canCancelOrder;
        }

        /// <summary>
        /// Visible only when kiosk mode is enabled.
        /// </summary>
        public Visibility BeginNewOrderVisibility
        {
            get
            {
                var settings = DiLandApp.Core.Settings;
                if (settings.KioskMode == KioskMode.Enabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CancelOrderVisibility
        {
            get
            {
                if (canCancelOrder)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks up the template parts. OnLoaded relies on PART_Panel being found here, since it
        /// clears and fills that panel without a null check.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Logger.Info("OnApplyTemplate");

            base.OnApplyTemplate();

            panel = (Panel)GetTemplateChild("PART_Panel");
            printersControl = (ItemsControl)GetTemplateChild("PART_PrintersControl");

            if (printersControl != null)
            {
                printersControl.Visibility = Visibility.Collapsed;

                // The printer list is shown only for these system setting flags and stays
                // collapsed otherwise.
                if (DiLandApp.Core.SystemSettings.IsQualanex
                    || DiLandApp.Core.SystemSettings.IsSLPro
                    || DiLandApp.Core.SystemSettings.IsSLServer)
                {
                    printersControl.Visibility = Visibility.Visible;
                    var printers = PrinterQueuePrinterRegistry.Instance.Printers;
                    // Clearing ItemsSource first makes the control rebuild its items even when the
                    // registry returns the same collection instance.
                    printersControl.ItemsSource = null;
                    printersControl.ItemsSource = printers;
                }
            }

            removePhotosTextBlock = (TextBlock)GetTemplateChild("PART_RemovePhotosTextBlock");
            remainingTimeTextBlock = (TextBlock)GetTemplateChild("PART_RemainingTimeTextBlock");
        }

        /// <summary>
        /// Rebuilds the progress display from the database each time the view loads, then starts
        /// the timers and the scheduled job. An initial UpdateProgress runs before the first tick,
        /// so the bars show their state immediately.
        /// </summary>
        protected override void OnLoaded()
        {
            Logger.Info("OnLoaded");

            base.OnLoaded();

            if (ViewState == null)
            {
                Logger.Error("ViewState == null => esce");
                return;
            }

            panel.Children.Clear();
            progressBars.Clear();
            descriptions.Clear();

            var displayOrderPrintingViewWithCountdownOnly = DiLandApp.Core.SystemSettings.DisplayOrderPrintingViewWithCountdownOnly;

            // Single bar for the whole order. It stays collapsed unless count-only mode is on and
            // at least one line was added.
            orderProgressBar = new ProgressBar { Height = 16, Width = 650, Margin = (Thickness)FindResource("BottomMargin"), Visibility = Visibility.Collapsed };

            using (var uow = new UnitOfWork())
            {
                var order = uow.GetObjectByKey<Order>(ViewState.Order.Oid);

                // Only lines that support printing progress get a bar, in their Position order.
                var lines = order.Lines.Where(x => x.SupportsPrintingProgress).OrderBy(x => x.Position).ToList();

                foreach (var orderLine in lines)
                {
                    // Each line is reloaded in its own session so that its summary and the
                    // settings come from fresh data.
                    using (var session = new Session())
                    {
                        var settings = Settings.GetSettings(session);

                        var line = session.GetObjectByKey<OrderLine>(orderLine.Oid);

                        // Payment change lines get no bar.
                        if (line.SpecialType == OrderLineSpecialType.PaymentChange)
                        {
                            continue;
                        }

                        var description = line.GetSingleOrderLineSummary(ViewState.Language).Description;

                        if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct
                            && orderLine.Product != null)
                        {
                            description = orderLine.Product.IxvonoCategory + " " + description;
                        }

                        // Replaces the ticket product's name inside the description with a
                        // localized text; a null description is turned into an empty string just
                        // after.
                        if (settings.TicketProduct != null && description != null)
                        {
                            description = description.Replace(settings.TicketProduct.Name, LocManager.GetString("S_Texts_TicketProduct"));
                        }

                        if (description == null)
                        {
                            description = string.Empty;
                        }

                        var textBlock = new TextBlock
                        {
                            Style = (Style)FindResource("ViewWorkingMessageStyle"),
                            FontSize = 26,
                            Text = description.Trim(),
                            Margin = (Thickness)FindResource("BottomMargin")
                        };

                        // The Oid in Tag is how UpdateProgress reloads the line for this bar, and
                        // how it finds the matching counter text block.
                        var progressBar = new ProgressBar { Height = 16, Width = 650, Margin = (Thickness)FindResource("BottomMargin"), Tag = line.Oid };

                        var progressBarTextBlock = new TextBlock
                        {
                            Style = (Style)FindResource("ViewWorkingMessageStyle"),
                            FontSize = 20,
                            Text = string.Empty,
                            Margin = new Thickness(0, 0, 0, 24),
                            Tag = line.Oid
                        };

                        descriptions.Add(progressBarTextBlock);
                        progressBars.Add(progressBar);

                        lineKeys[orderLine.Oid] = 0;

                        var sp = new StackPanel();
                        sp.Tag = orderLine.Oid.ToString();
                        sp.Children.Add(textBlock);
                        sp.Children.Add(progressBar);
                        sp.Children.Add(progressBarTextBlock);

                        panel.Children.Add(sp);

                        // In count-only mode each line's block is collapsed but still updated, and
                        // the order bar sums them.
                        if (displayOrderPrintingViewWithCountdownOnly)
                        {
                            sp.Visibility = Visibility.Collapsed;
                            orderProgressBar.Visibility = Visibility.Visible;
                        }
                    }
                }

                panel.Children.Add(orderProgressBar);
            }

            // The remove-photos text blinks once a second only when SupportsLanleDor is set.
            if (removePhotosTextBlock != null && DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                removePhotosTextBlock.Visibility = Visibility.Visible;
                removePhotosTextBlockTimer.Tick += WhenRemovePhotosTextBlockTimerTick;
                removePhotosTextBlockTimer.Interval = TimeSpan.FromSeconds(1);
                removePhotosTextBlockTimer.Start();
            }

            timer.Start();
            remainingTimeTimer.Start();

            // The stall timeout starts counting from the moment the view loads.
            lastPrintDoneDateTime = DateTime.Now;

            UpdateProgress();

            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(UpdateProgressThread));
        }

        /// <summary>
        /// Stops the scheduled job and all three timers so that nothing keeps polling or navigating
        /// once the view is gone.
        /// </summary>
        protected override void OnUnloaded()
        {
            scheduler.Stop();
            timer.Stop();
            remainingTimeTimer.Stop();
            removePhotosTextBlockTimer.Stop();

            base.OnUnloaded();
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("CreateNewOrder", CreateNewOrder);
            r.Register("CancelOrder", CancelOrder);
        }

        private void CancelOrder()
        {
            // Runs the cancellation only after the user confirms.
            ViewUtils.ShowConfirmation(this, "S_Messages_CancelOrder", () =>
            {
                ViewState.Order.CancelAllPrinterQueueDocuments(Order.CancelAllPrinterQueueDocumentsMode.CancelIfPaymentWasned);
                ViewNavigator.ActivateNextView();
            });
        }

        private void CreateNewOrder()
        {
            ViewNavigator.ActivateNextView();
        }

        /// <summary>
        /// Forces every CircularProgressBar directly inside the panel back to fully opaque and
        /// visible on each update.
        /// </summary>
        private void RefreshCircularProgressBars()
        {
            foreach (var circularProgressBar in panel.Children.OfType<CircularProgressBar>())
            {
                circularProgressBar.Opacity = 1;
                circularProgressBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs on the UI thread, from OnLoaded and from each timer tick. It reads page states,
        /// updates the bars, then takes the first matching outcome: all done, printer issues, stall
        /// timeout, or progress seen that resets the timeout. Each of the first three outcomes
        /// stops the timer and returns.
        /// </summary>
        private void UpdateProgress()
        {
            RefreshCircularProgressBars();

            var session = new Session();
            var thisDonePrints = 0;
            var allPrintsDone = true;

            // With no bars there is nothing to count per line, so completion is decided from the
            // order's printable lines directly. With no such lines, All returns true and the view
            // advances.
            if (progressBars.Count == 0)
            {
                //Finché non capisco perché mi vengono tutte le righe dell'ordine dalla navigation, controllo la
                //lista delle righe in base allle progress bar. Visto è corretta solo a partire da questa schermata.
                using (var uow = new UnitOfWork())
                {
                    var order = uow.GetObjectByKey<Order>(ViewState.Order.Oid);

                    if (!order.Lines.Where(x => x.SupportsPrintingProgress).All(x => x.GetPrinterQueueDocumentPagesOfThisOrderLine().All(y => y.IsReallyPrinted)))
                    {
                        allPrintsDone = false;
                    }
                }
            }

            // Printed or counted pages per line, used for the refund computed on timeout.
            var dic = new Dictionary<OrderLine, int>();

            Logger.Info("-- UpdateProgress ------------------------------");

            var lines = new List<OrderLine>();

            foreach (var progressBar in progressBars)
            {
                var MaxValue = 0;
                var Value = 0;

                var lineKey = (int)progressBar.Tag;
                var line = session.GetObjectByKey<OrderLine>(lineKey);
                lines.Add(line);

                var pages = line.GetPrinterQueueDocumentPagesOfThisOrderLine();
                MaxValue = pages.Count();

                // A paused line counts as complete. Example: 10 pages with 4 printed gives 4/10
                // and blocks completion, but if the line is paused it gives 10/10.
                if (line.IsPaused == false && !pages.All(x => x.IsReallyPrinted))
                {
                    Value = pages.Count(x => x.IsReallyPrinted);
                    allPrintsDone = false;
                }
                else
                {
                    Value = MaxValue;
                }

                if (!dic.ContainsKey(line))
                {
                    dic.Add(line, 0);
                }

                dic[line] += Value;

                progressBar.Maximum = MaxValue;
                progressBar.Value = Value;

                thisDonePrints += Value;

                Logger.Info("ProgressBar", LogParams.Add("Product", line.Product.Name).And("Value", Value).And("Max", MaxValue));

                // The counter text is left unchanged for lines with no pages, so it never shows 0
                // / 0.
                var textBlock = descriptions.FirstOrDefault(x => (int)x.Tag == lineKey);

                if (textBlock != null)
                {
                    if (MaxValue > 0)
                    {
                        textBlock.Text = Value + " / " + MaxValue;
                    }
                }
            }

            // The order bar's maximum and value are the sums of the line bars, so it matches them
            // in count-only mode.
            orderProgressBar.Maximum = progressBars.Sum(x => x.Maximum);
            orderProgressBar.Value = progressBars.Sum(x => x.Value);

            #region Controllo timeout

            //Le righe aggiornate servono poi per mandare all'esterno (plugin fly-kiosk, etc.) il dettaglio del
            //numero di stampe effettivamente eseguite (EffectiveQuantity) e il relativo costo (EffectivePrice).
            //Nota: PER ORA ho solo pensato a farlo con 1 documento per riga...

            if (allPrintsDone)
            {
                Logger.Info("All prints done");

                // Stops polling first so later ticks cannot navigate a second time.
                timer.Stop();

                foreach (var progressBar in progressBars)
                {
                    progressBar.Value = progressBar.Maximum;
                }

                // Waits one second off the UI thread, so the full bars stay visible, then
                // navigates. The continuation is put on the captured UI context so that
                // ActivateNextView runs on the dispatcher.
                var t = Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                });
                t.ContinueWith(parent =>
                {
                    ViewNavigator.ActivateNextView();
                }, TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }

            // The flag comes from the last scheduled UpdateProgressThread run, so it can lag by up
            // to a second.
            if (thereAreIssuesOnPrintingPrinters)
            {
                timer.Stop();

                var message = string.Empty;

                // The message stays empty unless the standard message is chosen, or a custom
                // message is chosen and has content.
                if (DiLandApp.Core.Settings.IssuesOnPrintingPrintersBehavior == IssuesOnPrintingPrintersBehavior.DisplayStandardMessage)
                {
                    message = "S_Views_IssuesOnConnectedPrinters_SingleMessage_Error";
                }
                else
                {
                    if (DiLandApp.Core.Settings.IssuesOnPrintingPrintersBehavior == IssuesOnPrintingPrintersBehavior.DisplayCustomMessage
                        && DiLandApp.Core.Settings.IssuesOnPrintingPrintersBehaviorCustomMessage.HasContent())
                    {
                        message = DiLandApp.Core.Settings.IssuesOnPrintingPrintersBehaviorCustomMessage;
                    }
                }

                var c = new OrderCreation.Controls.PrintingOrderViewErrorControl(message);

                ViewUtils.OpenPopup(this, c, result =>
                {
                    // Clearing the start time makes the next scheduled job compute a fresh
                    // estimate whatever the user chooses.
                    printingStartingTime = DateTime.MinValue;

                    var choice = (PrintingOrderViewErrorControlResult)result;

                    if (choice == PrintingOrderViewErrorControlResult.CancelOrder)
                    {
                        ViewState.Order.CancelAllPrinterQueueDocuments(Order.CancelAllPrinterQueueDocumentsMode.CancelIfPaymentWasned);
                        ViewNavigator.ActivateNextView();
                    }
                    else if (choice == PrintingOrderViewErrorControlResult.SkipProducts)
                    {
                        ViewState.Order.CancelAllPrinterQueueDocuments(Order.CancelAllPrinterQueueDocumentsMode.PrintedDocumentsOnly);
                        lastPrintDoneDateTime = DateTime.Now;
                        timer.Start();
                    }
                    else
                    {
                        // Any other result resumes polling with a fresh stall timeout, without
                        // cancelling anything.
                        lastPrintDoneDateTime = DateTime.Now;
                        timer.Start();
                    }
                });

                return;
            }

            // No page change for 10 minutes, or for 5 minutes when SupportsLanleDor is set, counts
            // as a stall.
            var timeout = TimeSpan.FromMinutes(10);

            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                timeout = TimeSpan.FromMinutes(5);
            }

            var expired = DateTime.Now - lastPrintDoneDateTime > timeout;

            if (expired)
            {
                timer.Stop();

                // The message box also gets a 30-second span. Its callback records what was
                // actually printed and sets the refund before navigating.
                ViewUtils.ShowMessage(this, "S_Views_PrintingOrder_Error", MessageBoxButton.OK, result =>
                {
                    Logger.Error("## Timeout error ##");

                    // The refund starts from the full summary price, and the cost of each printed
                    // page is subtracted from it.
                    var os = OrderSummaryHelper.GetOrderSummary(ViewState, false);

                    decimal newTotalPrice = os.Price;

                    // Lines are matched to summary lines by CurrentOrderLineGuid. Each printed
                    // count is priced at the line's unit price. Example: price 30 for 10 pages
                    // with 4 printed gives 12, so a total of 50 leaves a refund of 38.
                    foreach (OrderLine line in dic.Keys)
                    {
                        foreach (var l in os.Lines)
                        {
                            if (l.CurrentOrderLineGuid == line.CurrentOrderLineGuid)
                            {
                                var thisQuantity = dic[line];
                                var thisPrice = (l.Price / l.Quantity) * thisQuantity;

                                newTotalPrice -= thisPrice;

                                // Each line's effective quantity and price are saved in a separate
                                // unit of work, committed immediately.
                                using (var uow = new UnitOfWork())
                                {
                                    var bLine = uow.GetObjectByKey<OrderLine>(line.Oid);

                                    if (bLine != null)
                                    {
                                        bLine.EffectiveQuantity = thisQuantity;
                                        bLine.EffectivePrice = thisPrice;

                                        Logger.Error(
                                            "Timeout error line",
                                            LogParams.Add("Product", bLine.Product.Name)
                                                     .And("EffectiveQuantity", thisQuantity)
                                                     .And("EffectivePrice", thisPrice)
                                        );

                                        uow.CommitChanges();
                                    }
                                }

                                break;
                            }
                        }
                    }

                    // The refund is capped at the order's price.
                    if (newTotalPrice > os.Price)
                    {
                        newTotalPrice = os.Price;
                    }

                    ViewNavigator.ViewState.AmountToRefund = newTotalPrice;
                    ViewNavigator.ViewState.Order.RefundAmount = newTotalPrice;

                    ViewNavigator.ActivateNextView();
                },
                new TimeSpan(0, 0, 30));
                return;
            }

            #endregion

            // Any change in the printed count, or the first call, restarts the stall timeout.
            // Example: 3 printed pages becoming 5 moves lastPrintDoneDateTime to now.
            if (totalDonePrints < 0 || totalDonePrints != thisDonePrints)
            {
                Logger.Info("Reset timeout", LogParams.Add("TotalDonePrints", totalDonePrints).And("ThisSessionDonePrints", thisDonePrints).And("LastPrintDoneDateTime", lastPrintDoneDateTime));

                totalDonePrints = thisDonePrints;
                lastPrintDoneDateTime = DateTime.Now;

                // Asks UpdateProgressThread for a new estimate, but only when more than 20 seconds
                // have passed since the last request, so the countdown does not jump on every
                // printed page.
                if ((DateTime.Now - lastRefreshPrintingStartingTime).TotalSeconds > 20)
                {
                    refreshPrintingStartingTime = true;
                    lastRefreshPrintingStartingTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Runs every second through the scheduler. It refreshes the printer-issue flag and, when
        /// no estimate exists or one was requested, recomputes the remaining time from the
        /// unprinted pages.
        /// </summary>
        private void UpdateProgressThread()
        {
            thereAreIssuesOnPrintingPrinters = DomainHelper.ThereAreIssuesOnPrintingPrinters();

            using (var session = new Session())
            {
                var lines = new List<OrderLine>();

                // Reloads every line registered in OnLoaded into a fresh session so that page
                // states are current.
                foreach (var lineKey in lineKeys.Keys)
                {
                    var line = session.GetObjectByKey<OrderLine>(lineKey);
                    lines.Add(line);
                }

                if (printingStartingTime == DateTime.MinValue || refreshPrintingStartingTime)
                {
                    var maxExpectedRemainingTime = TimeSpan.Zero;

                    // Documents are grouped by SerialNumber and each group's unprinted printing
                    // time is summed. The largest group sets the estimate, not the total of all
                    // groups. Example: groups of 40 s and 75 s give 75 s, plus 8 s, so 83 s.
                    foreach (var groupedDocument in lines.SelectMany(x => x.PrinterQueueDocuments).GroupBy(x => x.SerialNumber))
                    {
                        var pages = groupedDocument.SelectMany(x => x.Pages);

                        var thisExpectedRemainingTime = TimeSpan.FromSeconds(pages.Where(x => !x.IsReallyPrinted).Sum(x => x.PrintingTime));

                        Logger.Info("ThisExpectedRemainingTime", LogParams.Add("SerialNumber", groupedDocument.Key).And("Value", thisExpectedRemainingTime));

                        maxExpectedRemainingTime = thisExpectedRemainingTime > maxExpectedRemainingTime ? thisExpectedRemainingTime : maxExpectedRemainingTime;
                    }

                    expectedRemainingTime = maxExpectedRemainingTime.Add(TimeSpan.FromSeconds(8));
                    // The countdown measures elapsed time from this moment, and clearing the flag
                    // keeps the estimate until a new request is made.
                    printingStartingTime = DateTime.Now;
                    refreshPrintingStartingTime = false;

                    Logger.Info("ExpectedRemainingTime", LogParams.Add("Value", expectedRemainingTime));
                }
            }
        }

        private void WhenRemovePhotosTextBlockTimerTick(object sender, EventArgs e)
        {
            // Switches between Visible and Hidden, so the text blinks while keeping its layout
            // space.
            removePhotosTextBlock.Visibility = removePhotosTextBlock.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Each one-second tick re-reads page states from the database through UpdateProgress.
        /// </summary>
        private void WhenTimerTick(object sender, EventArgs e)
        {
            UpdateProgress();
        }
    }
}
