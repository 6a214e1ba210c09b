/*
 * Shows a message popup with localized text and a row of buttons chosen by the button-set value.
 * Each button keeps its MessageBoxResult in its Tag, and a click closes the popup through
 * ViewUtils.ClosePopup with that result.
 */
using System.Windows;
using System.Windows.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Popups
{
    public partial class MessageBoxPopup
    {
        public MessageBoxPopup()
        {
            InitializeComponent();
        }

        public MessageBoxPopup(string message, Base.ComponentModel.MessageBoxButtonEx button)
            : this()
        {
            // The message is used as a key for LocManager.GetString, not shown as given.
            MessageTextBlock.Text = LocManager.GetString(message);
            // Buttons are appended left to right in the order called, so YesNoCancel gives Yes,
            // No, Cancel; any other value adds no button at all.
            switch (button)
            {
                case Base.ComponentModel.MessageBoxButtonEx.OK:
                    AddButton("S_Texts_OK", MessageBoxResult.OK);
                    break;
                case Base.ComponentModel.MessageBoxButtonEx.OKCancel:
                    AddButton("S_Texts_OK", MessageBoxResult.OK);
                    AddButton("S_Texts_Cancel", MessageBoxResult.Cancel);
                    break;
                case Base.ComponentModel.MessageBoxButtonEx.YesNo:
                    AddButton("S_Texts_Yes", MessageBoxResult.Yes);
                    AddButton("S_Texts_No", MessageBoxResult.No);
                    break;
                case Base.ComponentModel.MessageBoxButtonEx.YesNoCancel:
                    AddButton("S_Texts_Yes", MessageBoxResult.Yes);
                    AddButton("S_Texts_No", MessageBoxResult.No);
                    AddButton("S_Texts_Cancel", MessageBoxResult.Cancel);
                    break;
            }
        }

        private void AddButton(string content, MessageBoxResult result)
        {
            // The Tag carries the result, so one shared click handler can tell the buttons apart;
            // the left margin of 3 spaces them out.
            var btn = new Button
            {
                Content = LocManager.GetString(content),
                Tag = result,
                Margin = new Thickness(3, 0, 0, 0)
            };

            btn.Click += WhenButtonClick;

            ButtonsPanel.Children.Add(btn);
        }

        private void WhenButtonClick(object sender, RoutedEventArgs e)
        {
            var btn = (Button) sender;
            // The clicked button's Tag, such as MessageBoxResult.Cancel, becomes the value the
            // popup closes with.
            ViewUtils.ClosePopup(this, btn.Tag);
        }
    }
}
