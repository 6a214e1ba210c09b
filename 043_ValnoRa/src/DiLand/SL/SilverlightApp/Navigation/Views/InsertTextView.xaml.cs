/*
 * Dialog content that edits one text value and checks it with a callback supplied by the caller.
 * The callback returns an error message, and null or empty means the value is accepted.
 */
using System.Windows.Controls;
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class InsertTextView : UserControl
    {
        private Func<string, string> accept;

        public InsertTextView()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(InsertTextView_Loaded);
        }

        void InsertTextView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tb.Focus();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent has created tb before
        /// its text is set.
        /// </summary>
        public InsertTextView(string defaultValue, Func<string, string> accept)
            : this()
        {
            this.accept = accept;
            this.tb.Text = defaultValue;
        }

        /// <summary>
        /// Returns true when the callback accepts the current text; otherwise shows the callback's
        /// message and returns false.
        /// </summary>
        public bool ConfirmView()
        {
            var result = this.accept(this.tb.Text);
            if (string.IsNullOrEmpty(result))
            {
                return true;
            }
            else
            {
                System.Windows.MessageBox.Show(result);
                return false;
            }
        }
    }
}
