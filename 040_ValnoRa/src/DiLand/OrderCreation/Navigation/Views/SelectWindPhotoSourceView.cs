using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// The photo source screen of the Wind skin: its look and its buttons come from the skin's
    /// style for this type (the Default skin shipped here has none).
    /// </summary>
    public class SelectWindPhotoSourceView : OrderViewBase
    {
        static SelectWindPhotoSourceView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectWindPhotoSourceView), new FrameworkPropertyMetadata(typeof(SelectWindPhotoSourceView)));
        }
    }
}
