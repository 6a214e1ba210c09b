/*
 * Shows an order summary popup with three named commands, each of which closes the popup with its
 * own result. The result tells checkout, add-to-cart and cancel apart. The registry is tied to
 * this control and gets its names after InitializeComponent.
 */
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for LanrenexOrderSummaryConfirmationControl.xaml
    /// </summary>
    public partial class LanrenexOrderSummaryConfirmationControl : UserControl
    {
        private readonly CommandRegistry registry;

        public LanrenexOrderSummaryConfirmationControl()
        {
            InitializeComponent();
            this.registry = new CommandRegistry(this);
            this.registry.Register("Checkout", 
                () => this.ClosePopup(LanrenexOrderSummaryConfirmationControlResult.Checkout));
            this.registry.Register("AddToCart", 
                () => this.ClosePopup(LanrenexOrderSummaryConfirmationControlResult.AddToCart));
            // The "Close" command reports Cancel, so closing the popup and cancelling give the
            // same result.
            this.registry.Register("Close", 
                () => this.ClosePopup(LanrenexOrderSummaryConfirmationControlResult.Cancel));
        }
    }
}
