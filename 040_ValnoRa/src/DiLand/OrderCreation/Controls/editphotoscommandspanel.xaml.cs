/*
 * Switches a command panel among a default view, a corrections view and a products view in
 * response to keyboard input. Key A and key Q each show one alternative view, and the registered
 * key-up handler brings back the default view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Controls {
    public partial class EditPhotosCommandsPanel : UserControl {
        /// <summary>
        /// Kept in a field so the key bindings set up in the constructor stay reachable from this
        /// panel.
        /// </summary>
        private readonly ApplicationKeyManager applicationKeyManager;

        public EditPhotosCommandsPanel() {
            this.InitializeComponent();

            this.applicationKeyManager = new ApplicationKeyManager(this);
            this.applicationKeyManager.OnKeyDown(Key.A, SwitchToCorrections);
            this.applicationKeyManager.OnKeyDown(Key.Q, SwitchToProducts);
            // Registered without a key argument, unlike the two key-down bindings above.
            this.applicationKeyManager.OnKeyUp(this.SwitchToDefault);
        }

        /// <summary>
        /// Each switch method sets all three panels, leaving exactly one visible.
        /// </summary>
        private void SwitchToCorrections() {
            DefaultControl.Visibility = Visibility.Collapsed;
            CorrectionsControl.Visibility = Visibility.Visible;
            ProductsControl.Visibility = Visibility.Collapsed;
        }

        private void SwitchToDefault() {
            DefaultControl.Visibility = Visibility.Visible;
            CorrectionsControl.Visibility = Visibility.Collapsed;
            ProductsControl.Visibility = Visibility.Collapsed;
        }

        private void SwitchToProducts() {
            DefaultControl.Visibility = Visibility.Collapsed;
            CorrectionsControl.Visibility = Visibility.Collapsed;
            ProductsControl.Visibility = Visibility.Visible;
        }
    }
}
