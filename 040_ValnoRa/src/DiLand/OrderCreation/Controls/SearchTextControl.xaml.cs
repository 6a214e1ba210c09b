/*
 * Provides a search box whose text changes are forwarded to subscribers of SearchTextChanged, and
 * which can also start an order lookup. BeginSearch lets a parent pass on key presses so that
 * typing a letter or digit elsewhere moves focus into the box. Pressing Enter inside the box reads
 * an order number from the text, hands it to DomainHelper, wakes the server's order processor and
 * empties the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class SearchTextControl
    {
        public SearchTextControl()
        {
            InitializeComponent();
        }

        public event EventHandler SearchTextChanged;

        public string SearchText
        {
            get { return SearchTextBox.Text; }
            set { SearchTextBox.Text = value; }
        }

        /// <summary>
        /// Only letter and digit keys move focus to the box; every other key is ignored here.
        /// </summary>
        public void BeginSearch(Key key)
        {
            if (IsLetterOrDigit(key))
                SearchTextBox.Focus();
        }

        private bool IsLetterOrDigit(Key key)
        {
            // Relies on each of the three Key ranges being contiguous in the enum; modifier state
            // such as Shift is not checked.
            if (key >= Key.A && key <= Key.Z || key >= Key.D0 && key <= Key.D9 || key >= Key.NumPad0 && key <= Key.NumPad9)
                return true;
            return false;
        }

        private void OnSearchTextChanged()
        {
            DelegateUtils.Invoke(SearchTextChanged, new object[] { this, EventArgs.Empty });
        }

        private void WhenTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var text = SearchTextBox.Text;
                // Everything up to and including the last uppercase 'C' is dropped, so "AC123"
                // becomes "123" and parses as 123; text with no 'C' is parsed whole, and text that
                // fails to parse does nothing and stays in the box.
                int index = text.LastIndexOf('C');
                if (index >= 0)
                {
                    index = index + 1;
                    text = text.Substring(index, text.Length - index);
                }
                int number = 0;
                if (int.TryParse(text, out number))
                {
                    DomainHelper.ProcessOrderByNumber(number);
                    DiLandApp.Core.Server.WakeUpOrderProcessor();
                    // Clearing the box raises TextChanged, so SearchTextChanged subscribers are
                    // notified once more.
                    SearchTextBox.Text = string.Empty;
                }
            }
        }

        private void WhenTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            OnSearchTextChanged();
        }
    }
}
