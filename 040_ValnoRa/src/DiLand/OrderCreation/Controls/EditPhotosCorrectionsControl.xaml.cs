/*
 * Creates the control by building its XAML parts, subscribing OnEvent through an event manager
 * kept in a field, then filling the correction controls and presets.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class EditPhotosCorrectionsControl : UserControl
    {
        private readonly EventAggregatorViewManager eventAggregatorViewManager;
        public EditPhotosCorrectionsControl()
        {
            InitializeComponent();
            eventAggregatorViewManager = new EventAggregatorViewManager(this, OnEvent);
            LoadCommands();
            LoadPresets();
        }
    }
}
