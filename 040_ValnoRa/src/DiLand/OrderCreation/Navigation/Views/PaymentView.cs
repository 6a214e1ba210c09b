/*
 * Runs the payment screen of an order: it builds rows of accepted coins, notes and cards from the
 * LanleDor configuration, tracks the amounts paid, and moves navigation on when payment ends.
 * OnApplyTemplate picks up the template parts and fills the rows, registering one "not available"
 * overlay per payment type in paymentElements. OnLoaded then subscribes to the PaymentSystem
 * events and starts the timers, and OnUnloaded reverses all of that. While no money has been
 * inserted, a 2-second poll shows or hides the overlays, opens or closes the payment system when
 * availability changes, and can start the out-of-order task. The first insertion clears
 * hasToRefreshPaymentTypes and stops the poll for good; paymentDone lets only one completion or
 * decline path navigate onward.
 */
#region [ Using Directives ]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp.Navigation;
using static ValnoRa.Base.WindowsUtils;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using LanleDor;
#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class PaymentView : OrderViewBase, IConfirmable, ICancellable
    {
        #region [ Class Members ]

	    /// <summary>
	    /// Guards hasToRefreshPaymentTypes. WhenMoneyInserted writes it before it marshals to the
	    /// dispatcher, and RefreshPaymentTypes reads it twice per poll.
	    /// </summary>
	    private readonly object hasToRefreshPaymentTypesSyncObject = new object();

	    /// <summary>
	    /// Polls the enabled payment types every 2 seconds. It starts in OnLoaded and stops on
	    /// unload or at the first money insertion.
	    /// </summary>
	    private readonly DispatcherTimer lanleDorRefreshPaymentTypesTimer = 
            new DispatcherTimer();

        /// <summary>
        /// Maps a payment type to the "service not available" overlay drawn over its row. Only
        /// types that got a row (at least one selected money entry) are present. This map is also
        /// the lock object shared by the poll tick and the money-inserted handler.
        /// </summary>
        private readonly IDictionary<EPaymentType, FrameworkElement> paymentElements = 
            new Dictionary<EPaymentType, FrameworkElement>();

	    /// <summary>
	    /// Guards supportsCashback, which RefreshPaymentTypes writes and UpdatePaymentMessage reads
	    /// on every blink tick.
	    /// </summary>
	    private readonly object supportsCashbackSyncObject = new object();

	    /// <summary>
	    /// Starts true and is only ever set to false, by WhenMoneyInserted. After that, every later
	    /// RefreshPaymentTypes call returns at its first check.
	    /// </summary>
	    private bool hasToRefreshPaymentTypes = true;

	    /// <summary>
	    /// One-shot 5-second timer that hides the initial instruction; its tick handler stops it.
	    /// </summary>
	    private DispatcherTimer initialMessageTimer = new DispatcherTimer();

        /// <summary>
        /// Starting at MinValue means a first poll that finds no usable payment type already counts
        /// as past the one-minute limit. MinValue &lt; Now - 1 minute, so the out-of-order task
        /// starts at once.
        /// </summary>
        private DateTime lastTimeWhenOnePaymentWasOK = DateTime.MinValue;

	    /// <summary>
	    /// Starting at true means a first poll that finds a usable type does not call Open. Only a
	    /// change of state opens or closes the payment system.
	    /// </summary>
	    private bool onePaymentWasOK = true;

	    /// <summary>
	    /// Toggles the cashback message every 500 ms, which makes it blink.
	    /// </summary>
	    private DispatcherTimer paymentMessageBlinkTimer = new DispatcherTimer();

        private Border initialMessageContainer;
        
        private Label initialMessageLabel;

	    /// <summary>
	    /// Set in OnApplyTemplate only when the LanleDor reports no cashback. OnLoaded displays it
	    /// when it has content.
	    /// </summary>
	    private string initialMessageToDisplay;

	    private Panel kisAcceptedPaymentsPanel;

        /// <summary>
        /// Set by the first completion, or by declining a retry after a failure. Any later event of
        /// either kind is ignored, so navigation happens once.
        /// </summary>
        private bool paymentDone;

        private TextBlock paymentMessageTextBlock;

        private CheckBox printTicketOnChannelSelector;

        /// <summary>
        /// True when coins or notes were enabled at the last poll that got past both flag checks;
        /// cards alone do not count.
        /// </summary>
        private bool supportsCashback;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Only wires the tick handlers and intervals; no timer runs until OnLoaded.
        /// </summary>
        public PaymentView() : base (null)
        {
            this.paymentMessageBlinkTimer.Tick += this.WhenPaymentMessageBlinkTimerTick;
            this.paymentMessageBlinkTimer.Interval = TimeSpan.FromMilliseconds(500);

            this.initialMessageTimer.Tick += this.WhenInitialMessageTimerTick;
            this.initialMessageTimer.Interval = TimeSpan.FromSeconds(5);

            this.lanleDorRefreshPaymentTypesTimer.Tick += 
                this.WhenLanleDorRefreshPaymentTypesTimerTick;

            this.lanleDorRefreshPaymentTypesTimer.Interval = TimeSpan.FromSeconds(2);
        }

        #endregion

        #region [ Static Methods ]

        /// <summary>
        /// Points the default style key at this type, so the theme style for PaymentView supplies
        /// the PART_ template children that OnApplyTemplate looks up.
        /// </summary>
        static PaymentView ()
        {
            FrameworkElement.DefaultStyleKeyProperty
                .OverrideMetadata(
                    typeof (PaymentView),
                    new FrameworkPropertyMetadata(typeof (PaymentView)));
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Set only by UpdateStatus, which raises a change notification for each of the three after
        /// assigning them.
        /// </summary>
        public decimal PaidAmount { get; private set; }

        public decimal RemainingAmount { get; private set; }

        public decimal TotalAmount { get; private set; }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Suspends the shared payment system and always allows the cancel to go ahead.
        /// </summary>
        public bool Cancel ()
        {
            DiLandApp.Core.PaymentSystem.Suspend();

            return true;
        }

        /// <summary>
        /// Stores the ticket choice first, so it is kept even when confirmation is refused. It
        /// proceeds only with a LanleDor whose free payment is configured.
        /// </summary>
        public bool Confirm ()
        {
            this.DoConfirm();

            ILanleDor lanleDor = DiLandApp.Core.LanleDor;

            // A null LanleDor short-circuits to false, so the "payment not completed" message is
            // shown and confirmation is refused.
            bool isConfigurationOk = lanleDor != null && lanleDor.GetConfiguredFreePayment();

            if (isConfigurationOk)
            {
                this.ViewState.IsPaymentConfirmed = true;

                return true;
            }

            ViewUtils.ShowMessage(this, "S_Views_Payment_PaymentNotCompleted");

            return false;
        }

        /// <summary>
        /// Resolves the template parts and fills them from the LanleDor and the settings. It also
        /// decides which initial instruction OnLoaded will show.
        /// </summary>
        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate();

            this.initialMessageContainer = 
                this.GetTemplateChild("PART_InitialMessageContainer") as Border;

            this.initialMessageLabel =
                this.GetTemplateChild("PART_InitialMessageLabel") as Label;

            this.paymentMessageTextBlock = 
                this.GetTemplateChild("PART_PaymentMessage") as TextBlock;

            // Defaults to true, so without a LanleDor no initial instruction is set.
            bool isCashbackAvailable = true;

            // Set whenever CB is enabled, even if AddPaymentMethods adds no card row because no
            // card entry is selected.
            bool hasToAddCreditCardPaymenType = false;

            if (DiLandApp.Core.LanleDor != null)
            {
                // The text and colour set here are what UpdatePaymentMessage later blinks; the
                // not-available branch also clears isCashbackAvailable.
                if (DiLandApp.Core.LanleDor.IsCashbackAvailable())
                {
                    this.paymentMessageTextBlock.Text = LocManager.GetString("S_Views_Payment_CashbackIsAvailable");
                    this.paymentMessageTextBlock.Foreground = Brushes.Green;
                    this.paymentMessageTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    this.paymentMessageTextBlock.Text = LocManager.GetString("S_Views_Payment_CashbackIsNotAvailable");
                    this.paymentMessageTextBlock.Foreground = Brushes.Crimson;
                    this.paymentMessageTextBlock.Visibility = Visibility.Visible;

                    isCashbackAvailable = false;
                }
            }

            // The panel is optional. Without it no rows are built and paymentElements stays empty,
            // so every poll finds no usable type: Close is called on the first poll, and the
            // out-of-order task follows.
            this.kisAcceptedPaymentsPanel = 
                this.GetTemplateChild("PART_KisAcceptedPaymentsPanel") as Panel;

            if (this.kisAcceptedPaymentsPanel != null)
            {
                ILanleDor lanleDor = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor;

                if (lanleDor != null)
                {
                    string currency = lanleDor.GetConfiguredCurrency();
                    List<EPaymentType> kisEnabledPaymentTypes = lanleDor.GetPaymentTypes();

                    Logger.Info("GetPaymentTypes on OnApplyTemplate: " + String.Join(", ", kisEnabledPaymentTypes.Select(x => x.ToString())));

                    // Rows are added in the order coins, notes, card, and that is the order they
                    // appear in the panel.
                    if (kisEnabledPaymentTypes.Contains(EPaymentType.COINS))
                    {
                        this.AddPaymentMethods(EPaymentType.COINS, lanleDor.GetCoinsFromCurrency(currency));
                    }

                    if (kisEnabledPaymentTypes.Contains(EPaymentType.NOTES))
                    {
                        this.AddPaymentMethods(EPaymentType.NOTES, lanleDor.GetBankNotesFromCurrency(currency));
                    }

                    if (kisEnabledPaymentTypes.Contains(EPaymentType.CB))
                    {
                        this.AddPaymentMethods(EPaymentType.CB, lanleDor.GetCreditCardFromCurrency(currency));

                        hasToAddCreditCardPaymenType = true;
                    }
                }
            }

            // The VAT receipt instruction is filled only when the setting asks for it; otherwise
            // the template's own text is left as it is.
            TextBlock kisVatReceipt = this.GetTemplateChild("PART_KisVatReceipt") as TextBlock;

            if (kisVatReceipt != null)
            {
                AppSettings settings = DiLandApp.Core.Settings;

                if (settings.KisVatReceiptDisplayMessage)
                {
                    kisVatReceipt.Text = LocManager.GetString("S_KIS_InstructionsToReceiveTheVatReceipt", 
                        settings.KisVatReceiptCompanyName, 
                        settings.KisVatReceiptEmailAddress);
                }
            }

            this.printTicketOnChannelSelector = 
                this.GetTemplateChild("PART_PrintTicketOnChannelSelector") as CheckBox;

            if (this.printTicketOnChannelSelector != null)
            {
                // Shown only when the ticket product has a default output profile channel.
                // OnLoaded can still hide it.
                bool mustHaveVisible = Settings.GetSettings().TicketProduct.DefaultOutputProfileChannel != null;

                printTicketOnChannelSelector.Visibility = mustHaveVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            // For example, with no cashback and CB enabled, the instruction asks for the exact
            // amount or a credit card; without CB, it asks for the exact amount only.
            if (!isCashbackAvailable)
            {
                if (hasToAddCreditCardPaymenType)
                {
                    this.initialMessageToDisplay = 
                        LocManager.GetString("S_Views_Payment_YouHaveToInsertYourExactAmountOrCreditCard");
                }
                else
                {
                    this.initialMessageToDisplay = 
                        LocManager.GetString("S_Views_Payment_YouHaveToInsertYourExactAmount");
                }
            }
        }

        /// <summary>
        /// Subscribes to the payment events, then runs one status update, one poll and one blink
        /// step at once, so the screen is correct before the first timer tick. UpdatePaymentMessage
        /// must follow RefreshPaymentTypes because it reads the supportsCashback value the poll has
        /// just set.
        /// </summary>
        protected override void OnLoaded ()
        {
            base.OnLoaded();

            PaymentSystem paymentSystem = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem;

            paymentSystem.MoneyInserted += this.WhenMoneyInserted;
            paymentSystem.PaymentCompleted += this.WhenPaymentCompleted;
            paymentSystem.PaymentFailed += this.WhenPaymentFailed;

            this.UpdateStatus(paymentSystem);

            this.RefreshPaymentTypes();

            this.UpdatePaymentMessage();

            if (this.printTicketOnChannelSelector != null)
            {
                // The checkbox starts from the stored ticket choice; DoConfirm writes it back on
                // confirmation or completion.
                this.printTicketOnChannelSelector.IsChecked = this.ViewState.HasToCreateTicket;

                var usedOutputProfiles = this.ViewState.Order.GetUsedOutputProfiles();

                bool atLeastOneOutputProfileHasKisAlwaysPrintTicketOnChannel = usedOutputProfiles.Any(
                    x => x.DravezaAlwaysPrintTicketOnChannel);

                // Hidden keeps the checkbox's layout space, unlike the Collapsed used in
                // OnApplyTemplate.
                if (atLeastOneOutputProfileHasKisAlwaysPrintTicketOnChannel)
                {
                    this.printTicketOnChannelSelector.Visibility = Visibility.Hidden;
                }

                if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
                {
                    this.ApplyPrintTicketVisibilityByKisStatus();
                }
            }

            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor != null)
            {
                ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor.StatusChanged += WhenLanleDorStatusChanged;
            }

            this.lanleDorRefreshPaymentTypesTimer.Start();
            this.paymentMessageBlinkTimer.Start();

            // The instruction stays visible until the 5-second timer collapses its container.
            if (this.initialMessageLabel != null && this.initialMessageToDisplay.HasContent())
            {
                this.initialMessageLabel.Content = new TextBlock()
                    {
                        Text = this.initialMessageToDisplay,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center
                    };

                this.initialMessageContainer.Visibility = Visibility.Visible;
                this.initialMessageTimer.Start();
            }
        }

        /// <summary>
        /// Mirrors OnLoaded: unsubscribing here keeps payment and LanleDor events that fire after
        /// navigation from reaching this view, and it stops all three timers.
        /// </summary>
        protected override void OnUnloaded ()
        {
            base.OnUnloaded();

            PaymentSystem paymentSystem = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem;

            paymentSystem.MoneyInserted -= this.WhenMoneyInserted;
            paymentSystem.PaymentCompleted -= this.WhenPaymentCompleted;
            paymentSystem.PaymentFailed -= this.WhenPaymentFailed;

            this.paymentMessageBlinkTimer.Stop();

            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor != null)
            {
                ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor.StatusChanged -= WhenLanleDorStatusChanged;
            }

            this.lanleDorRefreshPaymentTypesTimer.Stop();
            this.initialMessageTimer.Stop();
        }

	    /// <summary>
	    /// Builds one row per payment type: a grid that stacks the money images and, on top, a
	    /// collapsed crimson "not available" text. That text is registered in paymentElements so
	    /// RefreshPaymentTypes can show it. No row is added when no entry is selected.
	    /// </summary>
	    private void AddPaymentMethods(EPaymentType paymentType, List<MoneyInfos> payments)
	    {
	        List<MoneyInfos> selectedPayments = payments.Where(x => x.IsSelected).ToList();

	        if (selectedPayments.Count > 0)
	        {
	            Grid layoutRoot = new Grid();

	            WrapPanel panel = new WrapPanel()
	                {
	                    HorizontalAlignment = HorizontalAlignment.Left
	                };

	            foreach (MoneyInfos moneyInfo in selectedPayments)
	            {
	                // Entries whose image file is missing are skipped, but the row and its overlay
	                // are still added when at least one entry was selected.
	                if (File.Exists(moneyInfo.ImagePath))
	                {
	                    Image image = new Image()
	                        {
	                            Height = 65,
	                            Source = ImagingUtils.GetBitmapImage(moneyInfo.ImagePath, true),
	                            Margin = new Thickness(8)
	                        };

	                    panel.Children.Add(image);
	                }
	            }

	            layoutRoot.Children.Add(panel);

	            TextBlock textBlock = new TextBlock()
	                {
	                    Text = LocManager.GetString("S_KIS_ServiceIsCurrentlyNotAvailable"),

	                    Background = new SolidColorBrush(Colors.White)
	                        {
	                            Opacity = 0.6
	                        },
	                    Foreground = Brushes.Crimson,

	                    FontSize = 28,
	                    Visibility = Visibility.Collapsed,

	                    HorizontalAlignment = HorizontalAlignment.Center,
	                    VerticalAlignment = VerticalAlignment.Center
	                };

                layoutRoot.Children.Add(textBlock);

                // Assigning by key means a second call for the same type replaces the registered
                // overlay, while both rows stay in the panel.
                this.paymentElements[paymentType] = textBlock;

                this.kisAcceptedPaymentsPanel.Children.Add(layoutRoot);
	        }
	    }

	    /// <summary>
	    /// Opens its own XPO session just for this lookup and disposes it at the end. The checkbox
	    /// is hidden when at least one Harrier output profile exists and every output profile used
	    /// by the order is a printer-driver profile.
	    /// </summary>
	    private void ApplyPrintTicketVisibilityByKisStatus()
        {
            using (var session = new DevExpress.Xpo.Session())
            {
                bool atLeastOneOutputProfileHarrierTypeExist = DomainHelper.GetOutputProfiles(session)
                                                                 .OfType<ValnoRa.DiLand.Library.Domain.OutputProfiles.Harrier.HarrierOutputProfile>().Any();
                if (atLeastOneOutputProfileHarrierTypeExist)
                {
                    // All returns true on an empty sequence, so an order that uses no output
                    // profile also hides the checkbox when a Harrier profile exists.
                    bool allUsedOutputProfilesAreTypeOfPrinterDriver = OrderSummaryHelper.GetOrderSummary(this.ViewState, false).GetUsedOutputProfiles().All(x => x is ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver.PrinterDriverOutputProfile);
                    if (allUsedOutputProfilesAreTypeOfPrinterDriver)
                    {
                        this.printTicketOnChannelSelector.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the checkbox state into the view state; an indeterminate (null) state is stored as
        /// false. Without the checkbox the stored choice is left as it is.
        /// </summary>
        private void DoConfirm ()
        {
            if (this.printTicketOnChannelSelector != null)
            {
                this.ViewState.HasToCreateTicket = this.printTicketOnChannelSelector.IsChecked ?? false;
            }
        }

        /// <summary>
        /// Runs on load and on each poll tick. The device is queried outside the flag lock, so
        /// money inserted during that query is caught by the second flag check before anything is
        /// changed.
        /// </summary>
        private void RefreshPaymentTypes ()
        {
            lock (this.hasToRefreshPaymentTypesSyncObject)
            {
                if (!this.hasToRefreshPaymentTypes)
                {
                    Logger.Info("RefreshPaymentTypes but !hasToRefreshPaymentTypes => return");

                    return;
                }
            }

            Logger.Info("RefreshPaymentTypes");

            ILanleDor lanleDor = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LanleDor;

            if (lanleDor != null)
            {
                PaymentSystem paymentSystem = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem;

                List<EPaymentType> enabledPaymentTypes = lanleDor.GetPaymentTypes();

                Logger.Info("GetPaymentTypes on RefreshPaymentTypes: " + String.Join(", ", enabledPaymentTypes.Select(x => x.ToString())));

                lock (this.supportsCashbackSyncObject)
                {
                    // Cashback needs coins or notes; a list with only CB leaves it false.
                    this.supportsCashback = false;

                    if (enabledPaymentTypes.Contains(EPaymentType.COINS))
                    {
                        this.supportsCashback = true;
                    }

                    if (enabledPaymentTypes.Contains(EPaymentType.NOTES))
                    {
                        this.supportsCashback = true;
                    }
                }
                
                bool oneOfAvailablePaymentsIsOK = false;

                lock (this.hasToRefreshPaymentTypesSyncObject)
                {
                    if (!this.hasToRefreshPaymentTypes)
                    {
                        return;
                    }
                }

                // A type is usable when the device still lists it. Its overlay is collapsed in
                // that case and shown otherwise.
                foreach (var element in this.paymentElements)
                {
                    bool paymentTypeIsOk = enabledPaymentTypes.Contains(element.Key);

                    oneOfAvailablePaymentsIsOK |= paymentTypeIsOk;

                    Logger.Info("Evaluating payment type",
                                LogParams
                                    .Add("PaymentType", element.Key)
                                    .And("IsOK", paymentTypeIsOk)
                                    .And("OnePaymentIsOK", oneOfAvailablePaymentsIsOK));

                    element.Value.Visibility = paymentTypeIsOk ? Visibility.Collapsed : Visibility.Visible;
                }

                // Acts only on a change. Becoming usable opens the payment system for the order's
                // price; becoming unusable closes it with the amount already paid.
                if (this.onePaymentWasOK != oneOfAvailablePaymentsIsOK)
                {
                    if (oneOfAvailablePaymentsIsOK)
                    {
                        Logger.Info("OnePaymentIsOK => Open Payment");

                        OrderViewState viewState = ViewNavigator.ViewState;

                        decimal price = OrderSummaryHelper.GetOrderSummary(viewState).Price;

                        ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem.Open(price);
                    }
                    else
                    {
                        Logger.Info("OnePaymentIsNOK => Close Payment");

                        paymentSystem.Close(paymentSystem.Paid);
                    }
                }

                this.onePaymentWasOK = oneOfAvailablePaymentsIsOK;

                // With no usable type, the out-of-order task starts when either the last usable
                // poll is over a minute old or some money has already been paid. For example, last
                // usable 30 seconds ago with nothing paid does nothing; 65 seconds ago it starts
                // the task.
                if (this.onePaymentWasOK)
                {
                    this.lastTimeWhenOnePaymentWasOK = DateTime.Now;
                }
                else
                {
                    bool goOutOfOrderTask = false;

                    if (this.lastTimeWhenOnePaymentWasOK < DateTime.Now.AddMinutes(-1))
                    {
                        Logger.Info("OnePaymentIsNOK after timeout");

                        goOutOfOrderTask = true;
                    }

                    if (paymentSystem.Paid > 0)
                    {
                        Logger.Info("OnePaymentIsNOK with partial payment",
                                    LogParams.Add("Paid", paymentSystem.Paid));

                        goOutOfOrderTask = true;
                    }

                    if (goOutOfOrderTask)
                    {
                        Logger.Info("Go Out of Order");

                        ViewNavigator.StartTask(new GoOutOfOrderViewTask(), false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the message while cashback is unsupported; otherwise it flips between Visible and
        /// Hidden on each call. With empty text, the visibility is left as it is.
        /// </summary>
        private void UpdatePaymentMessage ()
        {
            lock (this.supportsCashbackSyncObject)
            {
                if (!this.supportsCashback)
                {
                    this.paymentMessageTextBlock.Visibility = Visibility.Hidden;

                    return;
                }
            }

            if (this.paymentMessageTextBlock != null && this.paymentMessageTextBlock.Text.HasContent())
            {
                this.paymentMessageTextBlock.Visibility =
                    this.paymentMessageTextBlock.Visibility == Visibility.Visible
                        ? Visibility.Hidden
                        : Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs synchronously on the dispatcher and reads Paid under the payment system's own lock.
        /// The remainder is clamped at zero: a total of 12.50 with 15 paid gives 0, and with 5 paid
        /// gives 7.50.
        /// </summary>
        private void UpdateStatus (PaymentSystem paymentSystem)
        {
            this.Dispatcher.Invoke(() =>
                                   {
                                       decimal totalAmountToPay =
                                           OrderSummaryHelper.GetOrderSummary(this.ViewState).Price;

                                       decimal paid = 0;

                                       lock (paymentSystem.SyncObject)
                                       {
                                           paid = paymentSystem.Paid;
                                       }

                                       decimal remainingAmountToPay = Math.Max(0, totalAmountToPay - paid);

                                       this.PaidAmount = paid;
                                       this.TotalAmount = totalAmountToPay;
                                       this.RemainingAmount = remainingAmountToPay;

                                       this.OnPropertyChanged("PaidAmount");
                                       this.OnPropertyChanged("TotalAmount");
                                       this.OnPropertyChanged("RemainingAmount");
                                   });
        }

        /// <summary>
        /// Hides the initial instruction once and stops the timer, so it never ticks again until
        /// the next load.
        /// </summary>
        private void WhenInitialMessageTimerTick (object sender, EventArgs e)
        {
            if (this.initialMessageContainer != null)
            {
                this.initialMessageContainer.Visibility = Visibility.Collapsed;
            }

            this.initialMessageTimer.Stop();
        }

        /// <summary>
        /// Holds the same lock as the overlay update in WhenMoneyInserted, so a poll and that
        /// update do not interleave.
        /// </summary>
        private void WhenLanleDorRefreshPaymentTypesTimerTick (object sender, EventArgs e)
        {
            lock (this.paymentElements)
            {
                this.RefreshPaymentTypes();
            }
        }

        /// <summary>
        /// Only logs the new status; availability changes are picked up by the poll.
        /// </summary>
        private void WhenLanleDorStatusChanged (object sender, KisStatusChangedEventArgs e)
        {
            Logger.Info("WhenLanleDorStatusChanged", LogParams.Add("Status", e.Status));
        }

        /// <summary>
        /// Clears the refresh flag first so that polling stops acting at once. Then, on the UI
        /// thread, it restarts the enclosing order view's timeout, stops the poll timer and shows
        /// the card row's overlay. The cash is recorded on the order and committed before
        /// UpdateStatus reads the paid total from the payment system.
        /// </summary>
        private void WhenMoneyInserted (object sender, PaymentSystemMoneyInsertedEventArgs e)
        {
            lock (hasToRefreshPaymentTypesSyncObject)
            {
                hasToRefreshPaymentTypes = false;
            }

            this.Dispatcher.Invoke(() =>
                                   {
                                       this.FindAncestor<IOrderView>().StartTimeout();

                                       this.lanleDorRefreshPaymentTypesTimer.Stop();
                                       
                                       lock (this.paymentElements)
                                       {
                                           if (this.paymentElements.ContainsKey(EPaymentType.CB))
                                           {
                                               this.paymentElements[EPaymentType.CB].Visibility = Visibility.Visible;
                                           }
                                       }
                                   });

            this.ViewState.Order.AddPaidCash(e.Amount, e.Device);
            this.ViewState.UnitOfWork.CommitChanges();

            PaymentSystem paymentSystem = (PaymentSystem) sender;

            this.UpdateStatus(paymentSystem);
        }

        /// <summary>
        /// The paymentDone check and its setting both run on the dispatcher, so a repeated
        /// completion event does nothing. The ticket choice is saved before the payment is marked
        /// confirmed and the next view is activated.
        /// </summary>
        private void WhenPaymentCompleted (object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
                                   {
                                       if (paymentDone)
                                       {
                                           return;
                                       }

                                       paymentDone = true;

                                       this.DoConfirm();

                                       ViewNavigator.ViewState.IsPaymentConfirmed = true;

                                       ViewNavigator.ActivateNextView();
                                   }); 
        }

        /// <summary>
        /// Asks whether to retry. Yes reopens the payment system for the order's full price and
        /// leaves paymentDone untouched. No, the first time, marks the payment unconfirmed and
        /// moves to the next view.
        /// </summary>
        private void WhenPaymentFailed(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
                                   {
                                       ViewUtils.ShowMessage(this, "S_Views_Payment_Failed", MessageBoxButton.YesNo,
                                                             r =>
                                                                                      {
                                                                                          if (((MessageBoxResult) r) == MessageBoxResult.Yes)
                                                                                          {
                                                                                              OrderViewState viewState = ViewNavigator.ViewState;
                                                                                              
                                                                                              decimal price = OrderSummaryHelper.GetOrderSummary(viewState).Price;
                                                                                              
                                                                                              ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem.Open(price);
                                                                                          }
                                                                                          else if (((MessageBoxResult)r) == MessageBoxResult.No)
                                                                                          {
                                                                                              if (paymentDone)
                                                                                              {
                                                                                                  return;
                                                                                              }

                                                                                              paymentDone = true;

                                                                                              ViewNavigator.ViewState.IsPaymentConfirmed = false;

                                                                                              ViewNavigator.ActivateNextView();
                                                                                          }
                                                                                      });
                                   });
        }

        /// <summary>
        /// Each 500 ms tick advances the cashback message blink by one step.
        /// </summary>
        private void WhenPaymentMessageBlinkTimerTick (object sender, EventArgs e)
        {
            this.UpdatePaymentMessage();
        }

        #endregion
    }
}
