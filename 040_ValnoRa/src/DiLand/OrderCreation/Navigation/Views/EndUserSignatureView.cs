using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// The customer signs on the screen; going on saves the signature as the order's signature
    /// file, sent with the passport photo. Without a signature the view does not let go.
    /// </summary>
    public class EndUserSignatureView : OrderViewBase, IConfirmable
    {
        private readonly InkCanvas inkCanvas = new InkCanvas { Background = Brushes.White, Width = 780, Height = 200 };

        public EndUserSignatureView()
        {
            this.Content = this.inkCanvas;
        }

        public bool Confirm()
        {
            if (this.inkCanvas.Strokes.Count == 0)
            {
                return false;
            }

            var file = this.ViewState.Order.EndUserSignatureFile;
            file.Parent.Require();
            this.inkCanvas.SaveToFileAsPng(96, 96, file.FullName);
            return true;
        }
    }
}
