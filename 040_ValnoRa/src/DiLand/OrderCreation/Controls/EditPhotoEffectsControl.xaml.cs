/*
 * A WPF user control whose XAML-built content is created in the constructor and which exposes a
 * bindable PhotoItem through the Photo dependency property.
 */
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for EditPhotoEffectsControl.xaml
    /// </summary>
    public partial class EditPhotoEffectsControl : UserControl
    {
        public EditPhotoEffectsControl()
        {
            InitializeComponent();
        }

        public PhotoItem Photo
        {
            get { return (PhotoItem)GetValue(PhotoProperty); }
            set { base.SetValue(PhotoProperty, value); }
        }

        /// <summary>
        /// The default is null, so Photo stays null until it is set or bound; with no change
        /// callback, this class does not react when the value changes.
        /// </summary>
        public static readonly DependencyProperty PhotoProperty
            = DependencyProperty.Register("Photo", typeof(PhotoItem), typeof(EditPhotoEffectsControl), new UIPropertyMetadata(null   ));
    }
}
