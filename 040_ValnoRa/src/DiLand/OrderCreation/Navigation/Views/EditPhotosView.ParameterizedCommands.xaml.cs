/*
 * Turns string-named UI commands into edits on the photos of an order: correction presets,
 * image-effect toggles, products, frames, paper types, filters and event tags. The command switch
 * only runs when the view finds a ViewNavigator<OrderViewState>, and several branches read its
 * ViewState.UnitOfWork. The three toggle branches work the same way. They remove the related
 * ImageCommand entries from each selected photo's Commands list, then call ApplyCommandsOnPhotos
 * with Enqueue, then call UpdateCorrectionValues on every selected photo. The remaining methods
 * add date stamps, start photo- and product-adding view tasks, save or reload history, and run the
 * product dialog, which either changes the selected photos or clones them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.Components;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for EditPhotosView.xaml
    /// </summary>
    public partial class EditPhotosView : UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor, IEditPhotosContainer
    {
        /// <summary>
        /// An unknown command name matches no case and has no effect. Each case casts parameter to
        /// the type it expects, so a parameter of the wrong type throws InvalidCastException.
        /// </summary>
        public void ExecuteParameterizedCommand(string command, object parameter)
        {
            ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            
            // Without a navigator every command is ignored, including those whose case never
            // touches the navigator.
            if (navigator != null)
            {
                switch (command)
                {
                    case "UpdateCorrectionPreset":
                        // The update goes through OnSingleSelectedPhoto. ApplyCorrectionPreset, by
                        // contrast, targets all selected photos.
                        this.OnSingleSelectedPhoto(x => x.UpdateCorrectionPreset((CorrectionPreset)parameter));
                        break;
                    case "DeleteCorrectionPreset":
                        CorrectionPreset.DeleteCorrectionPreset(((CorrectionPreset)parameter).Oid);
                        // Raised only after the preset is deleted by its Oid, so subscribers
                        // reloading presets no longer see it. The payload is null.
                        EventAggregator.Instance.RaiseEvent<object>("CorrectionPresetsChanged", null);
                        break;
                    case "ApplyProduct":
                        break;
                    case "ApplyCorrectionPreset":
                        {
                            CorrectionPreset preset = (CorrectionPreset)parameter;
                            // The preset's Commands string is parsed into ImageCommand objects.
                            // Replace mode passes them as the new command set for each selected
                            // photo.
                            ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Replace, ImageCommandUtils.ConvertStringToCommands(preset.Commands).ToArray());
                        }

                        break;
                    case "ToggleLanrenexMaticJadeEnableSkinReductionLevel":
                        {
                            // The parameter must be a boxed int. A long or a string fails the
                            // cast.
                            int skinReductionLevel = (int)parameter;
                            IEnumerable<ImageEffect> effects = new List<ImageEffect>()
                            {
                                ImageEffect.LanrenexMaticJadeEnableSkinReductionLevel, ImageEffect.LanrenexMaticJadeSkinReductionLevel
                            };
                            // Computed once before any photo changes, so every selected photo gets
                            // the same on or off decision.
                            bool applyToggleLevel = this.HasToApplyToggleLevel(ImageEffect.LanrenexMaticJadeSkinReductionLevel, skinReductionLevel);

                            foreach (PhotoItem photo in this.GetSelectedPhotos())
                            {
                                List<ImageCommand> commands = photo.Commands;
                                // ToList copies the matches first. Removing from photo.Commands
                                // while the LINQ query still enumerated it would throw.
                                var commandsToRemove = commands.Where(x => effects.Contains(x.Effect)).ToList();

                                foreach (var command1 in commandsToRemove)
                                {
                                    photo.Commands.Remove(command1);
                                }

                                // When on, both the enable flag (1) and the level are written.
                                // When off, only an explicit enable value of 0 is written, and the
                                // old level command stays removed.
                                if (applyToggleLevel)
                                {
                                    photo.Commands.Add(new ImageCommand(ImageEffect.LanrenexMaticJadeEnableSkinReductionLevel, 1));
                                    photo.Commands.Add(new ImageCommand(ImageEffect.LanrenexMaticJadeSkinReductionLevel, skinReductionLevel));
                                }
                                else
                                {
                                    photo.Commands.Add(new ImageCommand(ImageEffect.LanrenexMaticJadeEnableSkinReductionLevel, 0));
                                }
                            }

                            // After the direct list edits, ApplyCommandsOnPhotos is called with
                            // Enqueue. The on case also passes the enable command with value 1;
                            // the off case passes no commands.
                            if (applyToggleLevel)
                            {
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue, new ImageCommand(ImageEffect.LanrenexMaticJadeEnableSkinReductionLevel, 1));
                            }
                            else
                            {
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue);
                            }

                            // Runs last, after both the direct list edits and the enqueue call.
                            foreach (PhotoItem x in this.GetSelectedPhotos())
                            {
                                x.UpdateCorrectionValues();
                            }

                            break;
                        }
                    case "ToggleFaceCorrectionOnOff":
                        {
                            // value is shared by all photos in the loop. Once one photo resets it
                            // to 0, later photos are compared against 0. For example, with
                            // parameter 2 and a first photo holding only face-enhancement value 2,
                            // value becomes 0 for the rest of the selection.
                            int value = (int)parameter;
                            foreach (PhotoItem x in this.GetSelectedPhotos())
                            {
                                List<ImageCommand> commands = x.Commands.Where(y => y.Effect == ImageEffect.LanrenexMaticJadeFaceEnhancement).ToList();

                                // Distinct lets duplicates count as one value: [2,2] becomes [2]
                                // and matches parameter 2. [1,2] has two values, so it never
                                // matches. A photo with no such commands gives an empty list and
                                // never matches either.
                                List<int> commandValues = commands.Select(c => (int)c.Value).Distinct().ToList();
                                if (commandValues.Count == 1 && commandValues.Single() == value)
                                {
                                    value = 0;
                                }

                                foreach (ImageCommand command1 in commands)
                                {
                                    x.Commands.Remove(command1);
                                }
                            }

                            // Zero or a negative value enqueues nothing, so the face-enhancement
                            // commands stay removed.
                            if (value > 0)
                            {
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue, new ImageCommand(ImageEffect.LanrenexMaticJadeFaceEnhancement, value));
                            }
                            else
                            {
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue);
                            }

                            foreach (PhotoItem x in this.GetSelectedPhotos())
                            {
                                x.UpdateCorrectionValues();
                            }

                            break;
                        }

                    case "ToggleLanrenexMaticJadeLevel":
                        {
                            int value = (int)parameter;
                            // The list of effects to clear is built from LanrenexMaticLevel plus every
                            // ImageEffect member whose name starts with "LanrenexMaticJade". Renaming
                            // an enum member changes which commands get cleared here.
                            List<ImageEffect> effects = new List<ImageEffect> { ImageEffect.LanrenexMaticLevel };
                            // Evaluated before the loop below strips the commands from the
                            // selected photos.
                            bool applyToggleLevel = this.HasToApplyToggleLevel(ImageEffect.LanrenexMaticJadeLevel, value);

                            // Enum.GetValues returns boxed values, so each is turned into its name
                            // for the prefix test and cast back before it is added.
                            foreach (var effect in Enum.GetValues(typeof(ImageEffect)))
                            {
                                string name = effect.ToString();
                                if (name.StartsWith("LanrenexMaticJade"))
                                {
                                    effects.Add((ImageEffect)effect);
                                }
                            }

                            // All LanrenexMatic and Jade commands, including skin and face settings,
                            // are stripped from each selected photo before the single level
                            // command is enqueued.
                            foreach (PhotoItem photo in this.GetSelectedPhotos())
                            {
                                List<ImageCommand> commands = photo.Commands;
                                List<ImageCommand> commandsToRemove = commands.Where(x => effects.Contains(x.Effect)).ToList();

                                foreach (ImageCommand command1 in commandsToRemove)
                                {
                                    photo.Commands.Remove(command1);
                                }
                            }

                            if (applyToggleLevel)
                            {
                                // The level command is enqueued only when turning on. Turning off
                                // leaves every LanrenexMatic and Jade command removed.
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue, new ImageCommand(ImageEffect.LanrenexMaticJadeLevel, value));
                            }
                            else
                            {
                                this.ApplyCommandsOnPhotos(null, PhotoItemActionDestination.SelectedPhotos, ApplyCommandsModification.Enqueue);
                            }

                            foreach (PhotoItem x in this.GetSelectedPhotos())
                            {
                                x.UpdateCorrectionValues();
                            }

                            break;
                        }

                    case "ApplyProductKey":
                        {
                            // XPO's UnitOfWork derives from Session. The parameter is used as the
                            // object key to load the Product in the view state's unit of work.
                            Product product = ((Session)navigator.ViewState.UnitOfWork).GetObjectByKey<Product>(parameter);
                            product.ApplyProductBrush();

                            // The CacheOfPrinterContext is disposed when the using block ends, so
                            // it wraps only the product assignment. That assignment targets all
                            // photos, not just the selected ones.
                            using (new CacheOfPrinterContext(product.Session))
                            {
                                this.ExecuteActionOnPhotos(PhotoItemActionDestination.AllPhotos, true, x => x.SelectWith(product, PhotoPreviewMode.Product));
                            }
                            break;
                        }

                    case "ApplyProductFrame":
                        {
                            // Unlike ApplyProductKey, the frame goes only to the selected photos,
                            // and no printer-cache context is opened.
                            ProductFrame productFrame = ((Session)navigator.ViewState.UnitOfWork).GetObjectByKey<ProductFrame>(parameter);
                            this.ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, x =>
                                {
                                    x.ProductFrame = productFrame;
                                });

                            break;
                        }

                    case "ApplyFilter":
                        {
                            int FilterID = (int)parameter;
                            // The parameter must be a boxed int filter id.
                            this.ApplyFilter(FilterID);
                            break;
                        }

                    case "ApplyPaperType":
                        // Differs from ApplyPaperTypeWithoutChecking in two ways: it passes true
                        // to ChangePaperType and wraps the change in a printer-cache context on
                        // the view state's unit of work.
                        using (new CacheOfPrinterContext(navigator.ViewState.UnitOfWork))
                        {
                            PaperType paperType = (PaperType)parameter;
                            this.ChangePaperType(paperType, true);
                        }

                        break;
                    case "ApplyPaperTypeWithoutChecking":
                        {
                            PaperType paperType = (PaperType)parameter;
                            this.ChangePaperType(paperType, false);
                            break;
                        }

                    case "ApplyAutoProductByWidth":
                        {
                            // Expects "width_type". For example, "150_LC" gives width 150 and the
                            // LC flag true, while "150_X" gives false. A string without '_' throws
                            // IndexOutOfRangeException on pair[1], and a non-numeric width makes
                            // int.Parse throw FormatException.
                            string[] pair = ((string)parameter).Split('_');
                            int width = int.Parse(pair[0]);
                            string type = pair[1];
                            this.ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, x => this.ApplyProductByWidth(x, width, type == "LC"));
                            break;
                        }

                    case "ApplyEventTags":
                        // The three tag commands differ only in destination: the selected photos,
                        // the next photos, or all photos.
                        this.ChangeTagsOnPhotos(PhotoItemActionDestination.SelectedPhotos, parameter);
                        break;

                    case "ApplySameTagsToNextPhotos":
                        {
                            this.ChangeTagsOnPhotos(PhotoItemActionDestination.NextPhotos, parameter);
                        }

                        break;

                    case "ApplySameTagsToAllPhotos":
                        {
                            this.ChangeTagsOnPhotos(PhotoItemActionDestination.AllPhotos, parameter);
                        }

                        break;
                }
            }
        }

        private void AddDateStamp()
        {
            // Always sets the flag to true on the selected photos; it does not toggle. Compare
            // AddDateStampToAll.
            this.ExecuteOnSelectedPhotos(photo => photo.PrintDateStamp = true);
        }

        /// <summary>
        /// Returns Visible if the current PhotoSourceMode equals any of the given modes. It returns
        /// Collapsed when nothing matches, when modes is empty, or when there is no navigator. For
        /// example, with current mode B, (A, B) gives Visible and (A) gives Collapsed.
        /// </summary>
        public Visibility GetComputedPhotoSourceModeVisibility(params PhotoSourceMode[] modes)
        {
            ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (navigator != null)
            {
                foreach (PhotoSourceMode mode in modes)
                {
                    if (navigator.ViewState.PhotoSourceMode == mode)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }

        public void ReloadChangesFromHistory()
        {
            // Passes true as the second argument, whereas SaveChangesInHistory passes false. The
            // previousViewOnCancel flag is set only on reload.
            this.ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, x => x.ReloadChangesFromHistory());
            this.previousViewOnCancel = true;
        }

        public void SaveChangesInHistory()
        {
            this.ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, false, x => x.SaveChangesInHistory());
        }

        private void AddDateStampToAll()
        {
            PhotoItemActionDestination destination = PhotoItemActionDestination.AllPhotos;
            
            IList<PhotoItem> photos = this.GetPhotosByDestination(destination);

            // Acts as a toggle for all photos. If every photo is stamped, it asks to remove the
            // stamps; otherwise it asks to add them. An empty photo list makes All return true, so
            // the removal prompt appears.
            if (photos.All(x => x.PrintDateStamp))
            {
                this.ExecuteActionOnPhotosWithConfirmation("S_Messages_RemoveDateStampToAllConfirmation", PhotoItemActionDestination.AllPhotos, false, x => x.PrintDateStamp = false);
            }
            else
            {
                this.ExecuteActionOnPhotosWithConfirmation("S_Messages_AddDateStampToAllConfirmation", PhotoItemActionDestination.AllPhotos, false, x => x.PrintDateStamp = true);
            }
        }

        private void AddDryLabPhotos()
        {
            // The callback looks up the navigator when a source is picked, not when the dialog
            // opens, and starts a DryLabAddPhotosViewTask for that source.
            SelectDryLabPhotoSourceControl content = new SelectDryLabPhotoSourceControl(
                source =>
                    {
                        ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

                        if (navigator != null)
                        {
                            navigator.StartTask(new DryLabAddPhotosViewTask(source), false);
                        }
                    });

            // The dialog's confirm action is empty; the work happens in the control's source
            // callback.
            ViewUtils.OpenDialog(this, "S_Views_DryLab_SelectPhotoSource", content, () => { });
        }

        private void AddEventPhotos()
        {
            ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (navigator != null)
            {
                // A new SearchEventPhotosParams drops any earlier search. The state is set before
                // StartTask so the task sees it.
                navigator.ViewState.SearchEventPhotosParams = new SearchEventPhotosParams();
                navigator.ViewState.IsAddingProducts = true;
                navigator.StartTask(new AddEventPhotosToOrderViewTask(), false);
            }
        }

        private void AddPhotos()
        {
            // Any strategy other than these two makes the method do nothing.
            if (this.controller.AddPhotosStrategy == AddPhotosStrategy.AddEndUserPhotos)
            {
                this.AddDryLabPhotos();
            }
            else if (this.controller.AddPhotosStrategy == AddPhotosStrategy.AddEventPhotos)
            {
                this.AddEventPhotos();
            }
        }

        private void AddProduct(bool clone)
        {
            ViewNavigator<OrderViewState> nav = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            
            if (nav != null)
            {
                Product selectedProduct = null;
                ProductFrame selectedProductFrame = null;
                PaperType selectedPaperType = PaperType.Glossy;

                List<PhotoItem> selectedPhotos = this.mic.SelectedItems.Cast<PhotoItem>().ToList();

                // With no selection, the message is shown and the next check skips all further
                // work.
                if (selectedPhotos.Count == 0)
                {
                    ViewUtils.DisplayMessage(this, "S_Lanrenex_NoPhotoSelected", null);
                }

                if (selectedPhotos.Count > 0)
                {
                    // The out parameters overwrite the Glossy and null defaults set above.
                    this.GetMultiSelectedValues(selectedPhotos, out selectedProduct, out selectedPaperType, out selectedProductFrame);

                    List<Product> products = nav.ViewState.GetPrintProductsForChangeProduct();

                    // When the core requires it, products whose default output-profile channel is
                    // not available are dropped.
                    if (DiLandApp.Core.HasToVerifyOutputProfileAvailability())
                    {
                        products = products.Where(p => OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid)).ToList();
                    }

                    // On this lab type, a selected product restricts the list to products of its
                    // exact runtime type. When no selected product is returned,
                    // PrintWithFrameProduct instances are excluded instead.
                    if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                    {
                        if (selectedProduct != null)
                        {
                            products = products.Where(x => x.IsExactInstanceOf(selectedProduct.GetType())).ToList();
                        }
                        else
                        {
                            products = products.Where(x => !x.IsExactInstanceOf(typeof(PrintWithFrameProduct))).ToList();
                        }
                    }
                    
                    products = products.Where(x => nav.ViewState.IsProductVisibleByCurrentOrderSummary(x)).ToList();

                    // The current product is added back if the filters removed it, so the dialog
                    // can still show it as the preselected choice.
                    if (selectedProduct != null && !products.Contains(selectedProduct))
                    {
                        products.Add(selectedProduct);
                    }

                    // The dialog is 200 px narrower than the view, and its height is capped at
                    // 1000. For example, a view height of 900 gives 700, and 1500 gives 1000
                    // instead of 1300.
                    SelectProductControl content = new SelectProductControl(nav.ViewState.UnitOfWork, products, selectedProduct, selectedPaperType, selectedProductFrame) { Width = this.ActualWidth - 200, Height = Math.Min(this.ActualHeight - 200, 1000) };

                    ViewUtils.OpenDialog(
                        this,
                        clone ? "S_Views_EditPhotos_AddProductAndFrames" : "S_Views_EditPhotos_ChangeProductAndFrames",
                        content,
                        () =>
                            {
                                // The callback does nothing unless a product was chosen. It first
                                // clears the product and paper filters and reapplies the default
                                // media filter.
                                if (content.SelectedProduct != null)
                                {
                                    nav.ViewState.FilterByProduct = null;
                                    nav.ViewState.FilterByPaperType = null;

                                    MediaFilter defaultFilter = this.controller.GetDefaultMediaFilter(nav.ViewState);

                                    this.mic.ApplyFilter(defaultFilter);

                                    if (clone)
                                    {
                                        List<PhotoItem> clonedPhotos = new List<PhotoItem>();

                                        // Iterates mic.SelectedItems at callback time, not the
                                        // selectedPhotos snapshot. Each clone is added to its
                                        // parent's Items and to the loader, then gets the chosen
                                        // product, paper and frame with quantity 1.
                                        foreach (PhotoItem photo in this.mic.SelectedItems)
                                        {
                                            PhotoItem clonedPhoto = photo.GetCloned();
                                            clonedPhoto.PreviewMode = photo.PreviewMode;
                                            clonedPhoto.Selected = true;
                                            clonedPhoto.IsDisplayed = true;

                                            photo.Parent.Items.Add(clonedPhoto);
                                            this.mic.Loader.AddItem(clonedPhoto);

                                            clonedPhotos.Add(clonedPhoto);

                                            clonedPhoto.SelectWith(content.SelectedProduct, PhotoPreviewMode.Product);
                                            clonedPhoto.PaperType = content.SelectedPaperType;
                                            clonedPhoto.ProductFrame = content.SelectedProductFrame;

                                            clonedPhoto.Quantity = 1;
                                        }

                                        // Passes the first clone to mic.UpdateView. clonedPhotos
                                        // holds one clone per item iterated above.
                                        this.mic.UpdateView(clonedPhotos.First());
                                    }
                                    else
                                    {
                                        foreach (PhotoItem selectedPhoto in selectedPhotos)
                                        {
                                            // The product brush is applied on every iteration,
                                            // before each photo gets the chosen product, paper
                                            // type and frame.
                                            content.SelectedProduct.ApplyProductBrush();

                                            selectedPhoto.SelectWith(content.SelectedProduct, PhotoPreviewMode.Product);
                                            selectedPhoto.PaperType = content.SelectedPaperType;
                                            selectedPhoto.ProductFrame = content.SelectedProductFrame;
                                        }
                                    }

                                    this.mic.Focus();

                                    // In both branches, the selectedPhotos snapshot of original
                                    // photos is optimized, not the clones.
                                    nav.ViewState.PhotoLoader.OptimizeItems(selectedPhotos.ToArray());
                                    
                                    this.UpdatePrice();

                                    // The selection is reset last, after focus, optimization and
                                    // the price update.
                                    this.mic.ResetSelection();
                                }
                            });
                }
            }
        }

        /// <summary>
        /// Resets the selection view state: scroll offset, current item, filters and selected
        /// photos. It then clears navigation history and starts the add-product task.
        /// </summary>
        private void AddProducts(AddPhotosMode addPhotosMode)
        {
            ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (navigator != null)
            {
                navigator.ViewState.SelectPhotosState.HorizontalOffset = 0d;
                navigator.ViewState.SelectPhotosState.CurrentItem = null;

                navigator.ViewState.IsAddingProducts = true;
                navigator.ViewState.ShowEventsPhotoSourceInThisOrder = false;

                navigator.ViewState.FilterByProduct = null;
                navigator.ViewState.FilterByPaperType = null;
    
                navigator.ViewState.SelectedPhotos.Clear();

                if (navigator.ViewState.Category != null)
                {
                    PresentationCategory category = navigator.ViewState.Category;
                    // Climbs while the parent holds only print products. For example, with C under
                    // B (only print products) and B under A (not only print products), the
                    // category becomes B.
                    while (category.Parent != null && category.Parent.ContainsOnlyPrintProducts)
                    {
                        category = category.Parent;
                    }

                    navigator.ViewState.Category = category;
                }

                // History is cleared before the task starts, so the new task begins a fresh
                // history.
                navigator.ClearHistory();
                navigator.StartTask(new AddProductViewTask(addPhotosMode), false);
            }
        }

        private void AddText()
        {
            EditPhotoControl editPhotoControl = this.currentEditPhotoControl;

            if (editPhotoControl != null)
            {
                // Only currentEditPhotoControl is null-checked. CurrentEditImageControl is used
                // directly.
                EditImageTextControl editImageTextControl = editPhotoControl.CurrentEditImageControl.GetCurrentEditImageTextControl();
                if (editImageTextControl != null)
                {
                    // The current text control is unselected first. UpdateImageTextControl is then
                    // called with null as its second argument.
                    editImageTextControl.Unselect();
                    this.UpdateImageTextControl(editImageTextControl, null);
                }
            }
        }
    }
}
