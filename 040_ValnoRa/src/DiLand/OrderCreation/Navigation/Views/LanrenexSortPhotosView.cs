/*
 * Shows every photo selected for the current order line so the user can arrange them, and records
 * on confirmation that sorting took place. OnApplyTemplate looks up the media control and the
 * toolbar in the template. OnLoaded, when an OrderViewState navigator is found, sets up the media
 * control's layout, loader, filter and sort, then clears the preview mode of opened items. Confirm
 * sets the shared Sorted flag, which OnLoaded reads on the next load to pick a position-based sort
 * over the default one. The registered commands send date and name sorting to the toolbar and
 * zooming to the media control.
 */
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class LanrenexSortPhotosView : OrderViewBase, IConfirmable
    {
        static LanrenexSortPhotosView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LanrenexSortPhotosView), new FrameworkPropertyMetadata(typeof (LanrenexSortPhotosView)));
        }

        private MediaItemsControl mic;
        private PhotosToolbarControl toolbar;

        public LanrenexSortPhotosView() : base(null)
        {
        }

        public bool Confirm()
        {
            var n = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (n != null)
            {
                n.ViewState.Sorted = true;
            }
            // Confirm always returns true, so leaving the view is never blocked; without a
            // navigator the Sorted flag is simply not set.
            return true; 
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.mic = this.GetTemplateChild("PART_MediaItemsControl") as MediaItemsControl;
            this.toolbar = this.GetTemplateChild("PART_Toolbar") as PhotosToolbarControl;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            var n = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (n != null)
            {
                // OnLoaded needs OnApplyTemplate to have found PART_MediaItemsControl, or this
                // line throws. It uses one column fewer than the "SelectPhotosColumns" resource: a
                // value of 5 gives 4 columns. The resource must be an int, or the cast throws.
                this.mic.Columns = (int) this.FindResource("SelectPhotosColumns") - 1;
                this.mic.AutoCalcRows();
                this.mic.Loader = n.ViewState.PhotoLoader;
                this.mic.ApplyFilter(new AllSelectedPhotosMediaFilter(n.ViewState.PhotoLoader, n.ViewState.Product,
                    null,
                    n.ViewState.CurrentOrderLineGuid));

                // Before the first confirmation, no key function is passed; after it, items are
                // sorted by Position, so the order the user saved is kept.
                if (!n.ViewState.Sorted)
                {
                    this.mic.ApplySortByFunctions(true, false);
                }
                else
                {
                    this.mic.ApplySortByFunctions(true, false,
                    x => x.Position);
                }

                this.mic.UpdateView();

                this.ChangePreviewMode(PhotoPreviewMode.None);
            }
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("OrderByDate",
                () => { this.toolbar.SortPhotosByDateTaken(true); });

            r.Register("OrderByName",
                () => { this.toolbar.SortPhotosByName(true); });

            r.Register("ZoomIn", () => { this.mic.AutoZoomIn(); });
            r.Register("ZoomOut", () => { this.mic.AutoZoomOut(); });
        }

        /// <summary>
        /// Applies the given mode to each PhotoItem the media control reports as opened; nothing
        /// happens when no navigator is found.
        /// </summary>
        private void ChangePreviewMode(PhotoPreviewMode newPreviewMode)
        {
            var n = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (n != null)
            {
                var allOpenedItems = this.mic.GetOpenedItems<PhotoItem>();
                foreach (var currI in allOpenedItems)
                {
                    currI.PreviewMode = newPreviewMode;
                }
            }
        }
    }
}
