/*
 * Asks the user for the product and optional frame to use for horizontal photos and for vertical
 * photos, and stores them in the view state's ImportEventPhotosParams. OnApplyTemplate finds the
 * container part and OnLoaded builds the selector for the current event inside it. Confirm
 * validates the selector's values and copies them, so it relies on OnLoaded having run first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class SelectEventPhotoAcquisitionProductsAndFramesView : OrderViewBase, IConfirmable
    {
        static SelectEventPhotoAcquisitionProductsAndFramesView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof( SelectEventPhotoAcquisitionProductsAndFramesView ), new FrameworkPropertyMetadata( typeof( SelectEventPhotoAcquisitionProductsAndFramesView ) ) );
        }

        public SelectEventPhotoAcquisitionProductsAndFramesView()
            : base( null )
        {
        }
        
        /// <summary>
        /// Both products are required: if either is null, a message looked up by resource key is
        /// shown and false is returned with nothing stored. Frames are copied even when null.
        /// </summary>
        public bool Confirm()
        {
            SelectHorizontalAndVerticalProductsAndFramesControl horizontalAndVerticalProductsAndFramesControl = selectHorizontalAndVerticalProductsAndFramesControl;
            if (horizontalAndVerticalProductsAndFramesControl.ProductForHorizontalPhotos == null || horizontalAndVerticalProductsAndFramesControl.ProductForVerticalPhotos == null) {
                ViewUtils.DisplayMessage(this, "S_Views_SelectEventPhotoProductsAndFrames_ProductsAreMandatory");
                return false;
            }

            ViewNavigator.ViewState.ImportEventPhotosParams.ProductForHorizontalPhotos = horizontalAndVerticalProductsAndFramesControl.ProductForHorizontalPhotos;
            ViewNavigator.ViewState.ImportEventPhotosParams.FrameForHorizontalPhotos = horizontalAndVerticalProductsAndFramesControl.FrameForHorizontalPhotos;
            
            ViewNavigator.ViewState.ImportEventPhotosParams.ProductForVerticalPhotos = horizontalAndVerticalProductsAndFramesControl.ProductForVerticalPhotos;
            ViewNavigator.ViewState.ImportEventPhotosParams.FrameForVerticalPhotos = horizontalAndVerticalProductsAndFramesControl.FrameForVerticalPhotos;

            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Direct cast: the template must provide a ContentControl named PART_Container, and a
            // part of another type throws here.
            contentControl = (ContentControl)GetTemplateChild("PART_Container");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            UnitOfWork unitOfWork = ViewState.UnitOfWork;
            Event currentEvent = DomainHelper.GetCurrentEvent(unitOfWork);
            // A new selector is created on each load, and only the current event is passed to it.
            selectHorizontalAndVerticalProductsAndFramesControl = new SelectHorizontalAndVerticalProductsAndFramesControl(currentEvent);
            contentControl.Content = selectHorizontalAndVerticalProductsAndFramesControl;
        }
        
        private ContentControl contentControl;
        private SelectHorizontalAndVerticalProductsAndFramesControl selectHorizontalAndVerticalProductsAndFramesControl;
    }
}
