/*
 * Sets up the photo grid control `mic` when the view loads and handles a few UI events.
 * `WhenLoaded` pulls the order view state from the navigator and prepares `mic` in order: grid
 * size, layout, preview mode, photo loader, filter, restored selection and sorting. It then
 * subscribes to `StatusChanged`, so later grid-size changes are saved back into `EditPhotosState`
 * and restored on the next load. A disposable helper builds and removes printer caches for a
 * session's output profiles. Three controller subclasses tune the view's behaviour by overriding
 * properties and choosing the default media filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ValnoRa.Base;
using ValnoRa.Base.Components;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using Image = System.Windows.Controls.Image;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class EditPhotosView : UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor,
       IEditPhotosContainer
    {
        #region Events

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            #region Set External container

            // Runs on every Loaded event, before the `loaded` guard, so the container is
            // registered again each time the view is shown.
            CurrentEditPhotosView = this;

            #endregion Set External container



            #region Set Focus

            mic.Focus();
            ApplicationKeyManager.Resume();

            #endregion Set Focus



            #region Adjust mouse

            // Also runs on every load, so the Photo Journal Board mouse-wheel mode is re-applied
            // after returning to the view.
            if (controller.ShowPJP)
                EditImageControl.IsMouseWheelEnabledWithoutKeyGlobal = true;

            #endregion



            // Everything after this guard runs once per view instance. The focus, key-manager and
            // container steps above repeat on each Loaded event.
            if (loaded)
                return;

            #region Get Navigator

            var navigator = this.GetViewNavigator<OrderViewState>();
            // Returns before `loaded` is set, so a later Loaded event can retry the setup once a
            // navigator is available.
            if (navigator == null)
                return;

            #endregion


            #region Load Event Tags:

            // The Tag tab is added only when the controller allows it and the current event
            // supports tags. The `loaded` guard keeps it from being added twice.
            if (controller.DisplayEventTagsController && navigator.ViewState.UnitOfWork.GetCurrentEvent().SupportsEventTags)
            {
                foreach (var tab in this.CommandsBorder.GetVisualChildren<TabControl>())
                {
                    // Tab controls are matched by their Tag text, ignoring case. Each match gets
                    // its own Tag tab, and `tagsControl` ends up referring to the last one
                    // created.
                    if (tab.Tag != null && tab.Tag.ToString().Equals("MainTabControl", StringComparison.OrdinalIgnoreCase))
                    {
                        tagsControl = new EditPhotosEventTagsControl(navigator.ViewState.UnitOfWork);

                        var tabItem = new TabItem();
                        tabItem.Header = "Tag";
                        tabItem.Content = tagsControl;
                        tab.Items.Add(tabItem);
                    }
                }
            }

            #endregion



            loaded = true;

            #region Set Rows and Columns

            // A saved row count above zero means the view was visited before, so the saved grid is
            // restored in place of the settings.
            if (navigator.ViewState.EditPhotosState.Rows > 0)
            {
                mic.Rows = navigator.ViewState.EditPhotosState.Rows;
                mic.Columns = navigator.ViewState.EditPhotosState.Columns;
            }
            else
            {
                // Settings are chosen in this order: both sizes, then columns alone, then rows
                // alone, then the resource default. For example, columns 4 and rows 0 give 4
                // columns, and the rows are calculated automatically.
                var appSettings = DiLandApp.Core.Settings;
                // Same size settings has priority!!!
                if (appSettings.EditPhotosColumns > 0 && appSettings.EditPhotosRows > 0)
                {
                    mic.Columns = appSettings.EditPhotosColumns;
                    mic.Rows = appSettings.EditPhotosRows;
                }
                else if (appSettings.EditPhotosColumns > 0)
                {
                    mic.Columns = appSettings.EditPhotosColumns;
                    mic.AutoCalcRows();
                }
                else if (appSettings.EditPhotosRows > 0)
                {
                    mic.Rows = appSettings.EditPhotosRows;
                    mic.AutoCalcColumns();
                }
                else
                {
                    mic.Columns = (int)this.FindResource("EditPhotosColumns");
                    mic.AutoCalcRows();
                }
            }

            //Photo Journal Board:

            if (controller.ShowPJP)
            {
                // The Photo Journal Board overrides every size chosen above with a fixed 3 × 2
                // grid.
                mic.Columns = 3;
                mic.Rows = 2;
            }

            #endregion

            #region Set Layout

            // With a vertical aspect ratio, both panels dock to the bottom in place of their
            // default docking.
            var isVertical = (bool)this.FindResource("IsAspectRatioVertical");
            if (isVertical)
            {
                DockPanel.SetDock(CommandsPanel, Dock.Bottom);
                DockPanel.SetDock(EditPhotoPanel, Dock.Bottom);
            };

            #endregion




            #region Check PreviewMode for all photos

            // Preview mode is set on each photo in the loader before the loader is handed to
            // `mic`.
            foreach (var p in navigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>())
            {
                p.PreviewMode = controller.PreviewMode;
            }

            #endregion


            #region Set the photos loader
            mic.Loader = navigator.ViewState.PhotoLoader;
            #endregion

            #region Apply Filter

            // The saved selection is cleared in the state so it is used only once. It is kept here
            // so it can be re-selected after filtering.
            var lastSelected = navigator.ViewState.LastSelectedPhoto;
            navigator.ViewState.LastSelectedPhoto = null;

            var filter = controller.GetDefaultMediaFilter(navigator.ViewState);
            mic.ApplyFilter(filter);

            if (lastSelected != null)
            {
                mic.SelectedItems.Add(lastSelected);
                CheckSelection();
            }

            #endregion

            #region Apply Sorting

            // If photos are sorted, they are ordered by `Position`. For the print-tool product
            // family, they are ordered by the product's place in `SequenceOfProductSelection`.
            // Otherwise they are ordered by `SortId`.
            if (navigator.ViewState.Sorted)
                mic.ApplySortByFunctions(true, false, x => x.Position);
            else if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
                mic.ApplySortByFunctions(true, false, x => navigator.ViewState.SequenceOfProductSelection.IndexOf(x.Product));
            }
            else
                mic.ApplySortByFunctions(true, false, x => x.SortId);

            #endregion

            #region Apply PJP Settings

            if (controller.ShowPJP)
            {
                mic.MediaItemControlStyle = (Style) this.FindResource("PJPPhotoItemControl");
            }

            #endregion


            #region Update interface

            // Brings the restored selection into view, then refreshes the position labels and the
            // selection-dependent commands.
            mic.UpdateView(lastSelected, true);
            UpdateCurrentPhotoPositions();
            CheckSelection();

            #endregion

            #region Adjust Sorting

            //NOTE: IF photos are not sorted, sort-positions must ever be updated 
            // to be started at 1 and be consistent with the visible position
            if (!navigator.ViewState.Sorted)
            {
                // Unsorted photos are renumbered in filtered order. For example, three visible
                // photos get positions 1, 2 and 3.
                var count = 0;
                foreach (var p in mic.CurrentFilter.GetFilteredItems())
                    p.Position = (++count);
            }

            #endregion

            #region Activate updates

            // Attached only after the grid is fully set up, so status changes raised during setup
            // are not written back to the view state.
            mic.StatusChanged += WhenStatusChanged;

            #endregion

            UpdatePrice();

            // The customer monitor shows the element `borderc`.
            this.customerMonitor = navigator.ViewState.GetCustomerMonitor();
            this.customerMonitor.ShowElement(borderc);

            // Controllers that work only in edit mode go straight into crop editing.
            if (controller.OnlyInEditMode)
                SwitchToEdit(SwitchType.Crop);

            mic.ResetSelection();

            // Checks the opened photos and, through `ViewUtils`, shows the quantity-multiple
            // warning for them.
            var openedPhotos = mic.GetOpenedItems<PhotoItem>();
            ViewUtils.ShowQuantityMultipleWarning(this, openedPhotos);
        }

        private void WhenPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowDoublePhotoControl();
        }

        private void WhenSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CheckSelection();
            ApplicationKeyManager.Resume();
        }

        /// <summary>
        /// Saves the current grid size into the view state so the next load restores it. Sizes
        /// changed while editing are not saved.
        /// </summary>
        private void WhenStatusChanged(object sender, EventArgs e)
        {
            var navigator = this.GetViewNavigator<OrderViewState>();
            if (navigator != null && !this.isInEditing)
            {
                navigator.ViewState.EditPhotosState.Rows = mic.Rows;
                navigator.ViewState.EditPhotosState.Columns = mic.Columns;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Remembers the first visible item so the zoomed grid can keep it in view, then
        /// re-optimizes all photos for the new size.
        /// </summary>
        private void ZoomIn()
        {
            var lastVisibleItem = mic.FirstVisibleItem;
            mic.ZoomIn();

            mic.UpdateView(lastVisibleItem, false);

            OptimizeAllPhotos();
        }

        /// <summary>
        /// Same steps as `ZoomIn`, but zooming out.
        /// </summary>
        private void ZoomOut()
        {
            var lastVisibleItem = mic.FirstVisibleItem;
            mic.ZoomOut();

            mic.UpdateView(lastVisibleItem, false);

            OptimizeAllPhotos();
        }

        #endregion



        #region Class CacheOfPrinterContext

        /// <summary>
        /// Creates printer caches on every output profile of the session in the constructor and
        /// deletes them in `Dispose`. Wrapping it in a using block limits the caches to that scope.
        /// </summary>
        private class CacheOfPrinterContext : IDisposable
        {
            private readonly ICollection<OutputProfile> outputProfiles;

            public CacheOfPrinterContext(Session session)
            {
                outputProfiles = session.GetOutputProfiles();

                outputProfiles.ForEach(x => x.CreateCacheOfPrinters());
            }

            #region IDisposable Members

            public void Dispose()
            {
                outputProfiles.ForEach(x => x.DeleteCacheOfPrinters());
            }

            #endregion
        }

        #endregion

        #region Enums

        private enum ActionOnKeyUp
        {
            None = 0,
            NewPreset = 1,
        }

        private enum ApplyCommandsModification
        {
            Replace = 0,
            Enqueue = 1,
            Remove = 2,
        }

        private enum PhotoItemActionDestination
        {
            SelectedPhotos = 0,
            NextPhotos = 1,
            AllPhotos = 2,
            PhotosToOptimize = 3,
        }

        #endregion
    }



    #region Support Classes

    /// <summary>
    /// Controller for editing an order's photos. Selection mode is Multiple when multi-photo
    /// editing is enabled in settings, otherwise Extended.
    /// </summary>
    public class OrderEditPhotosViewController : EditPhotosViewController
    {
        #region Properties

        public override SelectionMode InitialSelectionMode
        {
            get
            {
                return DiLandApp.Core.Settings.IsEditOfMultiPhotosEnabled ? SelectionMode.Multiple : SelectionMode.Extended;
            }
        }

        public override bool OnlyInEditMode { get { return base.OnlyInEditMode; } }

        public override PhotoPreviewMode PreviewMode { get { return PhotoPreviewMode.Zoom; } }

        public override bool ShowCommandsBorder { get { return false; } }

        #endregion

        #region Methods

        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            // Narrows the photos by the state's product, paper type and current order line.
            return new AllSelectedPhotosMediaFilter(state.PhotoLoader, state.FilterByProduct, state.FilterByPaperType,
                                                    state.CurrentOrderLineGuid, true);
        }

        #endregion
    }

    /// <summary>
    /// Controller for event photos: it adds event photos, hides the toolbar and confirm commands,
    /// and shows the commands border.
    /// </summary>
    public class OrderEventPhotosEditPhotosViewController : EditPhotosViewController
    {
        #region Properties

        public override AddPhotosStrategy AddPhotosStrategy { get { return AddPhotosStrategy.AddEventPhotos; } }

        public override bool DisplayToolbar { get { return false; } }

        public override PhotoPreviewMode PreviewMode { get { return PhotoPreviewMode.LiveSettings; } }

        public override bool ShowCommandsBorder { get { return true; } }

        public override bool ShowConfirmCommands { get { return false; } }

        #endregion

        #region Methods

        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            // Passes null for every criterion except the loader.
            return new AllSelectedPhotosMediaFilter(state.PhotoLoader, null, null, null, null);
        }

        #endregion
    }

    /// <summary>
    /// Controller for the Photo Journal Board. `ShowPJP` makes `WhenLoaded` use the fixed 3 × 2
    /// grid, the PJP item style and mouse-wheel mode.
    /// </summary>
    public class PJPEditPhotosViewController : EditPhotosViewController
    {
        #region Properties

        public override bool DisplayToolbar { get { return false; } }

        public override bool OnlyInEditMode { get { return false; } }

        public override bool OpenPhotoOnDoubleClick { get { return true; } }

        public override PhotoPreviewMode PreviewMode { get { return PhotoPreviewMode.Normal; } }

        public override bool ShowCommandsBorder { get { return false; } }

        public override bool ShowCommandsPanel { get { return false; } }

        public override bool ShowDoNotApplyCropWarning { get { return false; } }

        public override bool ShowPJP { get { return true; } }

        #endregion

        #region Methods

        public override MediaFilter GetDefaultMediaFilter(OrderViewState state)
        {
            // Narrows photos by product only, leaving the other criteria null.
            return new AllSelectedPhotosMediaFilter(state.PhotoLoader, state.FilterByProduct, null, null, null);
        }

        #endregion
    }

    #endregion


}
