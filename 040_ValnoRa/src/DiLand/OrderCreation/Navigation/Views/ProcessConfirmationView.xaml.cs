/*
 * Runs the order confirmation step that comes after an order has been built. On load it fills the
 * description and total, gives the order a number and barcode, commits, prints two receipts and
 * writes an INI confirmation file. Two scheduled jobs then poll every second. One looks for a
 * matching code in a drive's volume label or its Password.txt file. The other reads the file's
 * Response key and confirms or cancels from it. Buttons go through a password dialog, keys act
 * only in some confirmation modes, and confirming, cancelling or unloading stops the polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ProcessConfirmationView : OrderViewBase
    {
        #region Dependency Properties

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ProcessConfirmationView), new PropertyMetadata(""));
        public static readonly DependencyProperty TotalProperty = DependencyProperty.Register("Total", typeof(string), typeof(ProcessConfirmationView), new PropertyMetadata(""));

        static ProcessConfirmationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProcessConfirmationView), new FrameworkPropertyMetadata(typeof(ProcessConfirmationView)));
        }
        #endregion

        private Image backgroundImage;
        /// <summary>
        /// Both jobs are added in the constructor and stopped by ConfirmOrderProcess,
        /// CancelOrderProcess and OnUnloaded, so polling cannot confirm or cancel a second time
        /// once the view has moved on.
        /// </summary>
        private readonly JobScheduler scheduler = new JobScheduler();

        public ProcessConfirmationView()
            : base(null)
        {
            // Both jobs are registered for the whole life of this instance, before the view is
            // loaded.
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(VerifyPasswordInRemovableDevice));
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(VerifyOrderConfirmationFile));
        }

        /// <summary>
        /// This is hidden in automatic mode. It is a plain property with no change notification, so
        /// a binding reads it once.
        /// </summary>
        public Visibility ConfirmAndCancelOrderVisibility
        {
            get
            {
                if (DiLandApp.Core.Settings.OrderConfirmationMode == DiLand.WindowsApp.OrderConfirmationMode.Automatic)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public string Description
        {
            get { return (string) GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Total
        {
            get { return (string) GetValue(TotalProperty); }
            set { SetValue(TotalProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The PART_Image part is optional. If the template lacks it this is null, and OnLoaded
            // skips setting the image.
            backgroundImage = GetTemplateChild("PART_Image") as Image;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (backgroundImage != null)
            {
                var image = GetImageHelper.GetImage("Jobs", "CopyPhotos.png");
                backgroundImage.Source = image;
                // Capping the size at the image's own width and height keeps the picture from
                // being scaled up past its natural size.
                backgroundImage.MaxWidth = image.Width;
                backgroundImage.MaxHeight = image.Height;
            }
            // A configured custom text takes the place of the localized default description.
            if (DiLandApp.Core.Settings.ProcessConfirmationCustomText.HasContent())
            {
                Description = DiLandApp.Core.Settings.ProcessConfirmationCustomText;
            }
            else
            {
                Description = ViewState.LocManager.GetString("S_Views_ProcessConfirmation_Description");
            }

            var summaryResult = OrderSummaryHelper.GetOrderSummary(ViewState);
            // The price is formatted with the current culture's currency format. For example, a
            // header "Total" and a price of 12.5 give "Total $12.50" under en-US.
            Total = string.Format("{0} {1}", ViewState.LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader"), summaryResult.Price.ToString("C"));

            // The number and barcode are generated and committed before the receipts are printed
            // and the file is written, so all of them carry the stored order number. The summary
            // is computed again for each receipt.
            ViewState.Order.GenerateOrderNumberAndInfo();
            ViewState.Order.EnsureBarcode();
            ViewState.UnitOfWork.CommitChanges();
            DiLandApp.Core.PrintOrderProcessConfirmationReceipt(ViewState.Order, OrderSummaryHelper.GetOrderSummary(ViewState).Price);
            DiLandApp.Core.PrintOrderProcessUnlockCodeReceipt(ViewState.Order, OrderSummaryHelper.GetOrderSummary(ViewState).Price);
            // The Response key is written empty here and is later filled in from outside, then
            // read by VerifyOrderConfirmationFile.
            CreateOrderConfirmationFile(ViewState);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // The keys confirm or cancel without the password or operator code that the buttons
            // ask for, so they act only in automatic confirmation and, on other products than
            // PrintTool, in keypress confirmation.
            if (DiLandApp.Core.Settings.OrderConfirmationMode != DiLand.WindowsApp.OrderConfirmationMode.Automatic
                && (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct || DiLandApp.Core.Settings.OrderConfirmationMode != DiLand.WindowsApp.OrderConfirmationMode.Keypress))
                return;
            
            // Digit 1, keypad 1 and Enter confirm. Digit 2, keypad 2 and Escape cancel. Other keys
            // do nothing, and the event is not marked handled.
            switch(e.Key)
            {
                case Key.D1:
                case Key.NumPad1:
                case Key.Enter :
                    ConfirmOrderProcess();
                    break;
                case Key.D2:
                case Key.NumPad2:
                case Key.Escape:
                    CancelOrderProcess();
                    break;
            }
        }

        protected override void OnUnloaded()
        {
            scheduler.Stop();
            // This removes the file written in OnLoaded once the view is left.
            DiLandApp.Core.FileSystemEntries.OrderConfirmationFile.SafeDelete();
            base.OnUnloaded();
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            // Both button commands must pass the code dialog first. ShowOrderDetails opens without
            // it.
            r.Register("ConfirmOrder", delegate() {AcceptUserAndRunAction(ConfirmOrderProcess);});
            r.Register("CancelOrder", delegate() { AcceptUserAndRunAction(CancelOrderProcess);});
            r.Register("ShowOrderDetails", ShowOrderDetails);
        }

        /// <summary>
        /// Opens a code dialog whose handler runs the action only when the typed text matches,
        /// checked in this order: the configured password, an operator code, then the order's
        /// unlock code. The password and unlock code are matched case-insensitively. An operator
        /// match also stamps the operator's code and name on the order. Empty or unmatched text
        /// shows the wrong-password message and the action does not run. The operator lookup runs
        /// before the password check even when the password matches.
        /// </summary>
        private void AcceptUserAndRunAction(Action action)
        {
            var inputControl = new InputControl(string.Empty, true);

            Action handler = delegate
                {
                    var conform = false;

                    if (string.IsNullOrEmpty(inputControl.TypedText))
                        ViewUtils.DisplayMessage(this, "S_Views_ProcessConfirmation_PasswordIsWrong");
                    else
                    {
                        var orderOperator = OrderOperator.GetOrderOperatorByCode(ViewState.UnitOfWork, inputControl.TypedText);

                        if(inputControl.TypedText.Equals(DiLandApp.Core.Settings.ProcessConfirmationPassword, StringComparison.OrdinalIgnoreCase))
                            conform = true;
                        else if(orderOperator != null)
                        {
                            ViewState.Order.OperatorCode = orderOperator.Code;
                            ViewState.Order.OperatorName = orderOperator.Name;
                            conform = true;
                        }
                        else if (inputControl.TypedText.Equals(ViewState.Order.UnlockCode, StringComparison.OrdinalIgnoreCase))
                            conform = true;
                        else
                            ViewUtils.DisplayMessage(this, "S_Views_ProcessConfirmation_PasswordIsWrong");
                    }
                    if (conform)
                        action();
                };

            ViewUtils.OpenDialog(this, "S_Views_ProcessConfirmation_Password", inputControl, handler);
            
        }

        private void CancelOrderProcess()
        {
            scheduler.Stop();
            var doCancel = true;
            // On QuickLab, cancelling does not start the cancel task. It turns off
            // ProcessOrderAtEnd and moves on to the next view instead.
            if(DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                doCancel = false;
            }
            if(doCancel)
            {
                ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled), true, true);
            }
            else
            {
                var viewNavigator = ViewNavigator;
                viewNavigator.ViewState.ProcessOrderAtEnd = false;
                viewNavigator.ActivateNextView();
            }
        }

        private void ConfirmOrderProcess()
        {
            scheduler.Stop();
            ViewNavigator.ActivateNextView();
        }

        /// <summary>
        /// Writes each value to the Data section, and null values are written as empty text.
        /// Product and Quantity list the summary lines with "&lt;br&gt;" after each one. For
        /// example, lines "Prints" with quantity 3 and "Poster" with quantity 1 give
        /// "Prints&lt;br&gt;Poster&lt;br&gt;" and "3&lt;br&gt;1&lt;br&gt;". Price comes from
        /// order.Price, while Total comes from the summary price.
        /// </summary>
        private void CreateOrderConfirmationFile(OrderViewState state)
        {
            var order = state.Order;
            var iniFile = new IniReader(DiLandApp.Core.FileSystemEntries.OrderConfirmationFile.FullName);
            Action<string, object> write = delegate(string property, object value)
            {
                var valueText = value == null ? string.Empty : value.ToString();
                iniFile.Write("Data", property, valueText);
            };

            write("Number", order.Number);
            write("Date", order.Date);
            write("EndUserName", order.EndUserName);
            write("EndUserRoomNumber", order.EndUserRoomNumber);
            write("EndUserCard", order.EndUserCard);
            write("Price", order.Price.ToString("C"));
            var description = string.Empty;
            var quantity = string.Empty;
            var summaryResult = OrderSummaryHelper.GetOrderSummary(state);
            foreach(var line in summaryResult.Lines)
            {
                description += line.Description + "<br>";
                quantity += line.Quantity.ToString() + "<br>";
            }
            write("Product", description);
            write("Quantity", quantity);
            write("Response", string.Empty);
        }

        private void ShowOrderDetails()
        {
            OrderSummaryView content = new OrderSummaryView(false) { Margin = new Thickness(30) };
            // Both dialog callbacks give focus back to the view, so the keyboard handling in
            // OnPreviewKeyDown works again after the dialog closes.
            ViewUtils.OpenDialog(this, "S_Views_ProcessConfirmation_OrderDetailsTitle", new Border { Child = content }, () => Focus(), () => Focus());
        }

        /// <summary>
        /// Called from the drive polling job. A null, empty or whitespace code returns false
        /// without a lookup. Only the configured password or an operator code is accepted here; the
        /// unlock code is not. The lookup uses its own UnitOfWork, but the operator's fields are
        /// written to the ViewState order. The code itself is compared untrimmed.
        /// </summary>
        private bool VerifyAndContinue(string code)
        {
            var verified = false;
            if (string.IsNullOrEmpty(code.OrDefault("").Trim()))
                return false;

            using (var uow = new UnitOfWork())
            {
                var state = ViewState;
                var orderOperator = OrderOperator.GetOrderOperatorByCode(uow, code);

                if (string.Equals(code, DiLandApp.Core.Settings.ProcessConfirmationPassword, StringComparison.OrdinalIgnoreCase))
                    verified = true;
                else if (orderOperator != null)
                {
                    state.Order.OperatorCode = orderOperator.Code;
                    state.Order.OperatorName = orderOperator.Name;
                    verified = true;
                }

                if (verified)
                    Dispatcher.Invoke(new Action(() => ConfirmOrderProcess()));
            }
            return verified;
        }

        private void VerifyOrderConfirmationFile()
        {
            var file = DiLandApp.Core.FileSystemEntries.OrderConfirmationFile;
            // If the file is absent nothing happens. "Confirmed" and "Canceled" are matched
            // case-insensitively. Any other value, including the empty one written on load, leaves
            // the view waiting for the next poll.
            if (file.Exists)
            {
                var iniReader = new IniReader(file.FullName);
                var response = iniReader.ReadString("Data", "Response", string.Empty);
                if (string.Equals(response, "Confirmed", StringComparison.OrdinalIgnoreCase))
                    Dispatcher.Invoke(new Action(() => ConfirmOrderProcess()));
                else if (string.Equals(response, "Canceled", StringComparison.OrdinalIgnoreCase))
                    Dispatcher.Invoke(new Action(() => CancelOrderProcess()));
            }
        }

        private void VerifyPasswordInRemovableDevice()
        {
            // Ready removable and fixed drives are scanned. On each drive the volume label is
            // tried before Password.txt, and the first code that verifies ends the scan.
            var drives = IOUtils.GetReadyDrives(DriveType.Removable, DriveType.Fixed);
            foreach (var drive in drives)
            {
                if (drive.VolumeLabel.HasContent())
                {
                    if (VerifyAndContinue(drive.VolumeLabel))
                        return;
                }
                var passwordFile = Path.Combine(drive.RootDirectory.FullName, "Password.txt");
                if (File.Exists(passwordFile))
                {
                    var password = File.ReadAllText(passwordFile);
                    if (VerifyAndContinue(password))
                        return;
                }
            }
        }
    }
}
