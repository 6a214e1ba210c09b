/*
 * Handles the photo commands of the order photo-editing view: quantity changes, crop and fit
 * choices, image correction commands, cloning, compositions, dry-lab order confirmation and
 * cleanup when the view unloads. Most commands choose a set of photos by destination (all,
 * selected or next) and go through ExecuteActionOnPhotos, which runs the action on each photo,
 * resets the selection, refreshes the price and the open edit control, and can queue optimization
 * on a thread-pool thread. The confirmation variants put that same path behind a dialog. Shared
 * state includes the current edit photo control, the zoom flag and the navigator's order view
 * state, which holds the crop warning flag and the order's end-user details. Confirming an order
 * first removes photos that have a format error or a quantity of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using System.Threading;
using ValnoRa.ZenmeNix.Flexy;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class EditPhotosView : UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor, IEditPhotosContainer
    {
        #region Methods

        #region Events

        #region Command Events

        #region OnClick

        /// <summary>
        /// Closes at most one open context menu. It walks the buttons under the main window and
        /// returns at the first one whose menu is open, so any later open menus stay open.
        /// </summary>
        private void CloseContextMenus()
        {
            foreach (Button button in WindowsUtils.GetVisualChildren<Button>(Application.Current.MainWindow))
            {
                if (button.ContextMenu != null)
                {
                    if (button.ContextMenu.IsOpen == true)
                    {
                        button.ContextMenu.IsOpen = false;

                        return;
                    }
                }
            }
        }

        private void CloseOpenedImages()
        {
            // Runs on every photo with optimize set to false, so no thread-pool work is queued.
            // Each photo's large-thumbnail notification is switched off and its opened images are
            // closed.
            this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.AllPhotos, false, x =>
                {
                    x.NotifyLargeThumbnail = false;
                    x.CloseOpenedImages();
                });
        }

        /// <summary>
        /// Removes from the order, and deselects, every loaded photo that has a file format error
        /// or a quantity of zero. The type filter skips loader items that are not PhotoItem.
        /// </summary>
        private void ClearOrder()
        {
            foreach (PhotoItem photoItem in CollectionUtils.FilterByType<PhotoItem>(mic.Loader.Items))
            {
                if ((photoItem.FileFormatError == true) || (photoItem.Quantity == 0))
                {
                    photoItem.RemoveFromOrder();
                    photoItem.Selected = false;
                }
            }
        }

        /// <summary>
        /// Does the same cleanup as ClearOrder and, in the same pass, sums the quantities of
        /// selected photos that are kept. Example: selected photos with quantities 2, 0 and 3 give
        /// 5, and the zero-quantity photo is removed and deselected. Unselected photos add nothing.
        /// </summary>
        private int ClearOrderAndGetTotalQuantity()
        {
            int totalQuantity = 0;

            foreach (PhotoItem photoItem in CollectionUtils.FilterByType<PhotoItem>(mic.Loader.Items))
            {
                if ((photoItem.FileFormatError == true) || (photoItem.Quantity == 0))
                {
                    photoItem.RemoveFromOrder();
                    photoItem.Selected = false;
                }
                else if (photoItem.Selected == true)
                {
                    totalQuantity += photoItem.Quantity;
                }
            }

            return totalQuantity;
        }

        /// <summary>
        /// Shows the no-image message when GetTotalQuantity is zero or less. It does nothing when
        /// no order navigator is found.
        /// </summary>
        private void ConfirmDryLabOrder(bool processOrderAtEnd)
        {
            int totalQuantity = GetTotalQuantity();

            if (totalQuantity > 0)
            {
                var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

                if (navigator != null)
                {
                    if (processOrderAtEnd == true)
                    {
                        // Collects the distinct default output profile channels of the ordered
                        // photos. If any of them prints white borders on another channel, the user
                        // must confirm, and declining returns before the order is touched.
                        bool hasWhiteBorders = GetOrderedPhotos()
                            .Select(x => x.Product.DefaultOutputProfileChannel)
                            .Distinct()
                            .Any(x => x.PrintsWithWhiteBordersOnAnotherChannel);

                        if ((hasWhiteBorders == true) && (DialogUtils.ShowConfirmation(this, LocManager.GetString("S_Views_DryLab_SomeLinesWithWhiteBorders")) == false))
                        {
                            return;
                        }
                    }

                    // Cleanup runs only after the white-border check has passed, so declining that
                    // dialog leaves every photo in the order.
                    ClearOrder();

                    navigator.ViewState.IsConfirmedFromDryLabEditPhotos = true;

                    // When end-user information is not required, any stored name, phone and room
                    // number are blanked before the view advances.
                    if (DiLandApp.Core.Settings.EndUserInformationsRequired == false)
                    {
                        navigator.ViewState.Order.EndUserName = String.Empty;
                        navigator.ViewState.Order.EndUserPhone = String.Empty;
                        navigator.ViewState.Order.EndUserRoomNumber = String.Empty;
                        navigator.ViewState.ProcessOrderAtEnd = processOrderAtEnd;
                        navigator.ActivateNextView();

                        return;
                    }

                    // When information is required and no name is stored yet, advancing is left to
                    // the dialog's accept callback. That callback saves the typed name and blanks
                    // the phone and room number. Returning here keeps the view from advancing
                    // before the dialog is answered.
                    if (String.IsNullOrEmpty(navigator.ViewState.Order.EndUserName))
                    {
                        InputControl content = new InputControl(String.Empty, false);

                        ViewUtils.OpenDialog(this, "S_Views_EditPhotos_ConfirmDryLabOrder_Name", content, () =>
                            {
                                navigator.ViewState.Order.EndUserName = content.TypedText;
                                navigator.ViewState.Order.EndUserPhone = String.Empty;
                                navigator.ViewState.Order.EndUserRoomNumber = String.Empty;
                                navigator.ViewState.ProcessOrderAtEnd = processOrderAtEnd;
                                navigator.ActivateNextView();
                            });

                        return;
                    }

                    // A name is already present, so the stored end-user details are kept and the
                    // view advances directly.
                    navigator.ViewState.ProcessOrderAtEnd = processOrderAtEnd;
                    navigator.ActivateNextView();
                }
            }
            else
            {
                ViewUtils.DisplayMessage(this, "S_Views_EditPhotos_ConfirmDryLabOrder_NoImage");
            }
        }

        /// <summary>
        /// Shows a message and stops when no photo is selected. In multiple selection mode it opens
        /// the edit button's context menu; otherwise it switches straight to edit mode.
        /// </summary>
        private void EditPhotos()
        {
            List<PhotoItem> photos = mic.SelectedItems.Cast<PhotoItem>().ToList();

            if (photos.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");

                return;
            }

            if (mic.SelectionMode == System.Windows.Controls.SelectionMode.Multiple)
            {
                CheckMenuVisibilitiesAndOpenContextMenu(EditPhotosButton);
            }
            else
            {
                SwitchToEdit(SwitchType.Edit);
            }
        }

        private void EditTexts()
        {
            SwitchToEdit(SwitchType.Texts);
        }

        /// <summary>
        /// Reads the element selected in the current image's text editor before unselecting the
        /// editor, then passes it to UpdateImageTextControl. Nothing happens when there is no edit
        /// control, no text editor or no selected element.
        /// </summary>
        private void EditText()
        {
            EditPhotoControl editPhotoControl = currentEditPhotoControl;

            if (editPhotoControl != null)
            {
                EditImageTextControl editImageTextControl = editPhotoControl.CurrentEditImageControl.GetCurrentEditImageTextControl();

                if (editImageTextControl != null)
                {
                    ImageTextControl elementControl = editImageTextControl.GetSelectedElement();

                    editImageTextControl.Unselect();

                    if (elementControl != null)
                    {
                        UpdateImageTextControl(editImageTextControl, elementControl);
                    }
                }
            }
        }

        /// <summary>
        /// Releases what the view holds once it unloads: the current-view reference,
        /// large-thumbnail creation for opened items, the opened images, the edit photo control and
        /// its photo, and the PJP panel binding. CommonUtils.CollectGC is called afterwards.
        /// </summary>
        private void EditPhotosView_Unloaded(object sender, RoutedEventArgs e)
        {
            CurrentEditPhotosView = null;

            IEnumerable<PhotoItem> openedItems = mic.GetOpenedItems<PhotoItem>();

            foreach (PhotoItem photoItem in openedItems)
            {
                photoItem.CreateLargeThumbnail = false;
            }

            this.CloseOpenedImages();

            this.EditPhotoPanel.Content = null;

            if (currentEditPhotoControl != null)
            {
                currentEditPhotoControl.Photo = null;
                currentEditPhotoControl.RefreshPhoto();
                currentEditPhotoControl = null;
            }

            this.PJPPanel.DataContext = null;

            CommonUtils.CollectGC();

            // The mouse-wheel flag lives on EditImageControl for all instances, and this resets it
            // only when the controller shows the PJP panel.
            if (controller.ShowPJP)
            {
                EditImageControl.IsMouseWheelEnabledWithoutKeyGlobal = false;
            }
        }

        /// <summary>
        /// Runs only when GetSelectedPhotos returns at least one photo. Each selected photo is
        /// cloned into the same parent group and into the loader, and the clone is marked selected
        /// and displayed with the source's preview mode.
        /// </summary>
        private void ClonePhotos()
        {
            IList<PhotoItem> args = GetSelectedPhotos();

            if (args.Count > 0)
            {
                List<PhotoItem> newPhotos = new List<PhotoItem>();
                foreach (PhotoItem photoItem in mic.SelectedItems)
                {
                    PhotoItem newPhotoItem = photoItem.GetCloned();
                    newPhotoItem.PreviewMode = photoItem.PreviewMode;
                    newPhotoItem.Selected = true;
                    newPhotoItem.IsDisplayed = true;

                    photoItem.Parent.Items.Add(newPhotoItem);
                    mic.Loader.AddItem(newPhotoItem);

                    newPhotos.Add(newPhotoItem);
                }

                // The selection is cleared first so that only the new clones end up selected; the
                // view then scrolls to the first clone.
                mic.UnselectAll(false);

                mic.SelectItems(newPhotos.Cast<MediaItem>().ToList());
                mic.UpdateView(newPhotos.First(), false);

                // The clones are optimized on a thread-pool thread, while photo positions and the
                // price are updated straight away on the calling thread.
                ThreadPool.QueueUserWorkItem((state) =>
                    {
                        mic.Loader.OptimizeItems(newPhotos.ToArray());
                    });

                UpdateCurrentPhotoPositions();
                UpdatePrice();
            }
        }

        private void CloneAndAddProducts()
        {
            this.AddProduct(true);
        }

        /// <summary>
        /// Clones each selected photo into the view state's composition list, which is cleared
        /// first, under a fresh photo token. The clones are loaded as a hidden list group, the
        /// given product is set with no theme, and the composition task is started.
        /// </summary>
        private void CreateComposition(Product p)
        {
            var orderVN = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            var orderNavigatorState = ViewUtils.GetViewState(this);
            orderNavigatorState.PhotosForComposition.Clear();
            orderVN.ViewState.CurrentPhotoToken = Guid.NewGuid();
            foreach (PhotoItem pi in mic.SelectedItems)
            {
                var pc = pi.GetCloned();
                orderNavigatorState.PhotosForComposition.Add(pc);
            }
            var grId = new ListMediaGroup(null, String.Empty, new List<MediaItem>(orderNavigatorState.PhotosForComposition), null);
            grId.Visible = false;
            orderVN.ViewState.PhotoLoader.BeginSession(grId);
            // WaitOne blocks the calling thread until the group's items-added handle is signalled,
            // so the task starts only after the loader has added the clones.
            grId.ItemsAddedWaitHandle.WaitOne();
            orderVN.ViewState.Product = p;
            orderVN.ViewState.ProductTheme = null;
            orderVN.StartTask(new NewOrderWithCompositionProductViewTask(true, false));
        }

        private void CopyCommands()
        {
            // Stores a new list of the single selected photo's commands in copiedCommands;
            // OnSingleSelectedPhoto decides whether the callback runs.
            this.OnSingleSelectedPhoto(photo => copiedCommands = photo.Commands.ToList());
        }

        /// <summary>
        /// Switches to crop editing only when at least one photo is selected; otherwise it shows
        /// the no-photo message.
        /// </summary>
        private void CropPhotos()
        {
            List<PhotoItem> photos = mic.SelectedItems.Cast<PhotoItem>().ToList();

            if (photos.Count == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected");

                return;
            }

            SwitchToEdit(SwitchType.Crop);
        }

        /// <summary>
        /// Lowers the quantity by one on every photo here, and on the selected photos in
        /// DecrementQuantity, without optimization. ExecuteOnPhotos then updates the price once.
        /// </summary>
        private void DecrementAllQuantity()
        {
            this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.AllPhotos, false, x => x.Quantity -= 1);
        }

        private void DecrementQuantity()
        {
            this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.SelectedPhotos, false, x => x.Quantity -= 1);
        }

        /// <summary>
        /// With useWait, the owner view's wait indicator is shown, and after a 150 ms pause on a
        /// thread-pool thread the action is invoked on this view's dispatcher. Without useWait, the
        /// action runs at once on the caller's thread.
        /// </summary>
        private void DisplayWaitAndRun(bool useWait, Action action)
        {
            if (useWait)
            {
                var owner = this.FindAncestor<IOrderView>();

                owner.DisplayWait();

                ThreadPool.QueueUserWorkItem(state1 =>
                {
                    System.Threading.Thread.Sleep(150);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            action.Invoke();
                        }
                        finally
                        {
                            // The finally block hides the wait indicator even when the action
                            // throws.
                            owner.HideWait();
                        }
                    }));
                });
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Switches the selected photos from crop to fit. It asks for confirmation first only when
        /// GetDotNotApplyCropConfirmationMessage returns a message.
        /// </summary>
        private void DoNotApplyCrop()
        {
            string confirmationMessage = this.GetDotNotApplyCropConfirmationMessage();

            if (confirmationMessage != null)
            {
                ViewUtils.ShowConfirmation(this, confirmationMessage, () => this.ExecuteDoNotApplyCrop());
            }
            else
            {
                this.ExecuteDoNotApplyCrop();
            }
        }

        /// <summary>
        /// Turns crop off for every photo whose fit or fill can change, behind an optional
        /// confirmation. The warning flag is cleared in this method, not inside the confirmed
        /// action.
        /// </summary>
        private void DoNotApplyCropForAll()
        {
            var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (navigator != null)
            {
                string confirmationMessage = this.GetDotNotApplyCropConfirmationMessage("S_Messages_FitAllPhotosConfirmation");

                this.ExecuteActionOnPhotosWithConfirmation(confirmationMessage, EditPhotosView.PhotoItemActionDestination.AllPhotos, false, (photo) =>
                    {
                        if (photo.CanChangeFitOrFill())
                        {
                            photo.ApplyCrop = false;
                        }
                    });

                navigator.ViewState.ShowDoNotApplyCropWarning = false;
            }
        }

        /// <summary>
        /// Returns the fit-first warning key when both the view state and the controller still ask
        /// for the crop warning. Otherwise it returns the message passed in, which defaults to null
        /// and means no confirmation.
        /// </summary>
        private string GetDotNotApplyCropConfirmationMessage(string confirmationMessage = null)
        {
            var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if ((navigator != null) && (navigator.ViewState.ShowDoNotApplyCropWarning == true) && (controller.ShowDoNotApplyCropWarning == true))
            {
                return "S_Messages_FitPhotoFirstConfirmation";
            }

            return confirmationMessage;
        }

        /// <summary>
        /// Clears the view-state warning flag so the fit warning is not asked again, then turns
        /// crop off on the selected photos.
        /// </summary>
        private void ExecuteDoNotApplyCrop()
        {
            var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (navigator != null)
            {
                navigator.ViewState.ShowDoNotApplyCropWarning = false;

                this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.SelectedPhotos, false, (x) => x.ApplyCrop = false);
            }
        }

        /// <summary>
        /// Returns early when the current selected item is not a PhotoItem. Otherwise it loads that
        /// photo for editing and re-enters zoom for it when zoom mode is on.
        /// </summary>
        private void CheckSelection()
        {
            var item = mic.SelectedItem as PhotoItem;

            if (item == null)
                return;

            SelectPhotoForEdit(item);

            if (isInZoomMode == true)
            {
                EnterZoom();
            }

            if ((controller.ShowCommandsBorder == true) || (controller.ShowPJP == true))
            {
                CommandsBorder.DataContext = item;
                EditPhotosDoublePhotoControl.DataContext = item;
            }

            if (tagsControl != null)
            {
                // The tag controls show only the tags that every selected event photo shares, as
                // found by GetCommonEventTags.
                var items = mic.SelectedItems.Cast<EventPhotoItem>().ToList();

                if (items.Count > 0)
                {
                    var tags = GetCommonEventTags(items);

                    tagsControl.SetTags(tags);
                }
            }

            if (selectEventPhotoTagsControl != null)
            {
                var eventPhotoItems = mic.SelectedItems.Cast<EventPhotoItem>().ToList();
                if (eventPhotoItems.Count > 0)
                {
                    var tags = GetCommonEventTags(eventPhotoItems);

                    selectEventPhotoTagsControl.SetTags(tags);
                }
            }

            if (selectProductsAndFramesControl != null)
            {
                var photoItems = mic.SelectedItems.Cast<PhotoItem>().ToList();
                if (photoItems.Count > 0)
                {
                    // BeginUpdate and EndUpdate bracket the product and frame assignments, and the
                    // finally block makes sure EndUpdate runs even if an assignment throws. A
                    // value shared by all the selected photos is shown; otherwise null is shown.
                    selectProductsAndFramesControl.BeginUpdate();
                    try
                    {
                        selectProductsAndFramesControl.SelectedProduct = this.GetCommonProduct(photoItems);
                        selectProductsAndFramesControl.SelectedFrame = this.GetCommonProductFrame(photoItems);
                    }
                    finally
                    {
                        selectProductsAndFramesControl.EndUpdate();
                    }
                }
            }

            // The PJP panel is bound to the same photo that drives the rest of this refresh.
            this.PJPPanel.DataContext = item;
        }

        private void DryLabDeleteOrder()
        {
            // The dry-lab order is cancelled only after the user confirms, and only when an order
            // navigator is found; this starts CancelDryLabOrderViewTask.
            ViewUtils.ShowConfirmation(this, "S_Views_EditPhotos_DryLabDeleteOrder", () =>
            {
                var voc = NavigationUtils.GetViewNavigator<OrderViewState>(this);

                if (voc != null)
                {
                    voc.StartTask(new CancelDryLabOrderViewTask());
                }
            });
        }

        #region EnterModify

        /// <summary>
        /// Each of these entry points only switches the preview mode through ChangePreviewMode.
        /// </summary>
        private void EnterCrop()
        {
            ChangePreviewMode(PhotoPreviewMode.Crop);
        }

        private void EnterRedEye(PhotoPreviewMode mode)
        {
            ChangePreviewMode(mode);
        }

        private void EnterTilt()
        {
            ChangePreviewMode(PhotoPreviewMode.Tilt);
        }

        /// <summary>
        /// Shows a large preview of the selected photo on the customer monitor unless that monitor
        /// is virtual. The zoom flag is set before the thumbnail is generated, so it stays on even
        /// if generation fails.
        /// </summary>
        private void EnterZoom()
        {
            try
            {
                var photoItem = mic.SelectedItem as PhotoItem;

                if ((photoItem != null) && (customerMonitor.IsVirtual == false))
                {
                    isInZoomMode = true;
                    photoItem.CreateLargeThumbnail = true;

                    // The large thumbnail is generated under a lock on the photo item.
                    lock (photoItem)
                    {
                        photoItem.GenerateLargeThumbnail();
                    }

                    customerMonitor.ShowElement2(photoItem.GetPreviewControl("Tiny", new Size(1000, 1000)));
                }
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        #endregion

        #region Enqueue

        /// <summary>
        /// Appends the command to every photo without asking for confirmation.
        /// </summary>
        private void EnqueueCommandForAll(ImageCommand imageCommand)
        {
            this.ApplyCommandsOnPhotos
            (
                confirmationMessage: null,
                destination: EditPhotosView.PhotoItemActionDestination.AllPhotos,
                modificationType: ApplyCommandsModification.Enqueue,
                commands: imageCommand
            );
        }

        /// <summary>
        /// The value given is not applied directly; GetCorrectionStep turns it into the step
        /// configured for this effect, and that step is enqueued on the selected photos.
        /// </summary>
        private void EnqueueCommand(ImageEffect effect, double value = 0)
        {
            value = DiLandApp.Core.Settings.GetCorrectionStep(effect, value);

            this.EnqueueCommands(new ImageCommand(effect, value));
        }

        private void EnqueueCommand(params ImageCommand[] commands)
        {
            this.EnqueueCommands(commands);
        }

        private void EnqueueCommands(params ImageCommand[] commands)
        {
            this.ApplyCommandsOnPhotos(null, EditPhotosView.PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue, commands);
        }

        #endregion

        private ValnoRa.Base.Imaging.ImageCommand GetAutoCorrectionCommand()
        {
            return DiLandApp.Core.GetAutoCorrectionCommand();
        }

        /// <summary>
        /// Does nothing when no order navigator is found or when the destination yields no photos.
        /// Otherwise it runs the action, refreshes the current edit control's details and, when
        /// asked, queues optimization.
        /// </summary>
        private void ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination destination, bool optimize, Action<PhotoItem> action)
        {
            var vn = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (vn != null)
            {
                var photos = this.GetPhotosByDestination(destination);

                if (photos.Count > 0)
                {
                    this.ExecuteOnPhotos(photos, action);

                    var editPhotoControl = currentEditPhotoControl;
                    if (editPhotoControl != null)
                    {
                        editPhotoControl.UpdateDetails();
                    }

                    if (optimize == true)
                    {
                        // Optimization runs on a thread-pool thread over the photo list taken at
                        // call time.
                        ThreadPool.QueueUserWorkItem(
                            state =>
                            {
                                vn.ViewState.PhotoLoader.OptimizeItems(photos.Cast<MediaItem>().ToArray());
                            });
                    }
                }
            }
        }

        #region GetPhotos

        private void ExecuteOnNextPhotos(Action<PhotoItem> action)
        {
            this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.NextPhotos, false, action);
        }

        /// <summary>
        /// Each photo is marked displayed before its action runs. The selection reset and the price
        /// update happen once for the whole batch.
        /// </summary>
        private void ExecuteOnPhotos(IEnumerable<PhotoItem> photos, Action<PhotoItem> action)
        {
            foreach (PhotoItem photoItem in photos)
            {
                photoItem.IsDisplayed = true;
                action.Invoke(photoItem);
            }

            mic.ResetSelection();
            UpdatePrice();
        }

        /// <summary>
        /// Defaults to optimizing, unlike most of the callers here, which pass false.
        /// </summary>
        private void ExecuteOnSelectedPhotos(Action<PhotoItem> action, bool optimize = true)
        {
            this.ExecuteActionOnPhotos(EditPhotosView.PhotoItemActionDestination.SelectedPhotos, optimize, action);
        }

        /// <summary>
        /// A null or empty message runs the action straight away; any other message runs it only
        /// after the user confirms.
        /// </summary>
        private void ExecuteActionOnPhotosWithConfirmation(string confirmationMessage, EditPhotosView.PhotoItemActionDestination destination, bool optimize, Action<PhotoItem> action)
        {
            if (!String.IsNullOrEmpty(confirmationMessage))
            {
                ViewUtils.ShowConfirmation(this, confirmationMessage, () => this.ExecuteActionOnPhotos(destination, optimize, action));
            }
            else
            {
                this.ExecuteActionOnPhotos(destination, optimize, action);
            }
        }

        #endregion

        #region CheckSelection

        /// <summary>
        /// Returns the first photo's tags only when every photo has the same tag count and shares
        /// all of them. Example: tags {x,y} and {y,x} give {x,y}, while {x,y} and {x,z} overlap in
        /// 1 of 2 and give an empty list. An empty input also gives an empty list.
        /// </summary>
        private IEnumerable<EventTag> GetCommonEventTags(IList<EventPhotoItem> items)
        {
            if (items.Count > 0)
            {
                var tags = items[0].EventPhoto.Tags.ToList();

                if (items.All(ep => ep.EventPhoto.Tags.Count == tags.Count && ep.EventPhoto.Tags.Intersect(tags).Count() == tags.Count))
                {
                    return tags;
                }
            }

            return new List<EventTag>();
        }

        /// <summary>
        /// Returns the first photo's product when every photo has that same product, compared with
        /// ==, and null otherwise or for an empty list. GetCommonProductFrame follows the same rule
        /// for frames.
        /// </summary>
        private ValnoRa.DiLand.Library.Domain.Product GetCommonProduct(IList<PhotoItem> items)
        {
            if (items.Count > 0)
            {
                var candidateResult = items[0].Product;

                if (items.All(x => x.Product == candidateResult))
                {
                    return candidateResult;
                }
            }

            return null;
        }

        private ValnoRa.DiLand.Library.Domain.ProductFrame GetCommonProductFrame(IList<PhotoItem> items)
        {
            if (items.Count > 0)
            {
                var candidateResult = items[0].ProductFrame;

                if (items.All(x => x.ProductFrame == candidateResult))
                {
                    return candidateResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from the first photo's product, frame and paper type, and clears each one (null
        /// or Undefined) at the first photo that differs; once cleared, a value stays cleared.
        /// Example: products A, A, B give null while matching frames are kept. An empty list sets
        /// all three cleared and returns false.
        /// </summary>
        private bool GetMultiSelectedValues(IList<PhotoItem> items, out ValnoRa.DiLand.Library.Domain.Product product, out ValnoRa.DiLand.Library.Domain.PaperType paperType, out ValnoRa.DiLand.Library.Domain.ProductFrame frame)
        {
            if (items.Count > 0)
            {
                product = items[0].Product;
                frame = items[0].ProductFrame;
                paperType = items[0].PaperType;

                foreach (var item in items)
                {
                    if ((product != null) && (item.Product != product))
                    {
                        product = null;
                    }

                    if ((frame != null) && (item.ProductFrame != frame))
                    {
                        frame = null;
                    }

                    if ((paperType != PaperType.Undefined) && (item.PaperType != paperType))
                    {
                        paperType = PaperType.Undefined;
                    }
                }

                return true;
            }

            product = null;
            paperType = PaperType.Undefined;
            frame = null;

            return false;
        }

        #endregion

        #endregion

        #region KeyBinding Events

        private void EditWithExternalTool()
        {
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
