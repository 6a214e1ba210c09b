/*
 * Runs the kiosk card-payment step: a helper process is launched and reached over a named pipe, a
 * checkout session is requested through it, and the returned session URL is shown as a QR code.
 * After loading, a one-second job polls a web endpoint with the session id and ends the step with
 * success or failure. Every exit goes through GoNext, which runs at most once and then hands off
 * to WaitAndCloseStripe. That method shows a wait overlay, optionally expires the session, kills
 * the process and stops the pipe on a pool thread, then continues navigation on the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using System.Threading;
using ValnoRa.DiLand.OrderCreation.Helpers;
using Image = System.Windows.Controls.Image;
using ValnoRa.Base.Logging;
using System.Diagnostics;
using System.Media;
using ThoughtWorks.QRCode.Codec;
using System.Drawing;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Helpers;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using Settings = ValnoRa.DiLand.Library.Domain.Settings;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class StripeProcessConfirmationView : OrderViewBase, ICancellable
    {
        /// <summary>
        /// Drives the once-per-second status poll started in OnAfterLoaded; OnUnloaded stops it
        /// before tearing down the process.
        /// </summary>
        private readonly JobScheduler scheduler = new JobScheduler();
        public static readonly DependencyProperty TotalProperty;
        /// <summary>
        /// Set from the pipe's "OK" reply; stays null until then, which keeps the status poll idle
        /// and makes an expire request carry no id.
        /// </summary>
        private string checkoutSessionId;
        private ClientPipe clientPipe;
        /// <summary>
        /// Latch for GoNext: the poll, the pipe reply, PayLater and Cancel can all try to end the
        /// step, and only the first call takes effect.
        /// </summary>
        private bool gone;
        private FrameworkElement imageContainer;
        /// <summary>
        /// Accessed through Interlocked.Exchange in CloseStripeAndWait, so concurrent teardown
        /// calls kill the process only once.
        /// </summary>
        private Process process;
        private Image qrImage;
        private FrameworkElement waitContainer;

        #region Properties
        /// <summary>
        /// Cancel is hidden when the pay-with-cash setting is on; PayWithCashVisibility is its
        /// exact inverse, so only one of the two is visible at a time.
        /// </summary>
        public Visibility CancelOrderVisibility
        {
            get
            {
                if (DiLandApp.Core.Settings.StripePayWithCash)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility PayWithCashVisibility
        {
            get
            {
                if (DiLandApp.Core.Settings.StripePayWithCash)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string Total
        {
            get
            {
                return (string) GetValue(TotalProperty);
            }
            set
            {
                SetValue(TotalProperty, value);
            }
        }
        #endregion

        static StripeProcessConfirmationView()
        {
            // Total defaults to an empty string until OnLoaded fills it in.
            TotalProperty = DependencyProperty.Register("Total", typeof (string), typeof (StripeProcessConfirmationView), new PropertyMetadata(""));
            DefaultStyleKeyProperty.OverrideMetadata(typeof (StripeProcessConfirmationView), new FrameworkPropertyMetadata(typeof (StripeProcessConfirmationView)));
        }

        public StripeProcessConfirmationView() : base(null)
        {
        }

        /// <summary>
        /// Always reports success; the session is expired and the process closed asynchronously,
        /// with no follow-up navigation because next is null.
        /// </summary>
        public bool Cancel()
        {
            WaitAndCloseStripe(true, null);
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The "as" casts leave a field null if the template lacks that part; OnDataEvent uses
            // all three fields without checking.
            qrImage = GetTemplateChild("PART_Image") as Image;
            imageContainer = GetTemplateChild("PART_ImageContainer") as FrameworkElement;
            waitContainer = GetTemplateChild("PART_WaitContainer") as FrameworkElement;
        }

        /// <summary>
        /// Runs the preconditions in order. On an expired updates date or a missing connection it
        /// shows a message and leaves through GoNext(false) without starting the process. Polling
        /// is scheduled only after StartStripeProcess has been called.
        /// </summary>
        protected override void OnAfterLoaded()
        {
            base.OnAfterLoaded();

            try
            {
                if (DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today)
                {
                    ViewUtils.ShowMessage(this, "S_Messages_ActiveUpdatesExpirationDateIsRequired", MessageBoxButton.OK, (result) => GoNext(false));
                    return;
                }

                if (!NetUtils.CheckForInternetConnection())
                {
                    ViewUtils.ShowMessage(this, "S_Messages_InternetConnectionIsRequired", MessageBoxButton.OK, (result) => GoNext(false));
                    return;
                }

                StartStripeProcess();

                scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(CheckStripeStatus));
            }
            catch (Exception ex)
            {
                DialogUtils.ShowException(this, ex);

                // Any exception while starting goes back to the previous view instead of leaving a
                // half-started payment screen.
                ViewNavigator.ActivatePreviousView();
            }
        }

        /// <summary>
        /// The order number and barcode are generated and committed here, before OnAfterLoaded
        /// builds the checkout request that uses the order number as the product name.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (ViewNavigator == null)
            {
                return;
            }

            ViewState.Order.GenerateOrderNumberAndInfo();
            ViewState.Order.EnsureBarcode();

            ViewState.UnitOfWork.CommitChanges();

            OrderSummaryResult orderSummary = OrderSummaryHelper.GetOrderSummary(ViewState, false);

            // Label text followed by the summary price in the current culture's currency format,
            // for example "Total 12.50 €".
            Total = $"{ViewState.LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader")} {orderSummary.Price.ToString("C")}";
        }

        protected override void OnUnloaded()
        {
            // The poll is stopped before teardown so no status check runs against a process that
            // is being closed.
            scheduler.Stop();
            CloseStripeAndWait();

            base.OnUnloaded();
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("ShowOrderDetails", ShowOrderDetails);
            r.Register("PayLater", PayLater);
        }

        private void CancelOrderProcess()
        {
            GoNext(false);
        }

        private void CheckForDebugEventData()
        {
            var debugFile = DiLandApp.Core.FileSystemEntries.ResourcesDirectory.GetChildFile("StripeDebug.txt");
            var debugData = debugFile.ReadAllTextOrDefault(string.Empty);

            if (debugData == "OK")
            {
                GoNext(true);
                return;
            }

            if (debugData == "NOK")
            {
                GoNext(false);
                return;
            }
        }

        /// <summary>
        /// Status values from the response decide the outcome: 5 confirms, 10 fails, and 0 or any
        /// other value leaves things unchanged so the next tick polls again. Network, parse and
        /// navigation errors are only logged, so polling continues after a failed request.
        /// </summary>
        private void CheckStripeStatus()
        {
            try
            {
                // Nothing to poll until the pipe has delivered a checkout session id.
                if (checkoutSessionId.IsNullOrEmpty())
                {
                    return;
                }

                var url = $"https://payments.example/api/CheckPaymentStatus?checkoutSessionId={checkoutSessionId}";
                using (var wc = new System.Net.WebClient())
                {
                    var result = wc.DownloadString(url);
                    Logger.Info(result);
                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<CheckPaymentStatusResponse>(result);
                    // An unsuccessful response is ignored, so the next tick tries again.
                    if (response.Success)
                    {
                        switch(response.Data.Status)
                        {
                            case 0:
                                return;
                            case 5:
                                GoNext(true);
                                break;
                            case 10:
                                GoNext(false);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CheckStripeStatus", ex);
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the exchange leaves process null afterwards, and Kill failing
        /// with InvalidOperationException, which Kill raises when the process has already exited,
        /// is logged rather than thrown.
        /// </summary>
        private void CloseStripeAndWait()
        {
            var runningProcess = Interlocked.Exchange(ref process, null);
            if (runningProcess != null)
            {
                try
                {
                    runningProcess.Kill();
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Error("CloseStripeAndWait", ex);
                }
            }

            // The pipe is stopped on every call, but the field is not cleared.
            if (clientPipe != null)
            {
                clientPipe.Stop();
            }
        }

        private void ConfirmOrderProcess()
        {
            GoNext(true);
        }

        /// <summary>
        /// Confirmed payment marks the order as paid by card with payment type "Stripe" and moves
        /// to the next view without expiring the session. Otherwise, with pay-with-cash enabled and
        /// a password configured, the session is expired and a confirmation step is inserted for
        /// cash payment. Failing both, the order is marked completed and unpaid, and the kiosk
        /// restarts.
        /// </summary>
        private void GoNext(bool confirmed)
        {
            if (gone)
            {
                return;
            }

            // Set before any slow work so a poll tick or pipe reply arriving during the wait
            // cannot start a second exit.
            gone = true;

            if (confirmed)
            {
                ViewState.PaidByCreditCard = true;
                ViewState.Order.PaidByCreditCard = true;
                ViewState.Order.PaymentType = "Stripe";
                ViewState.UnitOfWork.CommitChanges();

                // expire is false because the session was paid, so no expire request is sent.
                WaitAndCloseStripe(false, ViewNavigator.ActivateNextView);
            }
            else
            {
                if (DiLandApp.Core.Settings.StripePayWithCash && DiLandApp.Core.Settings.StripePayWithCashPassword.HasContent())
                {
                    WaitAndCloseStripe(true, () =>
                    {
                        ViewState.StripePaymentType = StripePaymentType.Cash;
                        ViewNavigator.InsertTask(new DiLand.OrderCreation.Navigation.ViewTasks.SimpleViewTask(new DiLand.OrderCreation.Navigation.ViewSteps.ProcessConfirmationViewStep()));
                        ViewNavigator.ActivateNextView();
                    });
                }
                else
                {
                    ViewState.PaidByCreditCard = false;
                    ViewState.Order.Status = OrderStatus.Completed;
                    ViewState.Order.PaidByCreditCard = false;
                    // Marks that the order is not processed at the end of the flow, since it is
                    // being completed here as unpaid.
                    ViewState.ProcessOrderAtEnd = false;
                    ViewState.UnitOfWork.CommitChanges();

                    WaitAndCloseStripe(true, () =>
                    {
                        ViewNavigator.StartTask(new DiLand.OrderCreation.Navigation.ViewTasks.ResetAndRestartKioskOrderViewTask("S_Views_ProcessConfirmation_Description"));
                    });
                }
            }
        }

        /// <summary>
        /// Handles one XML reply from the helper, where the element's text is the result kind.
        /// "Error" and "CommandError" show the Message attribute, or ExceptionMessage if Message is
        /// absent, or an empty message if neither exists. "OK" with a session id renders the
        /// session URL as a QR code. Any other text is ignored.
        /// </summary>
        private void OnDataEvent(string resultString)
        {
            Logger.Info("Read", LogParams.Add("String", resultString));

            // Malformed XML throws here, inside the pipe's read callback.
            var rootNode = System.Xml.Linq.XElement.Parse(resultString);

            switch (rootNode.Value)
            {
                case "Error":
                case "CommandError":

                    var errorMessage = string.Empty;
                    var messageAttribute = rootNode.Attribute("Message");
                    if (messageAttribute == null)
                    {
                        messageAttribute = rootNode.Attribute("ExceptionMessage");
                    }
                    if (messageAttribute != null)
                    {
                        errorMessage = messageAttribute.Value;
                    }

                    // Called off the UI thread, so UI work is marshalled through the dispatcher.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ViewUtils.ShowMessage(this, errorMessage);
                    }));

                    break;

                case "OK":

                    // The id is stored before the UI update, so the status poll may start on its
                    // next tick even while the QR code is still being drawn.
                    checkoutSessionId = rootNode.GetAttributeValueOrDefault("CheckoutSessionId", (string) null);
                    if (checkoutSessionId.HasContent())
                    {
                        var checkoutSessionUrl = rootNode.GetAttributeValueOrDefault("CheckoutSessionUrl", (string) null);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            using (var temporaryContext = new TemporaryContext())
                            {
                                // Low error correction at scale 10 gives large, easily scanned
                                // modules; version 0 lets the encoder choose the symbol size.
                                var qrCodeEncoder = new QRCodeEncoder();
                                qrCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
                                qrCodeEncoder.QRCodeScale = 10;
                                qrCodeEncoder.QRCodeVersion = 0;

                                using (var qrBitmap = qrCodeEncoder.Encode(checkoutSessionUrl))
                                {
                                    // The bitmap is written to a file in a temporary context, and
                                    // the image is loaded from that path while the context is
                                    // still open.
                                    var qrFile = temporaryContext.GetFile(null);
                                    qrBitmap.Save(qrFile.FullName);

                                    qrImage.Source = ImagingUtils.GetBitmapImage(qrFile.FullName, true);
                                }

                                // Swaps the waiting indicator for the QR code once the image is in
                                // place.
                                imageContainer.Visibility = Visibility.Visible;
                                waitContainer.Visibility = Visibility.Collapsed;
                            }
                        }));
                    }

                    break;
            }
        }

        /// <summary>
        /// Only after the user confirms does it take the same failure path as a declined payment,
        /// which can lead to cash payment or a kiosk restart.
        /// </summary>
        private void PayLater()
        {
            ViewUtils.ShowConfirmation(this, "S_Config_OrderConfirmationMode_ByCreditCard_PayLater", () =>
            {
                GoNext(false);
            });
        }

        private void ShowOrderDetails()
        {
            var orderSummaryView = new OrderSummaryView(false)
            {
                Margin = new Thickness(30)
            };
            // Both dialog callbacks return focus to this view after the order details are closed.
            ViewUtils.OpenDialog(this, "S_Views_ProcessConfirmation_OrderDetailsTitle", new Border()
            {
                Child = orderSummaryView
            }, () =>
            {
                Focus();
            }, () =>
            {
                Focus();
            });
        }

        /// <summary>
        /// Does nothing if a process already exists. The create request is sent only when the
        /// process started and the pipe reports a connection; otherwise the step stays in its
        /// waiting state with no session id, so the poll stays idle.
        /// </summary>
        private void StartStripeProcess()
        {
            if (process != null)
            {
                return;
            }

            var orderSummary = OrderSummaryHelper.GetOrderSummary(ViewNavigator.ViewState, false);
            Settings.GetSettings();
            var originalPrice = ViewNavigator.ViewState.Order.OriginalOrderPrice;
            var price = orderSummary.Price;
            // A positive original order price takes precedence over the summary price for the
            // charged amount.
            if (originalPrice > 0)
            {
                price = originalPrice;
            }
            process = StripeHelper.CreateStripeProcess(new StripeHelper.StripeProcessParams());

            // "." is the local machine; the pipe name must match the one the helper process
            // listens on.
            clientPipe = new ClientPipe(".", "StripePaymentPipe");
            // The handler is attached before Start so the first reply is not missed.
            clientPipe.ReadDataEvent += WhenClientPipeReadDataEvent;
            clientPipe.Start();
            if (process != null && clientPipe != null && clientPipe.IsConnected)
            {
                // The currency defaults to "eur". An unknown currency code is treated as having
                // two decimals.
                var zeroDecimalCurrency = StripeHelper.Currencies.FirstOrDefault(x => x.Code == DiLandApp.Core.Settings.StripeCurrency.OrDefault("eur"))?.IsZeroDecimal ?? false;

                var replyNode = new System.Xml.Linq.XElement("Data", "CreateCheckoutSession");
                replyNode.SetAttributeValue("StripeSecretKey", DiLandApp.Core.Settings.StripePrivateKey);
                replyNode.SetAttributeValue("Currency", DiLandApp.Core.Settings.StripeCurrency.OrDefault("eur"));
                // Amount is sent in minor units: a price of 12.346 rounds to 12.35 and becomes
                // 1235, or 12 for a zero-decimal currency, where the fraction is truncated.
                replyNode.SetAttributeConvertedValue("Amount", Math.Truncate(Math.Round(price, 2) * (zeroDecimalCurrency ? 1 : 100)));
                replyNode.SetAttributeValue("ProductName", $"Order N. {ViewState.Order.Number}");
                // {CHECKOUT_SESSION_ID} is sent as literal text inside the URL for the remote side
                // to fill in.
                replyNode.SetAttributeValue("SuccessUrl", "https://payments.example/Payments/Success?sessionId={CHECKOUT_SESSION_ID}");
                replyNode.SetAttributeValue("CancelUrl", "https://payments.example/Payments/Cancel?sessionId={CHECKOUT_SESSION_ID}");
                replyNode.SetAttributeValue("AdditionalPaymentMethods", DiLandApp.Core.Settings.StripeAdditionalPaymentMethods);

                var reply = replyNode.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                clientPipe.SendData(reply);
            }
        }

        /// <summary>
        /// Can be called from any thread because everything starts on the dispatcher. The wait
        /// overlay is shown at once, and the blocking work runs on a pool thread so the UI keeps
        /// drawing.
        /// </summary>
        private void WaitAndCloseStripe(bool expire, Action next)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.FindAncestor<IOrderView>().DisplayWait();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    if (clientPipe != null)
                    {
                        if (expire)
                        {
                            var replyNode = new System.Xml.Linq.XElement("Data", "ExpireCheckoutSession");
                            replyNode.SetAttributeValue("StripeSecretKey", DiLandApp.Core.Settings.StripePrivateKey);
                            replyNode.SetAttributeValue("CheckoutSessionId", checkoutSessionId);

                            var reply = replyNode.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                            clientPipe.SendData(reply);

                            // Gives the helper time to handle the expire request before
                            // CloseStripeAndWait kills it.
                            System.Threading.Thread.Sleep(2000);
                        }
                    }

                    CloseStripeAndWait();

                    // Without a continuation the wait overlay is left showing, as happens when
                    // Cancel is called.
                    if (next != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.FindAncestor<IOrderView>().HideWait();
                        }));

                        // The continuation runs on the UI thread after the overlay is hidden,
                        // because it navigates.
                        Dispatcher.Invoke(next);
                    }
                });
            }));
        }

        private void WhenClientPipeReadDataEvent(object sender, PipeEventArgs e)
        {
            string resultString = e.Data?.ToString();
            // A read with no data is treated as the helper going away, so the process and pipe are
            // torn down.
            if (resultString == null)
            {
                CloseStripeAndWait();
                return;
            }
            OnDataEvent(resultString);
        }

        /// <summary>
        /// JSON shape of the status endpoint reply; Data.Status holds the numeric status read by
        /// CheckStripeStatus.
        /// </summary>
        public class CheckPaymentStatusResponse
        {
            public ResponseData Data { get; set; }
            public string ErrorMessage { get; set; }
            public bool Success { get; set; }
            public class ResponseData
            {
                public int Status { get; set; }
            }
        }
    }
}
