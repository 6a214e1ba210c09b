/*
 * Asks the user for a line of text, optionally prefilled through the constructor, focuses the text
 * box on load, and confirms only when the box is not empty.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class InputTextProcessView : UserControl, IConfirmable
    {
        public InputTextProcessView()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(InputTextProcessView_Loaded);
        }

        void InputTextProcessView_Loaded(object sender, RoutedEventArgs e)
        {
            tb.Focus();
        }

        public InputTextProcessView(string text)
            : this()
        {
            tb.Text = text;
        }

        public string TypedText
        {
            get { return tb.Text; }
        }


        public bool Confirm()
        {
            // Text made only of spaces still counts as non-empty here.
            if (tb.Text.Length > 0)
                return true;
            
            return false;
        }
    }
}
