/*
 * Part of the photo editing view that maps keyboard keys to editing actions and carries out those
 * actions on the photos selected in the grid `mic`. Most actions go through
 * `ExecuteOnSelectedPhotos`, `ApplyCommandsOnPhotos` or named commands in `commandRegistry`, so a
 * key handler and a toolbar command reach the same code. Holding a key such as A, C, E, T or Z
 * enters a mode on key down and leaves it on key up, so the two registrations must stay paired.
 * Default crops and their reset are written to the current event in their own `UnitOfWork` after a
 * confirmation dialog. The double photo control shares `oldPreviewMode` between the Enter path
 * that opens it and the hide path that restores the photo's preview mode.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Controls;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Utils;
    using ValnoRa.Base.WindowsApp;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Controls;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.WindowsApp.Components;

    using System;
    using System.Collections.Generic;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;


    using KeyEventArgs = System.Windows.Input.KeyEventArgs;

    public partial class EditPhotosView : UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor, IEditPhotosContainer
    {
        /// <summary>
        /// Registers every shortcut of the view on the given key manager; the Studio-only block
        /// adds colour, brightness, navigation and Ctrl chords, while quantity keys and the
        /// hold-to-use modes are always registered.
        /// </summary>
        private void RegisterKeysOnApplicationKeyManager(ApplicationKeyManager m)
        {
            // Holding A shows the double photo control; the matching key-up registration below
            // hides it when A is released.
            m.OnKeyDown(
                Key.A,
                () =>
                    {
                        this.ShowOrHideDoublePhotoControl(true);
                    });
            m.OnKeyDown(
                Key.R,
                () => this.commandRegistry.Execute("ResetCrop"));
            m.OnKeyDown(Key.T, this.EnterTilt);
            m.OnKeyDown(Key.C, this.EnterCrop);
            // E enters red-eye mode with `PhotoPreviewMode.RedEye`; its key-up counterpart
            // `LeaveRedEye` is registered further down.
            m.OnKeyDown(Key.E, ()=> this.EnterRedEye(PhotoPreviewMode.RedEye));
            m.OnKeyDown(Key.Z, this.EnterZoom);
            // Delete runs `ApplicationCommands.New`, passing the command that the controller
            // returns for `Key.Delete` as the parameter.
            m.OnKeyDown(Key.Delete, () => ApplicationCommands.New.Execute(this.controller.GetCommandOnKey(Key.Delete), null));

            // These bindings exist only when the system settings mark the installation as Studio,
            // so non-Studio installations never respond to these keys here.
            if (DiLandApp.Core.SystemSettings.IsStudio)
            {
                m.OnKeyDown(Key.F, () => this.commandRegistry.Execute("IncrementBrightness"));
                m.OnKeyDown(Key.V, () => this.commandRegistry.Execute("DecrementBrightness"));
                m.OnKeyDown(Key.G, () => this.commandRegistry.Execute("IncrementR"));
                m.OnKeyDown(Key.B, () => this.commandRegistry.Execute("DecrementR"));
                m.OnKeyDown(Key.H, () => this.commandRegistry.Execute("IncrementG"));
                m.OnKeyDown(Key.N, () => this.commandRegistry.Execute("DecrementG"));
                m.OnKeyDown(Key.J, () => this.commandRegistry.Execute("IncrementB"));
                m.OnKeyDown(Key.M, () => this.commandRegistry.Execute("DecrementB"));
                m.OnKeyDown(Key.Space, () => this.commandRegistry.Execute("MoveToNextPhoto"));
                m.OnKeyDown(Key.Right, () => this.commandRegistry.Execute("MoveToNextPhoto"));
                m.OnKeyDown(Key.Left, () => this.commandRegistry.Execute("MoveToPrevPhoto"));
                // Up and Down move by the number of grid columns, which jumps one row; with 4
                // columns, Up moves the selection by -4 and Down by +4.
                m.OnKeyDown(Key.Up, () => this.MoveToPhoto(-1 * this.mic.Columns));
                m.OnKeyDown(Key.Down, () => this.MoveToPhoto(this.mic.Columns));

                // Enter opens the double photo control with a close button, unlike the A key which
                // only shows it while held.
                m.OnKeyDown(Key.Enter, this.ShowDoublePhotoControl);

                // The overload with a leading `true` registers the chords that `ShowHotKeys` lists
                // as CTRL+ entries, so Ctrl+Left/Right rotate while plain Left/Right navigate.
                m.OnKeyDown(
                    true,
                    Key.O,
                    this.CancelEffects);
                m.OnKeyDown(true, Key.W, () => this.commandRegistry.Execute("BlackAndWhite"));
                m.OnKeyDown(true, Key.S, () => this.commandRegistry.Execute("DryLabSaveOrder"));
                m.OnKeyDown(true, Key.Left, () => this.commandRegistry.Execute("RotateLeft"));
                m.OnKeyDown(true, Key.Right, () => this.commandRegistry.Execute("RotateRight"));
                m.OnKeyDown(true, Key.I, () => this.commandRegistry.Execute("ApplyCrop"));
                m.OnKeyDown(true, Key.P, () => this.commandRegistry.Execute("DoNotApplyCrop"));
                m.OnKeyDown(true, Key.F, () => this.commandRegistry.Execute("ChangeProduct"));
            }

            // Both the main keyboard and the numeric keypad variants are bound so either row of
            // keys changes the quantity.
            m.OnKeyDown(Key.OemPlus, this.IncrementQuantity);
            m.OnKeyDown(Key.OemMinus, this.DecrementQuantity);
            m.OnKeyDown(Key.Add, this.IncrementQuantity);
            m.OnKeyDown(Key.Subtract, this.DecrementQuantity);
            // Zero removes the photo from the order instead of calling `ChangeQuantity(0)`.
            m.OnKeyDown(Key.D0, this.RemoveFromOrder);
            m.OnKeyDown(Key.NumPad0, this.RemoveFromOrder);
            m.OnKeyDown(Key.D1, () => this.ChangeQuantity(1));
            m.OnKeyDown(Key.NumPad1, () => this.ChangeQuantity(1));
            m.OnKeyDown(Key.D2, () => this.ChangeQuantity(2));
            m.OnKeyDown(Key.NumPad2, () => this.ChangeQuantity(2));
            m.OnKeyDown(Key.D3, () => this.ChangeQuantity(3));
            m.OnKeyDown(Key.NumPad3, () => this.ChangeQuantity(3));
            m.OnKeyDown(Key.D4, () => this.ChangeQuantity(4));
            m.OnKeyDown(Key.NumPad4, () => this.ChangeQuantity(4));
            m.OnKeyDown(Key.D5, () => this.ChangeQuantity(5));
            m.OnKeyDown(Key.NumPad5, () => this.ChangeQuantity(5));
            m.OnKeyDown(Key.D6, () => this.ChangeQuantity(6));
            m.OnKeyDown(Key.NumPad6, () => this.ChangeQuantity(6));
            m.OnKeyDown(Key.D7, () => this.ChangeQuantity(7));
            m.OnKeyDown(Key.NumPad7, () => this.ChangeQuantity(7));
            m.OnKeyDown(Key.D8, () => this.ChangeQuantity(8));
            m.OnKeyDown(Key.NumPad8, () => this.ChangeQuantity(8));
            m.OnKeyDown(Key.D9, () => this.ChangeQuantity(9));
            m.OnKeyDown(Key.NumPad9, () => this.ChangeQuantity(9));

            // Key-up handlers close the modes opened by the key-down handlers above; C, E, T and Z
            // each leave the mode they entered.
            m.OnKeyUp(
                Key.A,
                () =>
                    {
                        this.ShowOrHideDoublePhotoControl(false);
                    });
            m.OnKeyUp(Key.C, LeaveCrop);
            m.OnKeyUp(Key.E, LeaveRedEye);

            m.OnKeyUp(Key.T, LeaveTilt);
            m.OnKeyUp(Key.Z, LeaveZoom);

            // Catch-all key-up handler, registered last, after the specific key-up bindings.
            m.OnKeyUp(this.OnKeyUp);
        }

        private void ReloadOriginalWithDefaultCommands()
        {
        }

        /// <summary>
        /// The `false` flag passed here matches quantity and tag changes, while crop, rotation and
        /// colour profile changes pass `true`.
        /// </summary>
        private void RemoveFromOrder()
        {
            this.ExecuteOnSelectedPhotos(p => p.RemoveFromOrder(), false);
        }

        /// <summary>
        /// Replaces, rather than appends to, the image commands of the selected photos; the first
        /// argument is passed as null.
        /// </summary>
        private void ReplaceCommands(params ImageCommand[] commands)
        {
            this.ApplyCommandsOnPhotos(
                null,
                PhotoItemActionDestination.SelectedPhotos,
                ApplyCommandsModification.Replace,
                commands);
        }

        private void ResetCrop()
        {
            this.ExecuteOnSelectedPhotos(pi => pi.ResetCrop(), true);
        }

        /// <summary>
        /// After the user confirms, clears both the horizontal and vertical default crop of the
        /// current event and commits, so later imports no longer get the stored crop; declining
        /// leaves the event untouched.
        /// </summary>
        private void ResetDefaultCrop()
        {
            ViewUtils.ShowConfirmation(
                this,
                "Eliminare il crop personalizzato e utilizzare sempre il crop standard per le prossime foto da importare?",
                () =>
                    {
                        // A new `UnitOfWork` is opened inside the confirmation callback, so
                        // nothing is read or written unless the user confirms.
                        using (UnitOfWork session = new UnitOfWork())
                        {
                            ValnoRa.DiLand.Library.Domain.Event evt = DomainHelper.GetCurrentEvent(session);
                            evt.DefaultCropForHorizontalPhotos = string.Empty;
                            evt.DefaultCropForVerticalPhotos = string.Empty;

                            session.CommitChanges();
                        }
                    });
        }

        private void Rotate(int angle)
        {
            this.ExecuteOnSelectedPhotos(photo => photo.Rotate(angle), true);
        }

        /// <summary>
        /// Reads the selected tags once and replaces the tags of each selected photo with that same
        /// collection; selected items that are not `EventPhotoItem` are skipped.
        /// </summary>
        private void selectEventPhotoTagsControl_SelectionChanged(object sender, EventArgs e)
        {
            ICollection<EventTag> newTags = this.selectEventPhotoTagsControl.GetSelectedTags();
            this.ExecuteOnSelectedPhotos(p =>
                {
                    EventPhotoItem evtp = p as EventPhotoItem;
                    if (evtp != null)
                    {
                        evtp.EventPhoto.ReplaceTags(newTags);
                    }
                }, false);
        }

        /// <summary>
        /// Does nothing unless the view is in editing mode. Otherwise it closes the opened images
        /// and hands the new photo to the edit control, which is refreshed even when `photo` is
        /// null.
        /// </summary>
        private void SelectPhotoForEdit(PhotoItem photo)
        {
            if (this.isInEditing)
            {
                this.CloseOpenedImages();

                if (photo != null)
                {
                    photo.NotifyLargeThumbnail = true;

                    // Both the newly selected photo and the previous one are optimised, since the
                    // previous one was the large image until now.
                    var photosToOptimize = new List<PhotoItem>();
                    photosToOptimize.Add(photo);
                    if (this.lastSelectedPhoto != null)
                        photosToOptimize.Add(this.lastSelectedPhoto);

                    var viewNavigator = this.GetViewNavigator<OrderViewState>();
                    if (viewNavigator != null)
                    {
                        // Optimisation runs on a thread pool thread, so selection does not wait
                        // for image loading; the list is not changed after being captured.
                        ThreadPool.QueueUserWorkItem(state => viewNavigator.ViewState.PhotoLoader.OptimizeItems(photosToOptimize.ToArray()));
                    }
                    // Updated only for a non-null photo, so a null selection keeps the earlier
                    // photo as the next one to optimise.
                    this.lastSelectedPhoto = photo;
                }

                if (this.currentEditPhotoControl != null)
                {
                    this.currentEditPhotoControl.Photo = photo;
                    this.currentEditPhotoControl.RefreshPhoto();
                    this.currentEditPhotoControl.UpdateDetails();
                }
            }
        }
        /// <summary>
        /// Lets the user pick an .icc or .icm file, makes it available in the repository's colour
        /// profile directory and assigns it to the selected photos; cancelling the dialog changes
        /// nothing.
        /// </summary>
        private void SetColorProfileToUse()
        {
            FileInfoEx fi = DialogUtils.SelectFileToOpen("ColorProfile", "(*.icc, *.icm)|*.icc;*.icm");
            if (fi == null)
            {
                return;
            }

            // The file is copied only when the target returned by the repository does not exist
            // yet; the photos store only the file name, not the full path.
            var file = DiLandRepository.Current.ColorProfilesDirectory.GetExistingOrUniqueChildFile(fi);
            if (!file.Exists)
            {
                fi.CopyTo(file.FullName, true);
            }

            this.ExecuteOnSelectedPhotos(x => x.ColorProfileToUse = file.Name, true);
        }

        private void SetCurrentPhotoAsEventTagIcon()
        {
        }

        /// <summary>
        /// After confirmation, stores the crop of the currently selected photo as the event default
        /// for photos of the same orientation. Nothing is stored when the selected item is not a
        /// `PhotoItem`.
        /// </summary>
        private void SetDefaultCrop()
        {
            ViewUtils.ShowConfirmation(
                this,
                "Impostare il crop corrente come crop predefinito per le prossime foto da caricare?",
                () =>
                {
                    // The selection is read when the user confirms, not when the dialog opens.
                    PhotoItem p = this.mic.SelectedItem as PhotoItem;

                    if (p != null)
                    {
                        Rect rect = p.CropRect;
                        Size pixelSize = p.PixelSize;
                        using (UnitOfWork session = new UnitOfWork())
                        {
                            ValnoRa.DiLand.Library.Domain.Event evt = DomainHelper.GetCurrentEvent(session);
                            // Values are truncated to integers as
                            // x,y,width,height,pixelWidth,pixelHeight; a crop at (10.7, 20.2) of
                            // 300.9 x 200 on a 4000 x 3000 photo becomes
                            // "10,20,300,200,4000,3000".
                            string value = string.Format("{0},{1},{2},{3},{4},{5}", (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, (int)pixelSize.Width, (int)pixelSize.Height);
                            // Only a strictly wider photo counts as horizontal; a square photo,
                            // such as 3000 x 3000, is stored as the vertical default.
                            if (pixelSize.Width > pixelSize.Height)
                            {
                                evt.DefaultCropForHorizontalPhotos = value;
                            }
                            else
                            {
                                evt.DefaultCropForVerticalPhotos = value;
                            }

                            session.CommitChanges();
                        }
                    }
                 });
        }

        /// <summary>
        /// Opens a text input prefilled with the photo's current single text and writes the typed
        /// text back only when the dialog's confirm callback runs.
        /// </summary>
        private void SetupCustomizedSingleText(PhotoItem photo)
        {
            InputControl inputControl = new InputControl(photo.SingleText, false);
            ViewUtils.OpenDialog(
                this,
                "S_Views_EditPhotos_Text",
                inputControl,
                () => photo.SingleText = inputControl.TypedText);
        }

        /// <summary>
        /// Shows the selected photo in the double photo control at its original preview. It is
        /// skipped while C is held or when the selected photo is not among the opened items.
        /// </summary>
        private void ShowDoublePhotoControl()
        {
            if (this.controller.OpenPhotoOnDoubleClick)
            {
                if (Keyboard.IsKeyDown(Key.C))
                {
                    return;
                }

                PhotoItem photo = this.mic.SelectedItem as PhotoItem;
                if (photo != null)
                {
                    if (!this.mic.GetOpenedItems<PhotoItem>().Contains(photo))
                    {
                        return;
                    }

                    // The preview mode is saved in `oldPreviewMode` before switching to
                    // `Original`; the hide path of `ShowOrHideDoublePhotoControl` restores it from
                    // that field.
                    this.oldPreviewMode = photo.PreviewMode;
                    photo.PreviewMode = PhotoPreviewMode.Original;
                    this.ShowOrHideDoublePhotoControl(true, true);
                }
            }
        }

        /// <summary>
        /// Builds a dialog listing the shortcuts in a grid with four auto-sized columns, a bold key
        /// column and a description column on each side.
        /// </summary>
        private void ShowHotKeys()
        {
            var mappings = new Dictionary<string, string>();
            mappings["Q"] = "S_Controls_EditPhotosDefault_HotKeys_Product";
            mappings["A"] = "S_Controls_EditPhotosDefault_HotKeys_Correct";
            mappings["C"] = "S_Controls_EditPhotosDefault_HotKeys_Crop";
            mappings["R"] = "S_Controls_EditPhotosDefault_HotKeys_ResetCrop";
            mappings["C + Right click"] = "S_Buttons_RotateCrop";
            mappings["C + Scroll wheel"] = "S_Controls_EditPhotosDefault_Zoom";
            mappings["T"] = "S_Controls_EditPhotosDefault_HotKeys_Tilt";
            mappings["Delete"] = "S_Buttons_DeleteItem";
            // Assigning an existing key through the indexer replaces the value without throwing,
            // so "R" appears only once in the dialog.
            mappings["R"] = "S_Controls_EditPhotosDefault_HotKeys_ResetCrop";
            // Each value is passed through `LocManager.GetString` again when the grid is built;
            // here the text is already assembled from a localised name and a " + 1" or " - 1"
            // suffix.
            mappings["F"] = LocManager.GetString("S_Controls_EditPhotoEffects_Brightness") + " + 1";
            mappings["V"] = LocManager.GetString("S_Controls_EditPhotoEffects_Brightness") + " - 1";
            mappings["G"] = LocManager.GetString("S_Controls_EditPhotoEffects_Red") + " + 1";
            mappings["B"] = LocManager.GetString("S_Controls_EditPhotoEffects_Red") + " - 1";
            mappings["H"] = LocManager.GetString("S_Controls_EditPhotoEffects_Green") + " + 1";
            mappings["N"] = LocManager.GetString("S_Controls_EditPhotoEffects_Green") + " - 1";
            mappings["J"] = LocManager.GetString("S_Controls_EditPhotoEffects_Blue") + " + 1";
            mappings["M"] = LocManager.GetString("S_Controls_EditPhotoEffects_Blue") + " - 1";
            mappings["CTRL+A"] = "S_Controls_EditPhotosDefault_HotKeys_SelectAll";
            mappings["CTRL+O"] = "S_Controls_EditPhotoEffects_Original";
            mappings["CTRL+W"] = "S_Controls_EditPhotoEffects_BlackAndWhite";
            mappings["CTRL+S"] = "S_Texts_Save";
            mappings["CTRL+I"] = "S_Buttons_ApplyCrop";
            mappings["CTRL+P"] = "S_Buttons_DoNotApplyCrop";
            mappings["CTRL+F"] = "S_Buttons_ChangeProduct";
            mappings["CTRL+Left"] = "S_Buttons_RotateLeft";
            mappings["CTRL+Right"] = "S_Buttons_RotateRight";
            mappings["Enter"] = "S_Controls_EditPhotosDefault_HotKeys_Enter";
            mappings["Space"] = "S_Views_Zoom_MoveToNext";
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)});
            int col = 0;
            int row = 0;
            foreach (var pair in mappings)
            {
                // Rows are added only while filling the first column pair; the second pair reuses
                // those rows.
                if (col == 0)
                {
                    grid.RowDefinitions.Add(new RowDefinition());
                }
                TextBlock cTb = new TextBlock
                                    {
                                        Text = pair.Key,
                                        FontWeight = FontWeights.Bold,
                                        FontSize = 20,
                                        Foreground = System.Windows.Media.Brushes.Gold,
                                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(5)
                                    };
                Grid.SetColumn(cTb, col);
                Grid.SetRow(cTb,row);
                grid.Children.Add(cTb);
                TextBlock iTv = new TextBlock
                                    {
                                        Text = LocManager.GetString(pair.Value).ToLowerInvariant(),
                                        FontSize = 16,
                                        VerticalAlignment = VerticalAlignment.Center
                                    };
                Grid.SetColumn(iTv,col +1);
                Grid.SetRow(iTv,row);
                grid.Children.Add(iTv);
                // With 27 entries, `Count / 2` is 13, so rows 0 to 13 hold 14 entries in columns 0
                // and 1, and the remaining 13 go to rows 0 to 12 in columns 2 and 3, fitting
                // inside the rows already created.
                if (row == mappings.Count / 2)
                {
                    col = 2;
                    row = 0;
                }
                else
                {
                    row++;
                }
            }

            ViewUtils.OpenDialog(
                this,
                string.Empty,
                grid,
                () => { });
        }

        /// <summary>
        /// Has an effect only when the controller shows the commands border or PJP. Showing flags
        /// the single selected photo for a large thumbnail and places a new double photo control in
        /// the container. Hiding reverses those steps.
        /// </summary>
        private void ShowOrHideDoublePhotoControl(bool show, bool showCloseButton = false)
        {
            if (this.controller.ShowCommandsBorder || this.controller.ShowPJP)
            {
                if (show)
                {
                    this.OnSingleSelectedPhoto(
                        p =>
                    {
                        p.NotifyLargeThumbnail = true;

                        var viewNavigator = this.GetViewNavigator<OrderViewState>();
                        if (viewNavigator != null)
                        {
                            ThreadPool.QueueUserWorkItem(state => viewNavigator.ViewState.PhotoLoader.OptimizeSingleItem(p));
                        }
                    });

                    // The control is created only when exactly one item is selected, so
                    // multi-selection shows nothing.
                    if (this.mic.SelectedItems.Count == 1)
                    {
                    EditPhotosDoublePhotoControl c = new EditPhotosDoublePhotoControl(showCloseButton);
                    PhotoItem firstPhoto = this.mic.SelectedItem as PhotoItem;

                    if (firstPhoto != null)
                    {
                        this.EditPhotosDoublePhotoControl.Child = c;
                        this.EditPhotosDoublePhotoControlContainer.Visibility = Visibility.Visible;
                    }
                    }
                }
                else
                {
                    // The container is collapsed at once, while its child is cleared later through
                    // the dispatcher.
                    this.EditPhotosDoublePhotoControlContainer.Visibility = Visibility.Collapsed;
                    this.dispatcherViewManager.BeginInvoke(
                        () =>
                            {
                                this.EditPhotosDoublePhotoControl.Child = null;
                            });
                    this.OnSingleSelectedPhoto(
                        p =>
                            {
                                // Clears the large thumbnail flag, closes the opened images and
                                // restores the preview mode saved in `oldPreviewMode`, then queues
                                // a new optimisation of the photo.
                                p.NotifyLargeThumbnail = false;

                                p.CloseOpenedImages();
                                p.PreviewMode = this.oldPreviewMode;

                                var viewNavigator = this.GetViewNavigator<OrderViewState>();
                                if (viewNavigator != null)
                                {
                                    ThreadPool.QueueUserWorkItem(state => viewNavigator.ViewState.PhotoLoader.OptimizeSingleItem(p));
                                }
                            }
                        );
                }
            }
        }

        private void ShowOrHideEventPhotos()
        {
            // `All` returns true for an empty selection, so with nothing selected the visibility
            // change receives `true`, the same as when every selected photo has quantity zero.
            var allUnsady = this.GetSelectedPhotos().All(x => x.Quantity == 0);
            this.ChangeEventPhotoVisibility(allUnsady);
        }
    }
}
