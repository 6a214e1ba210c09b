/*
 * WPF view where an order's photos are reviewed before moving on: the user assigns products, paper
 * types and frames, changes quantities, clones photos and toggles two automatic image effects.
 * OnApplyTemplate must run first to bind the templated media grid, which most commands and helpers
 * read. OnLoaded then sizes the grid, attaches the photo loader shared through the navigator's
 * view state, applies filter and sort, and preselects photos not yet ordered. Commands registered
 * in RegisterCommands change PhotoItem state and then call UpdatePrice, which recomputes
 * NumberOfPrints and, when SupportsLanleDor is on, the remaining-prints message. Confirm validates
 * the selection and remaining prints, and Continue keeps only photos with a product and a positive
 * quantity selected before activating the next view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.LanrenexControls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Confirm and Cancel both return false; leaving the view is done by the navigator calls they
    /// make instead of by the return value.
    /// </summary>
    public class LanrenexEditPhotosView : OrderViewBase, IConfirmable, ICancellable
    {
        #region Constructors

        /// <summary>
        /// Sets a static PhotoItem property, so the value is shared by all code that reads it and
        /// is not reset when this view goes away.
        /// </summary>
        public LanrenexEditPhotosView() : base(null)
        {
            PhotoItem.GlobalShowCopies = true;
        }

        static LanrenexEditPhotosView()
        {
            // Points the default style key at this type so the theme template for this view is
            // used; OnApplyTemplate depends on that template to provide the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LanrenexEditPhotosView),
                                                     new FrameworkPropertyMetadata(
                                                         typeof (LanrenexEditPhotosView)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Visible only when SupportsLanleDor is off, the opposite of the setting check in
        /// RemainingPrintsMessageVisibility; it is read fresh on each get and raises no change
        /// notification.
        /// </summary>
        public Visibility ChangeVisVisibility
        {
            get
            {
                return DiLandApp.Core.SystemSettings.SupportsLanleDor ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Holds the sum computed in UpdatePrice; as a dependency property it can be bound directly
        /// from the template.
        /// </summary>
        public static readonly DependencyProperty NumberOfPrintsProperty =
            DependencyProperty.Register("NumberOfPrints", typeof (Int32), typeof (LanrenexEditPhotosView),
                                        new UIPropertyMetadata(0));

        public Int32 NumberOfPrints
        {
            get { return (Int32)GetValue(NumberOfPrintsProperty); }
            set { SetValue(NumberOfPrintsProperty, value); }
        }

        /// <summary>
        /// Shows the shared quantity when all selected photos agree, "+" when they differ, and
        /// empty text when nothing is selected or the template is not applied yet. For example
        /// quantities 2, 2, 2 give "2" and 2, 3 give "+". Change notification is raised by hand
        /// after selection or quantity changes.
        /// </summary>
        public String QuantityValue
        {
            get
            {
                if (mediaItemsControl != null)
                {
                    var selectedItems = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
                    if (selectedItems.Count > 0)
                    {
                        var firstQuantity = selectedItems.First().Quantity;
                        if (selectedItems.All(x => x.Quantity == firstQuantity))
                        {
                            return firstQuantity.ToString();
                        }
                        return "+";
                    }
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Built by UpdateAvailablePrints, which raises the change notification itself since this
        /// auto-property does not.
        /// </summary>
        public String RemainingPrintsMessage { get; set; }

        /// <summary>
        /// Needs both SupportsLanleDor and a non-blank message, so the empty message set by
        /// UpdateAvailablePrints when no channel is listed hides the panel.
        /// </summary>
        public Visibility RemainingPrintsMessageVisibility
        {
            get
            {
                return DiLandApp.Core.SystemSettings.SupportsLanleDor &&
                       StringUtils.HasContent(RemainingPrintsMessage) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Optional template part; when present, OnLoaded hands it to the customer monitor.
        /// </summary>
        private Border customerMonitorBorder;
        /// <summary>
        /// Starts as a NullCustomerMonitor and is replaced in OnLoaded only when the border part
        /// exists.
        /// </summary>
        private ICustomerMonitor customerMonitor = new NullCustomerMonitor();
        /// <summary>
        /// Set in OnApplyTemplate; QuantityValue and OnLoaded check it for null, the other members
        /// assume the template has been applied.
        /// </summary>
        private Controls.MediaItemsControl mediaItemsControl;
        /// <summary>
        /// Total from the previous UpdatePrice call, used only to tell whether the number of prints
        /// grew.
        /// </summary>
        private Int32 prevNumberOfPrints;
        private LanrenexButton selectOrUnselectAllButton;
        /// <summary>
        /// Remembers the last answer in the all-or-selected chooser: 1 means all opened photos, 2
        /// the selected ones. Starting at 2 preselects the selected photos the first time.
        /// </summary>
        private Int32 onAllOrSelectedPhotosLastSelectedValue = 2;

        #endregion

        #region IConfirmable implementation

        /// <summary>
        /// The previous view is activated only from the confirmation callback, after the user
        /// accepts, and nothing happens there if no navigator is found.
        /// </summary>
        public Boolean Cancel()
        {
            ViewUtils.ShowConfirmation(
                this,
                "S_Views_SelectPhotos_CancelViewConfirmation",
                () =>
                    {
                        ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
                        if (viewNavigator != null)
                        {
                            viewNavigator.ActivatePreviousView();
                        }
                    });
            return false;
        }

        /// <summary>
        /// Checks run in order and each failure returns early: qualifying photos, remaining prints,
        /// then the accepted photo range. Success also returns false, because Continue activates
        /// the next view itself.
        /// </summary>
        public Boolean Confirm()
        {
            var viewNavigator = ViewNavigator;

            //Selected photos
            var selectedPhotos = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();

            //All photos opened
            var allPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();

            //Photos with product, effects and quantity not zero
            var selectedPhotosWithProductAndWithoutZeroQuantity =
                    mediaItemsControl.Loader.Items.FilterByType<PhotoItem>()
                    .Where(x => x.Selected && x.Product != null && x.Quantity > 0).ToList();

            // No selected photo has both a product and a quantity above zero. With no selection at
            // all a message is shown; with photos selected but none qualifying, the product dialog
            // opens instead so a product can be chosen.
            if (selectedPhotosWithProductAndWithoutZeroQuantity.Count == 0)
            {
                if (selectedPhotos.Count == 0)
                {
                    ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
                    return false;
                }

                AddProduct(false);
                return false;
            }

            //Two new lists (selected & opened) resulting from the filtering of the previous ones, 
            //where only the products and effects should be displayed
            var selectedProductsBatch = allPhotos.Intersect(selectedPhotosWithProductAndWithoutZeroQuantity)
                                                  .Select(x => x.Product).Distinct()
                                                  .Where(x => !x.IsComposition);

            // The products checked are the distinct, non-composition products of qualifying photos
            // that are also opened; for example two opened photos with product A and one with B
            // pass A and B once each.
            if (!ViewState.VerifyRemainingPrints(this, selectedProductsBatch.ToList()))
            {
                return false;
            }
            // Here the opened iyems must be passed and not the selectedphotosabove, because the last ones
            //selected shoud not be changed to unselected like before, the selected items when all pictures are
            //displayed are different
            var openedPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>();
            if (!ViewUtils.ValidateGetRangeOfAcceptedPhotos(this, openedPhotos))
            {
                return false;
            }
            // Continue rewrites the Selected flags of the opened photos and activates the next
            // view.
            Continue();
            return false;
        }

        #endregion

        #region Public

        /// <summary>
        /// PART_MediaItemsControl is cast directly, so a template without it throws here; the
        /// border and button parts use as and may stay null. The selection and status handlers are
        /// attached to the control from the current template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            mediaItemsControl =
                (Controls.MediaItemsControl) GetTemplateChild("PART_MediaItemsControl");
            mediaItemsControl.SelectionChanged += WhenMediaItemsSelectionChanged;
            mediaItemsControl.StatusChanged += WhenMediaItemsStatusChanged;
            customerMonitorBorder =
                GetTemplateChild("PART_CustomerMonitorBorder") as Border;
            selectOrUnselectAllButton = GetTemplateChild("PART_SelectOrUnselectAllButton") as LanrenexButton;
        }

        /// <summary>
        /// Grid size comes first from sizes stored in the view state, else from settings; the
        /// loader, filter and sort are then applied before positions are numbered and non-ordered
        /// photos are selected.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            var photosControl = mediaItemsControl;
            if (photosControl == null) return;
            photosControl.Focus();
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator == null) return;
            // A stored row count above zero means sizes were saved earlier, so they are reused.
            if (viewNavigator.ViewState.EditPhotosState.Rows > 0)
            {
                photosControl.Rows = viewNavigator.ViewState.EditPhotosState.Rows;
                photosControl.Columns = viewNavigator.ViewState.EditPhotosState.Columns;
            }
            else
            {
                // With only one of the two settings above zero, that one is used and the control
                // calculates the other dimension.
                var settings = DiLandApp.Core.Settings;
                if (settings.EditPhotosColumns > 0 && settings.EditPhotosRows > 0)
                {
                    photosControl.Columns = settings.EditPhotosColumns;
                    photosControl.Rows = settings.EditPhotosRows;
                }
                else if (settings.EditPhotosColumns > 0)
                {
                    photosControl.Columns = settings.EditPhotosColumns;
                    photosControl.AutoCalcRows();
                }
                else if (settings.EditPhotosRows > 0)
                {
                    photosControl.Rows = settings.EditPhotosRows;
                    photosControl.AutoCalcColumns();
                }
                else
                {
                    // Fallback when neither setting is set: the column count is one less than the
                    // EditPhotosColumns resource, so a resource value of 5 gives 4 columns, and
                    // rows are calculated.
                    photosControl.Columns = ((int)FindResource("EditPhotosColumns")) - 1;
                    photosControl.AutoCalcRows();
                }
            }

            // The loader comes from the view state, so it is shared with other views rather than
            // owned by this one.
            photosControl.Loader = viewNavigator.ViewState.PhotoLoader;

            //Aplicar Filtro
            var filter = new AllSelectedPhotosMediaFilter(
                viewNavigator.ViewState.PhotoLoader,
                viewNavigator.ViewState.FilterByProduct,
                viewNavigator.ViewState.FilterByPaperType,
                viewNavigator.ViewState.CurrentOrderLineGuid);

            // The filter takes the product and paper type filters and the current order line from
            // the view state; AddPhotos and AddProduct clear the two filters so a later load shows
            // unfiltered items.
            photosControl.ApplyFilter(filter);

            // Sorted chooses between the Position and SortId keys.
            if (viewNavigator.ViewState.Sorted)
            {
                photosControl.ApplySortByFunctions(true, false, x => x.Position);
            }
            else
            {
                photosControl.ApplySortByFunctions(true, false, x => x.SortId);
            }
            // LastSelectedPhoto is set by ModifyPhotos before leaving; it is passed to UpdateView
            // once and then cleared so a later load does not reuse it.
            photosControl.UpdateView(viewNavigator.ViewState.LastSelectedPhoto, false);
            viewNavigator.ViewState.LastSelectedPhoto = null;

            // When not sorted, positions are renumbered from 1 in the current filtered order, so
            // three items get positions 1, 2 and 3.
            if (!viewNavigator.ViewState.Sorted)
            {
                // Dejar los items ordenados como vengan
                var i = 0;
                foreach (MediaItem kvp in photosControl.CurrentFilter.GetFilteredItems())
                {
                    kvp.Position = ++i;
                }
            }

            // Casting each filtered item to PhotoItem throws if the filter yields any other
            // MediaItem type; each photo gets the Sized preview.
            foreach (PhotoItem kvp in photosControl.CurrentFilter.GetFilteredItems())
            {
                kvp.PreviewMode = PhotoPreviewMode.Sized;
            }
            if (customerMonitorBorder != null)
            {
                customerMonitor = viewNavigator.ViewState.GetCustomerMonitor();
                customerMonitor.ShowElement(customerMonitorBorder);
            }

            // Runs last so that selection and price use the loader, filter and positions set
            // above.
            SelectNonOrderedPhotos();
        }

        #endregion

        #region ViewBase Members

        /// <summary>
        /// Commands that act on photos read mediaItemsControl, so they need the template to have
        /// been applied before they run.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("SelectAll", () => mediaItemsControl.SelectAll());
            r.Register("UnselectAll", () => mediaItemsControl.UnselectAll(false));
            r.Register("SelectOrUnselectAll", SelectOrUnselectAll);
            // ApplyProduct sets the product on the selected photos in place, while AddProduct
            // below clones them first and gives the clones the product.
            r.Register("ApplyProduct", () => AddProduct(false));
            // Only photos with a product change quantity. The quantity stops at zero, and photos
            // at zero are dropped in Continue and add nothing to the totals.
            r.Register("IncQuantity", () => ChangeQuantity(+1));
            r.Register("DecQuantity", () => ChangeQuantity(-1));
            r.Register("ZoomIn", () => mediaItemsControl.AutoZoomIn());
            r.Register("ZoomOut", () => mediaItemsControl.AutoZoomOut());
            r.Register("ModifyPhotos", ModifyPhotos);
            r.Register("ClonePhotos", ClonePhotos);
            r.Register("AddPhotos", AddPhotos);
            r.Register("AddProduct", () => AddProduct(true));
            // The two LanrenexMatic commands toggle an image effect and may ask whether to act on
            // all opened photos or only the selected ones.
            r.Register("LanrenexMaticEnhance", LanrenexMaticEnhance);
            r.Register("LanrenexMaticRedEye", LanrenexMaticRedEye);
        }

        #endregion

        #region Events

        /// <summary>
        /// Resets the select-photos scroll offset and current item, the filters and SelectedPhotos,
        /// and clears the navigator history before starting an add task.
        /// </summary>
        private void AddPhotos()
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator == null) return;
            viewNavigator.ViewState.SelectPhotosState.HorizontalOffset = 0;
            viewNavigator.ViewState.SelectPhotosState.CurrentItem = null;
            viewNavigator.ViewState.IsAddingProducts = true;

            // Si se estan agregando fotos en una orden, volver a considerar la sorucer de foto
            // original de esta única orden
            viewNavigator.ViewState.ShowEventsPhotoSourceInThisOrder = false;

            // Quitar filtros: cuando el usuario vuelve a la pantalla de edición, quiere ver
            // todos los items
            viewNavigator.ViewState.FilterByProduct = null;
            viewNavigator.ViewState.FilterByPaperType = null;
            viewNavigator.ViewState.SelectedPhotos.Clear();
            viewNavigator.ClearHistory();
            // The task mode follows the photo source: event sources start a NewEvent add, any
            // other source a NewPhotoSource add.
            if (viewNavigator.ViewState.PhotoSourceMode == Navigation.PhotoSources.PhotoSourceMode.Event)
            {
                viewNavigator.StartTask(
                    new AddProductViewTask(
                        AddPhotosMode.NewEvent),
                false,
                true);
            }
            else
            {
                viewNavigator.StartTask(
                    new AddProductViewTask(
                        AddPhotosMode.NewPhotoSource),
                false,
                true);
            }
        }

        /// <summary>
        /// Opens the product dialog for the selected photos, preset with the values they share. On
        /// accept, clone true gives each selected photo a clone carrying the chosen product, paper
        /// type, frame and quantity 1 and selects the clones; clone false changes the selected
        /// photos themselves. Both paths then reoptimize, update the price and reset the selection.
        /// </summary>
        private void AddProduct(Boolean clone)
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                Product multiProduct = null;
                ProductFrame multiFrame = null;
                var multiPaperType = PaperType.Undefined;
                // With no selection only the message is shown, since the dialog code sits inside
                // the Count > 0 branch.
                var items = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
                if (items.Count == 0)
                {
                    ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
                }
                if (items.Count > 0)
                {
                    // Mixed values come back as null or PaperType.Undefined, so the dialog opens
                    // without a preset for them.
                    GetMultiSelectedValues(items, out multiProduct, out multiPaperType, out multiFrame);

                    List<Product> products = viewNavigator.ViewState.GetPrintProductsForChangeProduct();
                    //Filter only product with Output profile channel available
                    if (DiLandApp.Core.HasToVerifyOutputProfileAvailability())
                    {
                        // When the core asks for this check, products whose default output profile
                        // channel is not available are removed from the list.
                        products = products.Where(p => OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid)).
                            ToList();
                    }
                    // The dialog is 200 smaller than the view in each direction, with height
                    // capped at 1000; a 1920 by 1400 view gives 1720 by 1000.
                    var selectProductControl = new Controls.SelectProductControl(
                        viewNavigator.ViewState.UnitOfWork,
                        products,
                        multiProduct,
                        multiPaperType,
                        multiFrame)
                                                   {
                                                       Width = ActualWidth - 200,
                                                       Height = Math.Min(ActualHeight - 200, 1000)
                                                   };
                    ViewUtils.OpenDialog(this, "S_Views_EditPhotos_ChangeProductAndFrames", selectProductControl,
                                         () =>
                                             {
                                                 // Closing the dialog without choosing a product
                                                 // leaves the photos unchanged.
                                                 if (selectProductControl.SelectedProduct != null)
                                                 {
                                                     // Both view state filters are cleared and the
                                                     // control's current filter object is applied again.
                                                     viewNavigator.ViewState.FilterByProduct = null;
                                                     viewNavigator.ViewState.FilterByPaperType =null;

                                                     var currentFilter = mediaItemsControl.CurrentFilter;
                                                     mediaItemsControl.ApplyFilter(currentFilter);

                                                     var photosControl = mediaItemsControl;
                                                     if (clone)
                                                     {
                                                         // Clones are built from the control's current
                                                         // selection; each is added to its parent's items and
                                                         // to the loader before the product is set, and
                                                         // starts at quantity 1.
                                                         var newItems = new List<PhotoItem>();
                                                         foreach (var item in photosControl.SelectedItems.Cast
                                                                                  <PhotoItem>())
                                                         {
                                                             var clonedItem = item.GetCloned();
                                                             clonedItem.PreviewMode = item.PreviewMode;
                                                             clonedItem.Selected = true;
                                                             clonedItem.IsDisplayed = true;
                                                             item.Parent.Items.Add(clonedItem);
                                                             photosControl.Loader.AddItem(clonedItem);
                                                             newItems.Add(clonedItem);
                                                             clonedItem.SelectWith(
                                                                 selectProductControl.SelectedProduct,
                                                                 PhotoPreviewMode.Sized);
                                                             clonedItem.PaperType = selectProductControl.SelectedPaperType;
                                                             clonedItem.ProductFrame = selectProductControl.SelectedProductFrame;
                                                             clonedItem.Quantity = 1;
                                                         }
                                                         // The originals are unselected, and only the clones
                                                         // are selected and passed to UpdateView.
                                                         photosControl.UnselectAll(false);

                                                         photosControl.SelectItems(newItems.Cast<MediaItem>().ToList());

                                                         photosControl.UpdateView(newItems.First(), false);
                                                     }
                                                     else
                                                     {
                                                         foreach (var item in items)
                                                         {
                                                             selectProductControl.SelectedProduct.ApplyProductBrush();
                                                             item.SelectWith(
                                                                 selectProductControl.SelectedProduct, 
                                                                 PhotoPreviewMode.Sized);
                                                             item.PaperType = selectProductControl.SelectedPaperType;
                                                             item.ProductFrame = selectProductControl.SelectedProductFrame;
                                                         }
                                                     }
                                                     mediaItemsControl.Focus();
                                                     // Optimizes the photos captured in items before the
                                                     // dialog opened.
                                                     viewNavigator.ViewState.PhotoLoader.OptimizeItems(items.ToArray());
                                                     
                                                     // UpdatePrice reads the new products, so it runs
                                                     // after they are set.
                                                     UpdatePrice();
                                                     mediaItemsControl.ResetSelection();
                                                 }
                                             });
                }
            }
        }

        /// <summary>
        /// Runs the action on the current selection.
        /// </summary>
        private void ApplyCommand(Action<PhotoItem> action)
        {
            var items = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
            ApplyCommand(items, action);
        }

        /// <summary>
        /// Photos without a product are skipped by the action but are still passed to
        /// OptimizeItems, and an empty collection only shows a message. A navigator must be found,
        /// since its view state loader is used without a check.
        /// </summary>
        private void ApplyCommand(ICollection<PhotoItem> photos, Action<PhotoItem> action)
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (photos.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
                return;
            }
            foreach (var item in photos)
            {
                if (item.Product != null)
                {
                    action(item);
                }
            }
            // Aseguro que se reoptimice la foto
            viewNavigator.ViewState.PhotoLoader.OptimizeItems(photos.Cast<MediaItem>().ToArray());
            mediaItemsControl.ResetSelection();
        }

        /// <summary>
        /// Unlike ApplyCommand there is no optimize step; the QuantityValue notification, price
        /// update and selection reset follow. For example a photo at 1 goes to 0 on a decrease and
        /// stays at 0 on the next one.
        /// </summary>
        private void ChangeQuantity(Int32 diff)
        {
            var items = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
            if (items.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
                return;
            }
            foreach (var item in items)
            {
                if (item.Product != null)
                {
                    item.Quantity = Math.Max(0, item.Quantity + diff);
                }
            }
            OnPropertyChanged("QuantityValue");
            UpdatePrice();
            mediaItemsControl.ResetSelection();
        }

        /// <summary>
        /// Each selected photo is cloned and the clone added to its parent and the loader, then the
        /// selection moves to the clones. Optimization of the clones is queued on the thread pool,
        /// so UpdatePrice and ResetSelection run without waiting for it.
        /// </summary>
        private void ClonePhotos()
        {
            var mic = mediaItemsControl;
            var items = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
            if (items.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
            }
            if (items.Count > 0)
            {
                var newPhotos = new List<PhotoItem>();
                foreach (PhotoItem item in mic.SelectedItems)
                {
                    var clonedItem = item.GetCloned();
                    clonedItem.PreviewMode = item.PreviewMode;
                    clonedItem.Selected = true;
                    clonedItem.IsDisplayed = true;
                    item.Parent.Items.Add(clonedItem);
                    mic.Loader.AddItem(clonedItem);
                    newPhotos.Add(clonedItem);
                }
                mic.UnselectAll(false);
                mic.SelectItems(newPhotos.Cast<MediaItem>().ToList());
                mic.UpdateView(newPhotos.First(), false);
                System.Threading.ThreadPool.QueueUserWorkItem(
                    (state) =>
                        {
                            mic.Loader.OptimizeItems(newPhotos.ToArray());
                        });
                UpdatePrice();
                mediaItemsControl.ResetSelection();
            }
        }

        /// <summary>
        /// Only opened photos are touched: each keeps Selected only when it has a product and a
        /// quantity above zero, so a selected photo at quantity 0 ends unselected. The navigator is
        /// used without a check, so one must exist.
        /// </summary>
        private void Continue()
        {
            var photos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();
            foreach (var item in photos)
            {
                item.Selected = item.Quantity > 0 && item.Product != null;   
            }

            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            viewNavigator.ActivateNextView();
        }

        /// <summary>
        /// Each value is kept only when every item shares it. Otherwise it becomes null or
        /// PaperType.Undefined, so the dialog opens with no preset for mixed selections. For example, two
        /// items with different frames give frame = null.
        /// </summary>
        private Boolean GetMultiSelectedValues(
            IList<PhotoItem> items,
            out Product product,
            out PaperType paperType,
            out ProductFrame frame)
        {
            if (items.Count > 0)
            {
                product = items[0].Product;
                frame = items[0].ProductFrame;
                paperType = items[0].PaperType;
                foreach (var item in items)
                {
                    // Once a value is cleared, the null or Undefined check stops further
                    // comparisons, so a later item matching the first cannot bring it back.
                    if (product != null && item.Product != product)
                    {
                        product = null;
                    }
                    if (frame != null && item.ProductFrame != frame)
                    {
                        frame = null;
                    }
                    if (paperType != PaperType.Undefined && item.PaperType != paperType)
                    {
                        paperType = PaperType.Undefined;
                    }
                }
                return true;
            }
            // No items: all three outputs are blank and the result is false.
            product = null;
            paperType = PaperType.Undefined;
            frame = null;
            return false;
        }

        /// <summary>
        /// Stores the selected item so OnLoaded passes it to UpdateView on return, then starts a
        /// task showing the change-photos step at position This.
        /// </summary>
        private void ModifyPhotos()
        {
            var items = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();

            if (items.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");
                return;
            }
            // A SelectedItem that is not a PhotoItem stores null.
            ViewNavigator.ViewState.LastSelectedPhoto = mediaItemsControl.SelectedItem as PhotoItem;
            ViewNavigator.StartTask(new SimpleViewTask(ViewStepPosition.This,
                                                       new LanrenexChangePhotosViewStep()), false, true);
        }

        #endregion

        #region LANRENEX Commands

        /// <summary>
        /// Toggles automatic enhancement: if every photo in the chosen set already has an enhance
        /// command with value 1, value -1 is queued on each, otherwise value 1 is queued on each.
        /// For example, with three photos of which two are enhanced, all three get value 1 queued.
        /// </summary>
        private void LanrenexMaticEnhance()
        {
            OnAllOrSelectedPhotos(photos =>
                                      {
                                          const ImageEffect effect = ImageEffect.LanrenexMaticEnhance;
                                          // All is true on an empty set, but ApplyCommand then
                                          // only shows the no-selection message.
                                          if (photos.All(
                                              x => x.Commands.Any(
                                                  y => y.Effect == effect && y.Value == 1)))
                                          {
                                              ApplyCommand(photos, photo =>
                                              {
                                                  photo.EnqueueCommand(new ImageCommand(effect, -1));
                                              });
                                              return;
                                          }
                                          ApplyCommand(photos, photo =>
                                          {
                                              photo.EnqueueCommand(new ImageCommand(effect, 1));
                                          });
                                      });
        }

        /// <summary>
        /// Same toggle as LanrenexMaticEnhance, applied to the red-eye effect.
        /// </summary>
        private void LanrenexMaticRedEye()
        {
            OnAllOrSelectedPhotos(photos =>
            {
                const ImageEffect effect = ImageEffect.LanrenexMaticRedEye;
                if (photos.All(
                    x => x.Commands.Any(y => y.Effect == effect && y.Value == 1)))
                {
                    ApplyCommand(photos, photo =>
                    {
                        photo.EnqueueCommand(new ImageCommand(effect, -1));
                    });
                    return;
                }
                ApplyCommand(photos, photo =>
                {
                    photo.EnqueueCommand(new ImageCommand(effect, 1));
                });
            });
        }

        /// <summary>
        /// With no selection the action runs on all opened photos without asking. Otherwise a
        /// chooser offers all or selected, preset to the last answer, and the action runs from the
        /// dialog callback with the lists captured before it opened.
        /// </summary>
        private void OnAllOrSelectedPhotos(Action<ICollection<PhotoItem>> action)
        {
                //All photos opened
                var allPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();

                //Selected photos
                var selectedPhotos = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();

                if (selectedPhotos.Count == 0)
                {
                    action(allPhotos);
                    return;
                }

            string content = LocManager.GetString("S_Views_LanrenexEditPhotos_SelectPhotos_Question");

            var checkBoxValues = new List<NameValue<String, Int32>>
                {
                    new NameValue<String, Int32>(LocManager.GetString("S_Views_LanrenexEditPhotos_SelectPhotos_AllPhotos"), 1),
                    new NameValue<String, Int32>(LocManager.GetString("S_Views_LanrenexEditPhotos_SelectPhotos_SelectedPhotos"), 2)
                };

            var selectedItem = checkBoxValues.FirstOrDefault(x => x.Value == onAllOrSelectedPhotosLastSelectedValue);

            ProcessView.ChooserProcessView content_dst =
                 new ProcessView.ChooserProcessView(checkBoxValues, "Name", selectedItem);
            ViewUtils.OpenDialog(this, content, content_dst,
                                 () =>
                                     {
                                         // The answer is stored before acting, so the next chooser
                                         // opens with it preselected.
                                         onAllOrSelectedPhotosLastSelectedValue = ((NameValue<String, Int32>)content_dst.SelectedItem).Value;
                                         if (onAllOrSelectedPhotosLastSelectedValue == 1)
                                         {
                                             action(allPhotos);
                                         }
                                         else if (onAllOrSelectedPhotosLastSelectedValue == 2)
                                         {
                                             action(selectedPhotos);
                                         }
                                     });
        }

        /// <summary>
        /// Selects the opened photos not yet ordered, meaning not selected with a product and a
        /// quantity above zero. For example with opened A, B, C where only A is selected with a
        /// product at quantity 2, the selection becomes B and C.
        /// </summary>
        private void SelectNonOrderedPhotos()
        {
            var allPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();
            var selectedPhotosWithProductAndWithoutZeroQuantity =
                mediaItemsControl.Loader.Items.FilterByType<PhotoItem>()
                .Where(x => x.Selected && x.Product != null && x.Quantity > 0).ToList();

            var nonSelectedPhotos = allPhotos.Except(selectedPhotosWithProductAndWithoutZeroQuantity);
            // The qualifying list is built before UnselectAll runs, so clearing the selection does
            // not change which photos are excluded.
            mediaItemsControl.UnselectAll(false);
            mediaItemsControl.SelectItems(nonSelectedPhotos.Cast<MediaItem>().ToList());
            mediaItemsControl.ResetSelection();
            // Button text and price are refreshed after the selection is replaced.
            UpdateSelectOrUnselectButton();
            UpdatePrice();
        }

        /// <summary>
        /// Compares counts only: when the selection count equals the opened count everything is
        /// unselected, otherwise everything is selected. With no opened photos both counts are 0,
        /// so UnselectAll runs.
        /// </summary>
        private void SelectOrUnselectAll()
        {
            //All photos opened
            var allPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();

            //Selected photos
            var selectedPhotos = mediaItemsControl.SelectedItems.Cast<MediaItem>().ToList();

            if (allPhotos.Count == selectedPhotos.Count)
            {
                mediaItemsControl.UnselectAll(false);
            }
            else
            {
                mediaItemsControl.SelectAll();
            }
            UpdateSelectOrUnselectButton();
        }

        /// <summary>
        /// Builds the remaining-prints text per output channel and, when displayError is true and
        /// some channel has none left, runs the same remaining prints check as Confirm.
        /// </summary>
        private void UpdateAvailablePrints(Boolean displayError)
        {
            Boolean error = false;
            var remainingPrintsByProfile = new Dictionary<OutputProfileChannel, int>();
            var unitOfWork = ViewState.UnitOfWork;
            // Channels considered are the default channels of visible products.
            var productsProfileChannel = DomainHelper.GetAllProducts(unitOfWork)
                .Where(x => x.ComputedVisible).Select(x => x.DefaultOutputProfileChannel)
                .Distinct();

            // Only profiles that support printing progress count, and of those only channels that
            // are available and used by a visible product.
            foreach (var outputProfile in 
                DomainHelper.GetOutputProfiles(unitOfWork).Where(x => x.SupportsPrintingProgress))
            {
                foreach (var outputProfileChannel in 
                    outputProfile.Channels.OrderBy(x => x.Name))
                {
                    if (productsProfileChannel.Contains(outputProfileChannel) && 
                        outputProfileChannel.IsAvailable())
                    {
                        // Int32.MaxValue is passed in, and a channel returning that same value is
                        // left out of the map.
                        int remainingPrints = outputProfileChannel.GetRemainingPrints(Int32.MaxValue);
                        if (remainingPrints < Int32.MaxValue)
                        {
                            remainingPrintsByProfile.Add(outputProfileChannel, remainingPrints);
                        }
                    }
                }
            }
            // Para las líneas actualmente en la orden ya hecha, descontar los RequiredPrints
            var summary = OrderSummaryHelper.GetOrderSummary(ViewState, true);
            var remainingPrintsDescriptionLines = LocManager.GetString("S_Lanrenex_AvailableRemainingPrints") + Environment.NewLine;
            bool remainingPrintsVisible = false;
            // Required prints of each order summary line are subtracted from its product's
            // channel. For example a channel with 10 remaining and lines needing 4 and 7 ends at
            // -1.
            foreach (var line in summary.Lines)
            {
                if (line.Product != null && remainingPrintsByProfile.ContainsKey(line.Product.DefaultOutputProfileChannel))
                {
                    remainingPrintsByProfile[line.Product.DefaultOutputProfileChannel] -= line.OutputProfileRequiredPrints;
                }
            }
            // block user (if there are no remaining prints)
            foreach (var item in remainingPrintsByProfile.Keys.ToList())
            {
                // Keys are copied to a list because values are written while iterating. A value of
                // zero or less sets error and is stored as 0, so the -1 above displays 0.
                var value = remainingPrintsByProfile[item];
                if (value <= 0)
                {
                    error = true;
                }
                remainingPrintsByProfile[item] = Math.Max(value, 0);
            }
            // Each channel adds a line as name, colon, count after the header; with no channels
            // the message is empty, which hides it.
            foreach (var kvp in remainingPrintsByProfile)
            {
                remainingPrintsDescriptionLines += Environment.NewLine;
                var channel = kvp.Key;
                var value = kvp.Value;
                remainingPrintsDescriptionLines += channel.Name + ": " + value;
                remainingPrintsVisible = true;
            }
            RemainingPrintsMessage = remainingPrintsVisible ? remainingPrintsDescriptionLines : String.Empty;
            OnPropertyChanged("RemainingPrintsMessage");
            OnPropertyChanged("RemainingPrintsMessageVisibility");
            if (error)
            {
                if (displayError)
                {
                    // Unlike Confirm, these products are not made distinct and come from all
                    // loader photos, not only opened ones.
                    var selectedProducts =
                        mediaItemsControl.Loader.Items.FilterByType<PhotoItem>().ToList()
                        .Where(x => x.Selected && x.Product != null && x.Quantity > 0).ToList()
                        .Select(x => x.Product);
                    ViewState.VerifyRemainingPrints(this, selectedProducts.ToList());
                }
            }
        }

        /// <summary>
        /// NumberOfPrints sums quantities of selected photos with a product across all loader
        /// items, not only opened ones. The remaining prints error is shown only when the total
        /// grows: 5 to 6 may show it, 6 to 5 only refreshes the message.
        /// </summary>
        private void UpdatePrice()
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                Int32 total =
                    mediaItemsControl.Loader.Items.FilterByType<PhotoItem>().Where(
                        x => x.Selected && x.Product != null).Sum(x => x.Quantity);
                // Both totals change only when a navigator is found; otherwise the comparison
                // below uses the values from the last call that found one.
                prevNumberOfPrints = NumberOfPrints;                
                NumberOfPrints = total;
            }
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                UpdateAvailablePrints(NumberOfPrints > prevNumberOfPrints);
            }
        }

        /// <summary>
        /// Shows the deselect image and unselect text when every opened photo is selected,
        /// otherwise the select image and text. It writes to the button part directly, so that part
        /// must be in the template.
        /// </summary>
        private void UpdateSelectOrUnselectButton()
        {
            //All photos opened
            var allPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList();

            //Selected photos
            var selectedPhotos = mediaItemsControl.SelectedItems.Cast<MediaItem>().ToList();

            if (allPhotos.Count == selectedPhotos.Count)
            {
                selectOrUnselectAllButton.ButtonImage = "DeselectAll";
                selectOrUnselectAllButton.ButtonHelpText = LocManager.GetString("S_Lanrenex_UnselectAll");
            }
            else
            {
                selectOrUnselectAllButton.ButtonImage = "SelectAll";
                selectOrUnselectAllButton.ButtonHelpText = LocManager.GetString("S_Lanrenex_SelectOrUnselectAll");
            }
        }

        /// <summary>
        /// Only Columns is saved to the view state here; OnLoaded reuses the stored sizes when Rows
        /// is above zero.
        /// </summary>
        private void WhenMediaItemsSelectionChanged(
            Object sender, SelectionChangedEventArgs e)
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                viewNavigator.ViewState.EditPhotosState.Columns = mediaItemsControl.Columns;
            }
            OnPropertyChanged("QuantityValue");
            UpdateSelectOrUnselectButton();
        }

        private void WhenMediaItemsStatusChanged(
            object sender, EventArgs e)
        {
        }

        #endregion
    }
}
