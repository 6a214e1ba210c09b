/*
 * Helpers for the photo editing view that choose which photos an action targets (all opened
 * photos, those after the single selection, the selection, or photos flagged for optimizing), sum
 * quantities and move the selection between opened photos through `mic`. Optimization is queued on
 * the thread pool through the order view state's photo loader, which is found with
 * NavigationUtils.GetViewNavigator; when no navigator is found, those actions do nothing.
 * Quantity, measure-print and preset actions open a dialog and apply their result in the callback
 * passed to OpenDialog. Creating a preset can be deferred while the A key is held and finished
 * from OnKeyUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Components;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WindowsApp;
using AForge.Video;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for EditPhotosView.xaml
    /// </summary>
    public partial class EditPhotosView : UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor,
        IEditPhotosContainer
    {   
        // gets the photos after the selected one
        private IList<PhotoItem> GetNextPhotos()
        {
            var result = new List<PhotoItem>();
            var selectedPhotos = from PhotoItem item in this.mic.SelectedItems select item;
            // SingleOrDefault throws when more than one item is selected, so this destination
            // expects at most one selected photo; with none selected the result stays empty.
            var selectedPhoto = selectedPhotos.SingleOrDefault();
            if (selectedPhoto != null)
            {
                var openedPhotos = this.mic.GetOpenedItems<PhotoItem>();

                var foundSelected = false;
                foreach (var photo in openedPhotos)
                {
                    // The add is tested before the flag is set so the selected photo itself is
                    // left out: with opened A, B, C, D and B selected, the result is C, D in
                    // opened order. If the selected photo is not among the opened ones, nothing is
                    // added.
                    if (foundSelected)
                    {
                        result.Add(photo);
                    }

                    if (photo == selectedPhoto)
                    {
                        foundSelected = true;
                    }
                }
            }
            return result;
        }

        // gets the opened photos
        private IList<PhotoItem> GetOpenedPhotos()
        {
            // Copies the opened items into a new list.
            return this.mic.GetOpenedItems<PhotoItem>().ToList();
        }

        // gets the selected photos that have a product
        private IList<PhotoItem> GetOrderedPhotos()
        {
            var result = new List<PhotoItem>();
            // Walks every loaded item, not only the opened ones, and tests each item's own
            // Selected flag rather than the selection in `mic`.
            foreach (var item in this.mic.Loader.Items.FilterByType<PhotoItem>())
            {
                if (item.Selected && item.Product != null)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        // gets the photos for a destination
        private IList<PhotoItem> GetPhotosByDestination(PhotoItemActionDestination destination)
        {
            // An unrecognised destination yields an empty list, so a caller iterating it does
            // nothing. PhotosToOptimize is the opened photos narrowed to those with
            // ToOptimizeAfterPreviewMode set.
            switch (destination)
            {
                case PhotoItemActionDestination.AllPhotos:
                    return this.GetOpenedPhotos();
                case PhotoItemActionDestination.NextPhotos:
                    return this.GetNextPhotos();
                case PhotoItemActionDestination.SelectedPhotos:
                    return this.GetSelectedPhotos();
                case PhotoItemActionDestination.PhotosToOptimize:
                    return this.GetOpenedPhotos().Where(x => x.ToOptimizeAfterPreviewMode).ToList();
                default:
                    return new List<PhotoItem>();
            }
        }

        // gets the products 
        private IList<Product> GetProducts()
        {
            var parentViewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (parentViewNavigator != null)
            {                
                // Print products come from the current order's price list and photo source, read
                // through the order view state's unit of work.
                var products = DomainHelper.GetPrintProducts((Session)parentViewNavigator.ViewState.UnitOfWork, parentViewNavigator.ViewState.Order.PriceList, parentViewNavigator.ViewState.Order.PhotoSource);
                if (DiLandApp.Core.HasToVerifyOutputProfileAvailability())
                {
                    // When the core requires it, products whose default output profile channel is
                    // not available are dropped.
                    products = products.Where(p => OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid)).ToList();
                }

                return products;
            }

            // Without an order navigator there is no order to price, so an empty list is returned.
            return new List<Product>();
        }

        // gets the list of the selected photos    
        private IList<PhotoItem> GetSelectedPhotos()
        {
            return (from PhotoItem item in this.mic.SelectedItems select item).ToList();
        }

        // gets the total quantity for the selected photos
        private int GetTotalQuantity()
        {
            // Sums quantities of items flagged Selected, skipping items with a file format error.
            // For example, selected items with quantities 2 and 3, where the 3 has a format error,
            // give 2.
            int result = 0;
            foreach (var item in this.mic.Loader.Items.FilterByType<PhotoItem>())
            {
                if (!item.FileFormatError && item.Quantity != 0 && item.Selected)
                {
                    result += item.Quantity;
                }
            }

            return result;
        }

        // determines whether it is still necessary to apply a toggle level to a selection of photos
        private bool HasToApplyToggleLevel(ImageEffect effect, int level)
        {
            // With an empty selection the loop never runs and the method returns true.
            foreach (var photo in this.GetSelectedPhotos())
            {
                // One photo already at the level among the selection is enough to skip applying it
                // to all.
                if (photo.IsAtLevel(effect, level))
                {
                    return false;
                }
            }

            return true;
        }

        // increment the quantity of every photo
        private void IncrementAllQuantity()
        {
            // Every opened photo gets its quantity raised by one, through the AllPhotos
            // destination.
            this.ExecuteActionOnPhotos(PhotoItemActionDestination.AllPhotos, false, x => x.Quantity += 1);
        }

        // increments the crop size
        private void IncrementCropSize()
        {
            // Only acts when exactly one photo is selected.
            this.OnSingleSelectedPhoto(
                p =>
                    {
                        if (p.CanChangeFitOrFill() && p.HasToSwitchToDoNotApplyCrop)
                        {
                            // the photo is going to be enlarged so the user has to choose another action on crop
                            this.ShowConfirmation(
                                "S_Messages_HasToSwitchToDoNotApplyCrop",
                                () =>
                                    {
                                        // The crop reset and the switch to not applying crop both
                                        // run inside the callback passed to ShowConfirmation.
                                        p.ResetCrop();
                                        this.ExecuteDoNotApplyCrop();
                                    });
                        }
                        else
                        {
                            // zooms out
                            p.ZoomOut();
                        }
                    });
        }

        // increment the quantity of the selected photos
        private void IncrementQuantity()
        {
            this.ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, false, x => x.Quantity += 1);
        }

        /// <summary>
        /// Inputs the quantity to apply to the currently selected photo
        /// </summary>
        private void InputQuantity()
        {
            // Non-numeric or empty text fails TryParse and changes nothing; typing "12" calls
            // ChangeQuantity(12).
            var control = new InputControl(string.Empty, false);
            this.OpenDialog(
                "Quantity",
                control,
                () =>
                {
                    int quantity;
                    if (int.TryParse(control.TypedText, out quantity))
                    {
                        this.ChangeQuantity(quantity);
                    }
                });
        }

        // function to leave the crop
        private void LeaveCrop()
        {
            // Leaving crop, red eye or tilt all re-enter the controller's current preview mode,
            // with the second argument set to true.
            this.ChangePreviewMode(this.controller.PreviewMode, true);
        }            

        // function to leave red eye
        private void LeaveRedEye()
        {
            this.ChangePreviewMode(this.controller.PreviewMode, true);
        }
    

        // function to leave tilting
        private void LeaveTilt()
        {
            this.ChangePreviewMode(this.controller.PreviewMode, true);
        }

        // function to leave zoom mode
        private void LeaveZoom()
        {
            // Unlike the other leave actions, leaving zoom does not change the preview mode; it
            // shows `borderc` on the customer monitor again and clears the zoom flag.
            this.customerMonitor.ShowElement(this.borderc);
            this.isInZoomMode = false;
        }
       

        // function for the measure print menu item
        private void MeasurePrint()
        {
            // Does nothing unless the selected item is a PhotoItem.
            var item = this.mic.SelectedItem as PhotoItem;
            if (item != null)
            {               
                var products = this.GetProducts();
                var control = new MeasurePrintControl(item, products);
                this.OpenDialog(
                    "S_Views_EditPhotos_MeasurePrintTitle",
                    control,
                    () =>
                    {
                        // If the dialog closes with no product chosen, the photo is left
                        // unchanged. Otherwise the product brush is applied before the photo is
                        // selected with that product in the current preview mode.
                        if (control.SelectedProduct != null)
                        {
                            control.SelectedProduct.ApplyProductBrush();
                            item.SelectWith(control.SelectedProduct, this.controller.PreviewMode);
                        }
                    });
            }
        }

        private void MoveToFirstPhoto()
        {
            // With no opened photos, MoveToPhotoIndex rejects index 0 and nothing happens.
            this.MoveToPhotoIndex(0);
        }

        private void MoveToLastPhoto()
        {
            var openedItems = this.mic.GetOpenedItems<PhotoItem>().ToList();
            // With no opened photos this passes -1, which the bounds check rejects.
            this.MoveToPhotoIndex(openedItems.Count - 1);
        }

        // moves to a photo by relative position
        private void MoveToPhoto(int diff)
        {
            // Relative moves need a selected photo to start from.
            var item = this.mic.SelectedItem as PhotoItem;
            if (item == null)
            {
                return;
            }

            var openedItems = this.mic.GetOpenedItems<PhotoItem>().ToList();
            // For the selected photo at index 3, a diff of -1 gives 2. If the selected photo is
            // not among the opened ones, IndexOf gives -1, so a diff of +1 lands on the first
            // photo. Moves past either end are ignored rather than wrapped.
            var index = openedItems.IndexOf(item) + diff;
            this.MoveToPhotoIndex(index);
        }

        // moves to a specified photo            
        private void MoveToPhotoIndex(int index)
        {
            var openedItems = this.mic.GetOpenedItems<PhotoItem>().ToList();
            // Valid indexes run from 0 to Count - 1; anything else leaves the selection as it is.
            if (index < 0 || index > openedItems.Count - 1)
            {
                return;
            }

            var newPhoto = openedItems[index];

            // optimize if the photo is going to be optimized immediately after moving to it
            if (this.EditPhotosDoublePhotoControlContainer.Visibility == Visibility.Visible)
            {
                // When the double photo container is shown, the new photo is flagged for a large
                // thumbnail and optimized on a thread pool thread, so the UI thread is not held
                // up; otherwise the flag is cleared.
                newPhoto.NotifyLargeThumbnail = true;

                var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
                if (navigator != null)
                {
                    ThreadPool.QueueUserWorkItem(
                        state =>
                            {
                                navigator.ViewState.PhotoLoader.OptimizeSingleItem(newPhoto);
                            });
                }
            }
            else
            {
                newPhoto.NotifyLargeThumbnail = false;
            }

            // selects the new photo
            this.mic.UnselectAll(false);
            this.mic.SelectedItems.Clear();
            this.mic.SelectItems(newPhoto);
            this.mic.MoveToPageOfSelectedItem();
            this.CheckSelection();
        }

        // creates a new preset 
        private void NewPreset()
        {
            var photo = this.mic.SelectedItem as PhotoItem;
            if (photo != null)
            {
                // While A is held, creation is deferred: the pending key-up action is recorded and
                // a release-key message is shown. On key up, OnKeyUp calls NewPreset again; A is
                // no longer down then, so NewPresetUI runs.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    this.actionOnKeyUp = ActionOnKeyUp.NewPreset;
                    this.DisplayMessage("S_Views_EditPhotos_NewPresetReleaseKeyMessage", () => { });
                }
                else
                {
                    this.NewPresetUI(photo);
                }
            }
        }

        // creates a new preset from the photo
        private void NewPresetUI(PhotoItem photo)
        {
            // Removes the release-key message shown when creation was deferred.
            this.HideMessage();

            var inputControl = new InputControl(string.Empty, false);
            this.OpenDialog(
                "Preset",
                inputControl,
                () =>
                    {
                        // An empty name saves nothing and raises no event.
                        if (!string.IsNullOrEmpty(inputControl.TypedText))
                        {
                            using (var uow = new UnitOfWork())
                            {
                                // The preset stores the photo's commands as a string and is
                                // committed in its own unit of work, which is disposed right
                                // after.
                                var preset = new CorrectionPreset(uow);
                                preset.Name = inputControl.TypedText;
                                preset.Commands = photo.Commands.ConvertCommandsToString();
                                uow.CommitChanges();
                            }

                            // The change event is raised only after the commit.
                            EventAggregator.Instance.RaiseEvent<Object>("CorrectionPresetsChanged", null);
                        }
                    });
        }   
           
        // function called on apply filter
        private void OnApplyFilter(object argument)
        {
            // The argument must be a MediaFilter; any other type makes the cast throw
            // InvalidCastException. The view is updated after the filter is applied.
            var filter = (MediaFilter)argument;
            this.mic.ApplyFilter(filter);
            this.mic.UpdateView();
        }

        // function called on change product
        private void OnChangedProduct(object argument)
        {
            // The selection is reset first. A null argument does nothing more.
            this.mic.ResetSelection();
            if (argument != null)
            {
                var product = (Product)argument;
                // A composition product goes to CreateComposition and skips the per-photo
                // assignment below.
                if (product.IsComposition)
                {
                    this.CreateComposition(product);
                    return;
                }
                
                foreach (var photo in this.mic.SelectedItems.FilterByType<PhotoItem>())
                {
                    // Each selected photo is flagged Selected along with its new product, which
                    // lets GetOrderedPhotos and GetTotalQuantity count it.
                    photo.Selected = true;
                    photo.Product = product;
                }
            }
        }

        // function called on key up
        private void OnKeyUp()
        {
            this.OnSingleSelectedPhoto(
                photo =>
                    {
                        // A deferred preset is completed only if exactly one photo is still
                        // selected.
                        if (this.actionOnKeyUp == ActionOnKeyUp.NewPreset)
                        {
                            this.NewPreset();
                        }
                    });

            // The pending action is cleared on every key up, even when nothing ran.
            this.actionOnKeyUp = ActionOnKeyUp.None;
        }

        // function called on single selected photo
        private void OnSingleSelectedPhoto(Action<PhotoItem> action)
        {
            // Runs the action only for exactly one selected item, which is cast to PhotoItem.
            if (this.mic.SelectedItems.Count == 1)
            {
                action.Invoke((PhotoItem)this.mic.SelectedItem);
            }
        }

        // function to optimize all the photos
        private void OptimizeAllPhotos()
        {
            var parentViewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (parentViewNavigator != null)
            {
                // The target list is built on the UI thread before queuing, and nothing is queued
                // when it is empty or no navigator is found.
                var photos = this.GetPhotosByDestination(PhotoItemActionDestination.AllPhotos);
                if (photos.Count > 0)
                {
                    ThreadPool.QueueUserWorkItem(
                        state =>
                        parentViewNavigator.ViewState.PhotoLoader.OptimizeItems(photos.ToArray()));
                }
            }
        }

        // function to optimize the selected photos
        private void OptimizeSelectedPhotos()
        {
            var parentViewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (parentViewNavigator != null)
            {
                // Same as OptimizeAllPhotos, but limited to the current selection.
                var photos = this.GetSelectedPhotos();
                if (photos.Count > 0)
                {
                    ThreadPool.QueueUserWorkItem(
                        state =>
                        parentViewNavigator.ViewState.PhotoLoader.OptimizeItems(photos.ToArray()));
                }
            }
        }

        // function to paste the copied commands
        private void PasteCommands()
        {
            // Each paste variant replaces the target photos' commands with an array copy of the
            // copied commands; only the destination differs.
            this.ApplyCommandsOnPhotos(
                null,
                PhotoItemActionDestination.SelectedPhotos,
                ApplyCommandsModification.Replace,
                this.copiedCommands.ToArray());
        }

        // function to paste the copied commands to all
        private void PasteCommandsToAll()
        {
            this.ApplyCommandsOnPhotos(
                null,
                PhotoItemActionDestination.AllPhotos,
                ApplyCommandsModification.Replace,
                this.copiedCommands.ToArray());
        }

        // function to paste the copied commands to the next items
        private void PasteCommandsToNextPhotos()
        {
            this.ApplyCommandsOnPhotos(
                null,
                PhotoItemActionDestination.NextPhotos,
                ApplyCommandsModification.Replace,
                this.copiedCommands.ToArray());
        }
        
        // function for the red eye
        private void RedEyePhotos()
        {
            // Red eye is entered by switching the view to edit with the RedEye switch type.
            this.SwitchToEdit(SwitchType.RedEye);
        }   
    }
}
