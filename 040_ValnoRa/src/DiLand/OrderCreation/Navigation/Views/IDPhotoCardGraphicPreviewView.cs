using System.Windows.Controls;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Shows the ID card graphic of the order filled with the fields typed so far, as it will be
    /// printed.
    /// </summary>
    public class IDPhotoCardGraphicPreviewView : OrderViewBase
    {
        protected override void OnLoaded()
        {
            base.OnLoaded();

            var file = this.ViewState.Order.Directory.GetChildFile("IDPhotoCardGraphicPreview.jpg");
            file.Parent.Require();
            this.ViewState.IDPhotoCardGraphic.Render(this.ViewState.GetCurrentIDPhotoCardGraphicFields(), file.FullName);
            this.Content = new Image { Source = ImagingUtils.GetBitmapImage(file.FullName) };
        }
    }
}
