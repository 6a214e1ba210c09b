/*
 * Chooses the product frame for the current product, either by letting the user pick from the
 * product's frame category or by deciding without showing the step. When it decides, it fills both
 * the landscape and vertical frames in the view state and Display returns false. A user pick sets
 * only ProductFrame, and passing through clears both. Button previews come from the base context,
 * a frame's default icon, or up to three icons of a category's frames.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectProductFrameViewStep : SelectOptionViewStep
    {
        /// <summary>
        /// Returns true, and with a null argument SelectOption leaves ProductFrame null.
        /// </summary>
        protected override bool SupportsNullArgument
        {
            get { return true; }
        }

        public SelectProductFrameViewStep()
        {
            Title = "S_Views_SelectProductFrame_Title";
        }

        public override void PassThrough()
        {
            base.PassThrough();
            ViewNavigator.ViewState.ProductFrame = null;
            ViewNavigator.ViewState.VerticalProductFrame = null;
        }

        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product;
            // Only frames the product accepts as valid are offered from its frame category.
            AddOptionsFromPresentationCategory(add, product.GetFramePresentationCategory(),
                (obj) => product.IsValidProductFrame((ProductFrame) obj));
        }

        protected override bool Display()
        {
            var viewState = ViewNavigator.ViewState;
            Product product = viewState.Product;

            // In event kiosk mode with default frames, the channel's defaults for a 1500x1000
            // landscape size and a 1000x1500 portrait size are taken and the step is skipped.
            if ((DiLandApp.Core.Settings.KioskMode == KioskMode.Event) && DiLandApp.Core.Settings.EventModeUseDefaultFrames)
            { 
                viewState.ProductFrame = product.DefaultOutputProfileChannel.GetDefaultFrameByOrientation(1500, 1000);
                viewState.VerticalProductFrame = product.DefaultOutputProfileChannel.GetDefaultFrameByOrientation(1000, 1500);
                return false;
            }


            // Otherwise the product's own defaults are tried with the same two sizes, and either
            // one being found is enough to skip the step.
            var horProduct = product.GetDefaultFrameByOrientation(1500, 1000);
            var verProduct = product.GetDefaultFrameByOrientation(1000, 1500);

            if ((horProduct != null) || (verProduct != null))
            {                
                viewState.ProductFrame = horProduct;
                viewState.VerticalProductFrame = verProduct;
                return false;
            }

            if (product.HasFrames)
            {
                var photoItem = viewState.SelectedPhotos.FirstOrDefault();
                if (photoItem != null)
                {
                    PresentationCategory category = product.GetFramePresentationCategory();
                    var frames = category.GetAllChildrenByType<ProductFrame>(false);
                    var stdFrames = category.GetAllChildrenByType<StandardProductFrame>(false);
                    // Automatic choice applies only when every frame in the category is a standard
                    // frame and there are exactly two of them, each sized for the first selected
                    // photo.
                    if (frames.Count == stdFrames.Count)
                    {
                        if (stdFrames.Count == 2)
                        {
                            var frame1 = stdFrames.First();
                            var frame2 = stdFrames.Last();
                            Size size1 = frame1.GetFrameSize(product, product.DefaultOutputProfileChannel, photoItem.PixelSize);
                            Size size2 = frame2.GetFrameSize(product, product.DefaultOutputProfileChannel, photoItem.PixelSize);
                            // Example: if frame1 measures 1800x1200 and frame2 1200x1800 and
                            // HaveSameOrientations reports false, frame1 is wider than tall, so it
                            // becomes ProductFrame and frame2 becomes VerticalProductFrame.
                            if (!SizeUtils.HaveSameOrientations(size1, size2))
                            {
                                if (size1.Width > size1.Height)
                                {
                                    viewState.ProductFrame = frame1;
                                    viewState.VerticalProductFrame = frame2;
                                }
                                else
                                {
                                    viewState.ProductFrame = frame2;
                                    viewState.VerticalProductFrame = frame1;
                                }
                                return false;
                            }
                        }
                    }
                }
            }

            // Reached when no automatic choice was made, and the step is shown only if the product
            // has frames.
            return product.HasFrames;
        }

        protected override ButtonContentContext GetUpdatedButtonContentContext(PresentationItem sourceItem, ButtonContentContext defaultContext)
        {
            var context = base.GetUpdatedButtonContentContext(sourceItem, defaultContext);
            // A preview image from the base context wins and is returned unchanged.
            if (context.HasPreviewImage) return context;

            var frame = sourceItem as ProductFrame;
            if (frame != null)
            {
                // GetFramePreviewControl returns null, so frames fall back to their default icon
                // here.
                context.PreviewControl = GetFramePreviewControl(frame);
                if (context.PreviewControl == null)
                {
                    context.Icon = sourceItem.GetDefaultIcon();
                }
            }
            else if (sourceItem is PresentationCategory)
            {
                var category = (PresentationCategory)sourceItem;
                const int MAX_FRAMES_TO_VIEW = 3;
                var panel = new WrapPanel()
                {
                    Margin = new Thickness(10),
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // A category shows at most three frame icons, in sorted order. Categories without
                // frame children keep the default context.
                var sortedChildren = category.GetSortedChildren().OfType<ProductFrame>().Take(MAX_FRAMES_TO_VIEW).ToList();
                if (sortedChildren.Count > 0)
                {
                    foreach (var productFrame in sortedChildren)
                    {
                        Image img = new Image()
                        {
                            Source = productFrame.GetDefaultIcon(),
                            Margin = new Thickness(10)
                        };
                        panel.Children.Add(img);
                    }
                    context.PreviewControl = panel;
                }
            }

            return context;
        }

        protected override void SelectOption(object argument)
        {
            // A null or non-frame argument leaves ProductFrame null, and VerticalProductFrame is
            // not touched here.
            ViewNavigator.ViewState.ProductFrame = argument as ProductFrame;
            ViewNavigator.ActivateNextView();
        }

        private FrameworkElement GetFramePreviewControl(ProductFrame frame)
        {
            return null;
        }
    }
}
