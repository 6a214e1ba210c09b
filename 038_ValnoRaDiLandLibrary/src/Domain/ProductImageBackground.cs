using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// An image of the backgrounds folder as the background of pages.
    /// </summary>
    public class ProductImageBackground : ProductBackground
    {
        public ProductImageBackground(Session session)
            : base(session)
        { }

        [Exportable(FileInFolder = "Backgrounds")]
        public string BackgroundImage
        {
            get { return GetPropertyValue<string>("BackgroundImage"); }
            set { SetPropertyValue("BackgroundImage", value); }
        }

        public override FrameworkElement GetGraphic()
        {
            var file = DiLandRepository.Current.BackgroundsDirectory.GetChildFile(BackgroundImage);
            return new Image { Source = file.Exists ? ImagingUtils.GetBitmapImage(file.FullName, true) : null, Stretch = Stretch.UniformToFill };
        }
    }
}
