/*
 * Wires a crop-editing view's named commands to the embedded crop image control, so moving,
 * resizing, rotating and resetting the crop are each one delegated call. Opening the crop context
 * menu first sets the visibility of four crop-apply menu items from the bound photo's product
 * frame. Only then does it show the menu next to the edit button.
 */
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Controls {
    public partial class EditPhotoCropControl {
        /// <summary>
        /// Registered with a null default, so Photo stays null until a binding or caller sets it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PhotoProperty = System.Windows.DependencyProperty.Register(
            "Photo", typeof(PhotoItem), typeof(EditPhotoCropControl), new System.Windows.UIPropertyMetadata(null));

        private readonly CommandRegistry commandRegistry;

        public PhotoItem Photo {
            get { return (PhotoItem)GetValue(PhotoProperty); }
            set { SetValue(PhotoProperty, value); }
        }

        public EditPhotoCropControl() {
            InitializeComponent();

            // The registry is built with this control as owner before any command name is added,
            // and the field keeps it for the control's lifetime.
            commandRegistry = new CommandRegistry(this);

            commandRegistry.Register("MoveCropToUp", () => CropEditImageControl.MoveCropToUp());
            commandRegistry.Register("MoveCropToDown", () => CropEditImageControl.MoveCropToDown());
            commandRegistry.Register("MoveCropToLeft", () => CropEditImageControl.MoveCropToLeft());
            commandRegistry.Register("MoveCropToRight", () => CropEditImageControl.MoveCropToRight());
            commandRegistry.Register("IncrementCropSize", () => CropEditImageControl.ZoomIn());
            commandRegistry.Register("DecrementCropSize", () => CropEditImageControl.ZoomOut());
            commandRegistry.Register("RotateCrop", () => CropEditImageControl.RotateCrop());
            commandRegistry.Register("ResetCrop", () => CropEditImageControl.ResetCrop());
            // The lambda reads EditCroppingPhotoButton when the command runs, not when it is
            // registered.
            commandRegistry.Register("ShowEditCropContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(EditCroppingPhotoButton));
        }

        private void CheckMenuVisibilitiesAndOpenContextMenu(Button button) {
            // Photo is dereferenced directly, so the command expects a photo to be set by the time
            // it runs.
            bool productIsSet = Photo.ProductFrame != null;
            // With a product frame set, all four apply/do-not-apply items are collapsed; with
            // none, all four are visible.
            System.Windows.Visibility vis = productIsSet ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            new System.Collections.Generic.List<MenuItem> {
                this.DoNotApplyCropForAllMenuItem,
                this.ApplyCropForAllMenuItem,
                this.DoNotApplyCropMenuItem,
                this.ApplyCropMenuItem
            }.ForEach(new System.Action<MenuItem>((MenuItem m) => m.Visibility = vis));

            // The menu opens only after the visibilities are set, so it shows the current state.
            ViewUtils.OpenContextMenu(button);
        }

    }
}
