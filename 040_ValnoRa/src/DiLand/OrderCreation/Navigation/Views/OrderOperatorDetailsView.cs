/*
 * Collects the payment status, a partial payment amount, notes and tags for the order held in
 * ViewState, and writes them into that order only when Confirm succeeds. OnApplyTemplate wires the
 * template parts: the numeric pad buttons, the input filter on the amount box, and a payment
 * status list filled with three localized entries whose order CurrentPaymentStatus depends on.
 * OnLoaded fills the tag list from the view state's unit of work and copies the order's existing
 * notes. Typing an amount or pressing the pad switches the status to partially paid. The
 * registered commands open dialogs that create tags, edit the tag set or edit the notes.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using System.Linq;
using ValnoRa.Base.WindowsApp.Navigation;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class OrderOperatorDetailsView : OrderViewBase, IConfirmable
    {
        static OrderOperatorDetailsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (OrderOperatorDetailsView), new FrameworkPropertyMetadata(typeof (OrderOperatorDetailsView)));
        }

        public OrderOperatorDetailsView() : base(null)
        {
        }

        private TextBox notesTextBox;
        private StackPanel numPadButtons;
        private ListBox orderTagsListBox;
        private TextBox partialPaymentAmountTextBox;
        private ListBox paymentStatusListBox;

        /// <summary>
        /// Taken from the current thread's culture on every read, for example "." under en-US.
        /// </summary>
        public string DecimalSeparator => Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;

        private OrderPaymentStatus CurrentPaymentStatus
        {
            get
            {
                // Indexes follow the order in which OnApplyTemplate adds the entries: 0 not paid,
                // 1 totally paid, 2 partially paid. Any other index, including -1 when nothing is
                // selected, throws NotSupportedException, which Confirm catches and shows.
                switch (this.paymentStatusListBox.SelectedIndex)
                {
                    case 0: return OrderPaymentStatus.NotPaid;
                    case 1: return OrderPaymentStatus.TotallyPaid;
                    case 2: return OrderPaymentStatus.PartiallyPaid;
                    default: throw new NotSupportedException();
                }
            }
        }

        public bool Confirm()
        {
            try
            {
                decimal partialPaymentAmount;

                if (this.CurrentPaymentStatus == OrderPaymentStatus.PartiallyPaid)
                {
                    // decimal.TryParse uses the current culture. On failure a message is shown and
                    // the view stays open with the order unchanged.
                    if (!decimal.TryParse(this.partialPaymentAmountTextBox.Text, out partialPaymentAmount))
                    {
                        ViewUtils.DisplayMessage(this,
                            "S_Views_OrderOperatorDetails_Errors_PartialPaymentAmountIsNotValid");

                        return false;
                    }

                    // Only an amount above the order summary price needs confirmation; an equal
                    // amount passes. With a price of 20, an amount of 25 asks the user, and
                    // declining returns false before anything is written.
                    if (partialPaymentAmount > OrderSummaryHelper.GetOrderSummary(this.ViewState).Price)
                    {
                        var message = this.ViewState.LocManager.GetString(
                            "S_Views_OrderOperatorDetails_Errors_PartialPaymentAmountIsMajorThanTotal");

                        if (!DialogUtils.ShowConfirmation(this, message))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Every status other than partially paid stores an amount of zero.
                    partialPaymentAmount = 0;
                }

                // The fields are written only after validation, so a rejected amount leaves the
                // order as it was.
                var order = this.ViewState.Order;
                order.Notes = this.notesTextBox.Text;
                order.PaymentStatus = this.CurrentPaymentStatus;
                order.PartialPaymentAmount = partialPaymentAmount;

                // Selected tag values are joined with ", ": tags "A" and "B" give "A, B", and no
                // selection gives an empty string.
                var newOrderTags = this.orderTagsListBox.SelectedItems.Cast<OrderTag>()
                                                       .ToArray()
                                                       .Select(x => x.Value);
                order.Tags = string.Join(", ", newOrderTags);
            }
            catch (Exception ex)
            {
                // Any exception during validation or writing is shown to the user, and the view is
                // kept open by returning false.
                DialogUtils.ShowException(this, ex);

                return false;
            }

            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.numPadButtons = this.GetTemplateChild("PART_NumPadButtons") as StackPanel;
            // Every Button found under the pad panel gets the same handler, which reads the
            // button's content to decide what to type.
            foreach (var currButton in WindowsUtils.GetVisualChildren<Button>(this.numPadButtons))
            {
                currButton.Click += this.WhenNumPadButtonClicked;
            }

            this.partialPaymentAmountTextBox = this.GetTemplateChild("PART_PartialPaymentAmountTextBox") as TextBox;
            this.partialPaymentAmountTextBox.PreviewTextInput += this.WhenPartialPaymentAmountTextBoxPreviewTextInput;

            this.paymentStatusListBox = this.GetTemplateChild("PART_PaymentStatusListBox") as ListBox;
			this.paymentStatusListBox.Items.Add(LocManager.GetString("S_Config_OrderPaymentStatus_NotPaid"));
			this.paymentStatusListBox.Items.Add(LocManager.GetString("S_Config_OrderPaymentStatus_TotallyPaid"));
			this.paymentStatusListBox.Items.Add(LocManager.GetString("S_Config_OrderPaymentStatus_PartiallyPaid"));
            // Selecting "not paid" up front ensures CurrentPaymentStatus has a valid index before
            // the user touches the list.
            this.paymentStatusListBox.SelectedIndex = 0;
            
            this.orderTagsListBox = this.GetTemplateChild("PART_OrderTagsListBox") as ListBox;

            this.notesTextBox = this.GetTemplateChild("PART_NotesTextBox") as TextBox;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.orderTagsListBox.DisplayMemberPath = nameof(OrderTag.Value);
            // Multiple mode lets each click toggle a tag without modifier keys.
            this.orderTagsListBox.SelectionMode = SelectionMode.Multiple;
            this.ReloadOrderTags();
            // The notes box is reset from the order on each load, dropping unconfirmed edits.
            this.notesTextBox.Text = this.ViewState.Order.Notes;
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("CreateOrderTags", this.CreateOrderTags);
            r.Register("SetUpOrderTags", this.SetUpOrderTags);
            r.Register("EditNotes", this.EditNotes);
        }

        private void CreateOrderTags()
        {
            // The dialog starts empty. On OK the text is split on commas and each trimmed,
            // non-empty token becomes a new OrderTag: " red, ,blue" yields "red" and "blue".
            var inputControl = new InputControl(string.Empty);

            var onOkButtonClicked = new Action(() =>
            {
                // Tags are created in their own UnitOfWork and committed before the list is
                // reloaded from the view state's unit of work.
                using (var uow = new UnitOfWork())
                {
                    var typedText = inputControl.TypedText;
                    var tokens = typedText.Split(',');
                    foreach (var currToken in tokens)
                    {
                        var normalizedToken = currToken.Trim();
                        if (!string.IsNullOrEmpty(normalizedToken))
                        {
                            var currOrderTag = new OrderTag(uow);
                            currOrderTag.Value = normalizedToken;
                        }
                    }

                    uow.CommitChanges();
                    this.ReloadOrderTags();
                }
            });

            ViewUtils.OpenDialog(
                    this, 
                    "S_Views_OrderOperatorDetails_CreateOrderTags", 
                    inputControl, 
                    onOkButtonClicked
                );
        }

        private void EditNotes()
        {
            // The dialog starts with the current notes. OK only updates the text box; the order
            // receives the notes when Confirm runs.
            var inputControl = new InputControl(this.notesTextBox.Text);

            var onOkButtonClicked = new Action(() =>
            {
                this.notesTextBox.Text = inputControl.TypedText;
                this.notesTextBox.Focus();
            });

            ViewUtils.OpenDialog(
                    this, 
                    "S_Views_OrderOperatorDetails_EditNotes_Title", 
                    inputControl, 
                    onOkButtonClicked
                );
        }

        private void ReloadOrderTags()
        {
            var xpcOrderTags = new XPCollection<OrderTag>(this.ViewState.UnitOfWork);

            // The list is replaced by a new collection sorted by tag value.
            this.orderTagsListBox.ItemsSource = xpcOrderTags.OrderBy(x => x.Value);
        }

        private void SetUpOrderTags()
        {
            // The OK action does nothing; the last callback reloads the tag list after the tag
            // editor is used.
            ViewUtils.OpenDialog(
                    this, 
                    "S_Config_OrderTags", 
                    new EditDomainObjectsView(new OrderTagController()), 
                    () => { }, 
                    () => this.ReloadOrderTags()
                );
        }

        private void WhenNumPadButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = (Button) sender;

            // Any pad press, including "C", switches the status to partially paid.
            this.paymentStatusListBox.SelectedIndex = 2;
            if (!this.partialPaymentAmountTextBox.IsFocused)
            {
                // Focusing the box and putting the caret at the end makes the simulated keystrokes
                // append to the existing amount.
                this.partialPaymentAmountTextBox.Focus();
                this.partialPaymentAmountTextBox.SelectionStart = this.partialPaymentAmountTextBox.Text.Length;
            }

            var textToWrite = button.Content.ToString();

            // "C" clears the amount instead of typing a character.
            if (textToWrite.Equals("C"))
            {
                this.partialPaymentAmountTextBox.Clear();
                return;
            }

            // Other button text is sent as simulated keyboard input to the focused box, so it
            // passes the same PreviewTextInput filter as real typing.
            var inputSimulator = new WindowsInput.InputSimulator();

            inputSimulator.Keyboard.TextEntry(textToWrite);
        }

        private void WhenPartialPaymentAmountTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var senderAsTextbox = (TextBox) sender;

            // Even input that is then rejected switches the status to partially paid.
            this.paymentStatusListBox.SelectedIndex = 2;

            var numberFormatInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;

            var decimalSeparator = numberFormatInfo.CurrencyDecimalSeparator;
            var noOfDecimals = numberFormatInfo.CurrencyDecimalDigits;

            var acceptedTextInputChars = "0123456789" + decimalSeparator;

            // Setting Handled drops the input. Allowed text is digits or the currency decimal
            // separator: "5" passes, "a" is dropped.
            if (!acceptedTextInputChars.Contains(e.Text))
            {
                e.Handled = true;
            }

            // A second decimal separator is dropped.
            if (e.Text.Contains(decimalSeparator) && senderAsTextbox.Text.Contains(decimalSeparator))
            {
                e.Handled = true;
            }

            var selectionStart = senderAsTextbox.SelectionStart;
            var selectionLength = senderAsTextbox.SelectionLength;

            // Drops input after the separator once the fraction is full. With "12.34" and 2
            // decimals: separator at 2, length minus 2 is 3, and 2 < 3, so a caret at 5 is
            // refused. With "12.3": 2 < 2 is false, so a digit is accepted. A caret before the
            // separator still allows integer digits.
            if (senderAsTextbox.Text.Contains(decimalSeparator) &&
                selectionStart > senderAsTextbox.Text.IndexOf(decimalSeparator) &&
                senderAsTextbox.Text.LastIndexOf(decimalSeparator) < senderAsTextbox.Text.Length - noOfDecimals)
            {
                e.Handled = true;
            }
        }
    }
}
