/*
 * Lets the customer select photos for the current product, with the accepted count taken from the
 * product and the order line context. Display decides whether the view is needed at all. It skips
 * the view when there is no loader or the product accepts zero photos. For some system flags, or a
 * no-image source, it waits for all media to load and auto-selects every photo when their count
 * fits the range. GetInitialDisplayMessage builds its prompt from the same range, and
 * GetOrderContent builds the standard view or the Lanrenex view.
 */
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectPhotosViewStep : OrderViewStep
    {
        #region Campi

        /// <summary>
        /// Passed unchanged to whichever view is built.
        /// </summary>
        private readonly PhotoPreviewMode previewMode;

        #endregion

        #region Proprietà

        /// <summary>
        /// Null leaves the quantity rule to the product; a value overrides that rule in
        /// GetOrderContent.
        /// </summary>
        public Boolean? CanChangeQuantity { get; set; }
        public Boolean CanRotatePhotos { get; set; }

        #endregion

        #region Costruttori

        public SelectPhotosViewStep(PhotoPreviewMode previewMode = PhotoPreviewMode.Default)
        {
            Title = "S_Views_SelectPhotos_Title";
            this.previewMode = previewMode;
        }

        #endregion
        #region Metodi

        /// <summary>
        /// Gives no prompt while photos are being added or for non-composition products. For KIS,
        /// or for a quick book in this tool family, a product message with content comes first.
        /// Otherwise the prompt follows the range: 1..1 gives the one-photo key, 4..4 asks for 4,
        /// Int32.MinValue..10 gives at most 10, 2..Int32.MaxValue gives at least 2, and 2..20 names
        /// both bounds.
        /// </summary>
        public override String GetInitialDisplayMessage()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.IsAddingPhotos)
                return null;
            if (viewState.IsProductSelected && viewState.Product != null && viewState.Product.IsComposition)
            {
                if (DiLandApp.Core.SystemSettings.IsKis)
                {
                    String message = viewState.Product.GetSelectPhotosInitialMessage();
                    if (StringUtils.HasContent(message))
                        return message;
                }
                else if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct &&
                         viewState.Product is QuickBookProduct)
                {
                    String message = viewState.Product.GetSelectPhotosInitialMessage();
                    if (StringUtils.HasContent(message))
                        return message;
                }

                OrderLineContext orderLineContext = viewState.GetOrderLineContext();
                Base.Range<Int32> rangeOfPhotos = viewState.Product.GetRangeOfAcceptedPhotos(orderLineContext);
                // Equal bounds are tested first, then an open lower bound, so a range open at both
                // ends gets the at-most text with Int32.MaxValue.
                if (rangeOfPhotos.Minimum == rangeOfPhotos.Maximum)
                {
                    if (rangeOfPhotos.Minimum == 1)
                        return "S_Views_SelectPhotos_InitialMessage_SelectOnePhoto";
                    else
                        return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectNPhotos", rangeOfPhotos.Minimum);
                }
                else if (rangeOfPhotos.Minimum == Int32.MinValue)
                {
                    return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectMaxPhotos", rangeOfPhotos.Maximum);
                }
                else if (rangeOfPhotos.Maximum == Int32.MaxValue)
                {
                    return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectMinPhotos", rangeOfPhotos.Minimum);
                }
                else
                {
                    return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectRangeOfPhotos", rangeOfPhotos.Minimum, rangeOfPhotos.Maximum);
                }
            }
            return null;
        }

        /// <summary>
        /// The prompt must be closed by hand only for big-format quick layout quick books in this
        /// tool family.
        /// </summary>
        public override Boolean HasToManuallyCloseInitialDisplayMessage()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            QuickBookProduct quickBookProduct = viewState.Product as QuickBookProduct;
            if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && quickBookProduct != null && quickBookProduct.QuickBookStyle == QuickBookStyle.BigFormatQuickLayout)
                return true;
            return false;
        }

        public override void PassThrough()
        {
            base.PassThrough();
            ViewNavigator.ViewState.StepNumber = 3;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_selezioneFoto";
        }

        protected override Boolean Display()
        {
            var viewState = ViewNavigator.ViewState;
            var photoLoader = viewState.PhotoLoader;
            // Without a loader there are no photos to pick, so the step is skipped.
            if (photoLoader == null)
                return false;
            if (viewState.Product != null)
            {
                var orderLineContext = viewState.GetOrderLineContext();
                var rangeOfPhotos = viewState.Product.GetRangeOfAcceptedPhotos(orderLineContext);
                // A product that accepts exactly zero photos skips selection.
                if (rangeOfPhotos.Minimum == 0 && rangeOfPhotos.Maximum == 0)
                    return false;
            }
            // A no-image source takes the auto-select path whatever the system flags or the adding
            // state are.
            var autoSelectPhotos = viewState.PhotoSource is NoImagePhotoSource;
            if (DiLandApp.Core.SystemSettings.IsKis || DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio || DiLandApp.Core.SystemSettings.IsAlviVik || autoSelectPhotos)
            {
                // For the flagged systems, auto-selection happens only on a fresh order, not while
                // photos or products are being added.
                if (autoSelectPhotos || (!viewState.IsAddingPhotos && !viewState.IsAddingProducts))
                {
                    var rangeOfPhotos = GetRangeOfAcceptedPhotos();
                    var photoSource = viewState.PhotoSource;
                    if (photoSource != null && photoSource.AutoSelectPhotos)
                    {
                        // Blocks until the root media group, and then each group listed in the
                        // loader at this moment, signals that its items were added, so the photo
                        // count below is complete.
                        viewState.MediaGroup.ItemsAddedWaitHandle.WaitOne();
                        var groups = viewState.PhotoLoader.Items.OfType<MediaGroup>().ToList();
                        groups.ForEach(x => x.ItemsAddedWaitHandle.WaitOne());
                        var photos = viewState.PhotoLoader.Items.OfType<PhotoItem>().ToList();
                        // When the count fits the range, or the source is no-image, all photos not
                        // already selected are added and the view is skipped. For example, a range
                        // of 1..Int32.MaxValue with 3 photos selects all 3. Any other count shows
                        // the view.
                        if (rangeOfPhotos.Contains(photos.Count) || photoSource is NoImagePhotoSource)
                        {
                            foreach (var photo in photos)
                            {
                                if (!viewState.SelectedPhotos.Contains(photo))
                                    viewState.SelectedPhotos.Add(photo);
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            // These defaults of 1 to Int32.MaxValue apply when no product is selected.
            var rangeOfAcceptedPhotos = new Base.Range<Int32>(1, Int32.MaxValue);
            var effectiveRangeOfAcceptedPhotos = new Base.Range<Int32>(1, Int32.MaxValue);
            OrderViewState viewState = ViewNavigator.ViewState;
            // Composition products get ranges for the current order line context; other products
            // are asked with a null context.
            if (viewState.IsProductSelected && viewState.Product != null && viewState.Product.IsComposition)
            {
                OrderLineContext orderLineContext = viewState.GetOrderLineContext();
                rangeOfAcceptedPhotos = viewState.Product.GetRangeOfAcceptedPhotos(orderLineContext);
                effectiveRangeOfAcceptedPhotos = viewState.Product.GetEffectiveRangeOfAcceptedPhotos(orderLineContext);
            }
            else if (viewState.IsProductSelected && viewState.Product != null)
            {
                rangeOfAcceptedPhotos = viewState.Product.GetRangeOfAcceptedPhotos(null);
                effectiveRangeOfAcceptedPhotos = viewState.Product.GetEffectiveRangeOfAcceptedPhotos(null);
            }
            // Quantity is editable when there is no product, for non-composition products, or when
            // the product always allows it. A composition product without that flag gets false
            // unless CanChangeQuantity is set.
            Boolean canChangeQuantity = viewState.Product == null || !viewState.Product.IsComposition || viewState.Product.AlwaysCanChangeQuantity;
            if (CanChangeQuantity.HasValue)
                canChangeQuantity = CanChangeQuantity.Value;
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                // On Lanrenex with the Lanledor, quantity is never editable, and this overrides
                // the CanChangeQuantity property.
                if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
                    canChangeQuantity = false;
                // Only the Lanrenex view receives the effective range as well.
                var view = new LanrenexSelectPhotosView(previewMode, rangeOfAcceptedPhotos, effectiveRangeOfAcceptedPhotos, canChangeQuantity, null, false);
                view.CanRotatePhotos = CanRotatePhotos;
                return view;
            }
            else
            {
                var view = new SelectPhotosView(previewMode, rangeOfAcceptedPhotos, canChangeQuantity, null, false);
                view.CanRotatePhotos = CanRotatePhotos;
                return view;
            }
        }

        /// <summary>
        /// Applies the same range choice as GetOrderContent, for Display's auto-selection. Without
        /// a selected product the range is 1 to Int32.MaxValue.
        /// </summary>
        private Base.Range<Int32> GetRangeOfAcceptedPhotos()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.IsProductSelected && viewState.Product != null && viewState.Product.IsComposition)
            {
                OrderLineContext orderLineContext = viewState.GetOrderLineContext();
                return viewState.Product.GetRangeOfAcceptedPhotos(orderLineContext);
            }
            if (viewState.IsProductSelected && viewState.Product != null)
            {
                return viewState.Product.GetRangeOfAcceptedPhotos(null);
            }
            return new Base.Range<Int32>(1, Int32.MaxValue);
        }

        #endregion
    }
}
