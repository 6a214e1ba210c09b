using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.OrderCreation.LanrenexControls;
using ValnoRa.DiLand.WindowsApp;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Popups
{
    public partial class MessageBoxPopup
    {
        private readonly ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager locManager;
        public MessageBoxPopup()
        {
            InitializeComponent();
        }
        public MessageBoxPopup(string message, MessageBoxButton button, ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager locManager)
            : this()
        {
            MessageTextBlock.Text = locManager.GetString(message);
            // Assigned after the message text is set but before any AddButton call, because the
            // Lanrenex branch of AddButton reads locManager to translate button captions.
            this.locManager = locManager;
            // Buttons are appended to ButtonsPanel in call order, so each case lists them left to
            // right. Any other MessageBoxButton value leaves the popup with no buttons.
            switch (button)
            {
                case MessageBoxButton.OK:
                    AddButton("S_Texts_OK", MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton("S_Texts_OK", MessageBoxResult.OK);
                    AddButton("S_Texts_Cancel", MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton("S_Texts_Yes", MessageBoxResult.Yes);
                    AddButton("S_Texts_No", MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton("S_Texts_Yes", MessageBoxResult.Yes);
                    AddButton("S_Texts_No", MessageBoxResult.No);
                    AddButton("S_Texts_Cancel", MessageBoxResult.Cancel);
                    break;
            }
        }
        private void AddButton(string content, MessageBoxResult result)
        {
            // On the Lanrenex kiosk each result gets its own image. OK and Cancel show the translated
            // caption as help text, while Yes and No draw it on the button itself.
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                var button = new LanrenexButton
                {
                    Tag = result,
                    ButtonHeight = 140,
                    Margin = (Thickness)FindResource("DialogLeftMargin")
                };
                if (result == MessageBoxResult.OK)
                {
                    button.ButtonImage= "OK";
                    button.ButtonHelpText = locManager.GetString(content);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    button.ButtonImage = "ClosePrice";
                    button.ButtonHelpText = locManager.GetString(content);
                }
                else if (result == MessageBoxResult.Yes)
                {
                    button.ButtonImage = "EmptyBig";
                    button.ButtonTextFontSize = 29;
                    button.ButtonText=locManager.GetString(content);
                }
                else if (result == MessageBoxResult.No)
                {
                    button.ButtonImage = "EmptyBig";
                    button.ButtonTextFontSize = 29;
                    button.ButtonText = locManager.GetString(content);
                }
                // LanrenexButton answers on PreviewMouseUp rather than a Click event, so this handler
                // closes the popup on that model.
                button.PreviewMouseUp += button_PreviewMouseUp;
                ButtonsPanel.Children.Add(button);
            }
            else
            {
                var button = new Button
                {
                    Content = locManager.GetString(content),
                    Tag = result,
                    Margin = (Thickness)FindResource("DialogLeftMargin"),
                    MinWidth = 120
                };
                button.Click += WhenButtonClick;
                ButtonsPanel.Children.Add(button);
            }
        }

        void button_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var currentButton = (LanrenexButton) sender;
            // The Tag set in AddButton carries the MessageBoxResult, which is handed back as the
            // popup's answer.
            ViewUtils.ClosePopup(this, currentButton.Tag);
        }
        void WhenButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the plain Button from the non-Lanrenex branch is wired to this handler, so the cast
            // matches.
            var currentButton = (Button)sender;
            ViewUtils.ClosePopup(this, currentButton.Tag);
        }
    }
}
