/*
 * Implements the edit-photos view's actions: applying, replacing or removing image commands,
 * changing products, frames, paper types, quantities, preview modes and event tags, and preparing
 * the context menu. Most actions build a per-photo delegate and hand it, with a destination
 * (selected, next, all or to-optimize photos), to ExecuteActionOnPhotosWithConfirmation,
 * ExecuteActionOnPhotos or ExecuteOnSelectedPhotos. Product and tag changes take the unit of work
 * from the view navigator's OrderViewState and open a dialog whose confirm callback applies the
 * result. The methods share lastAppliedCommands, controller.PreviewMode, the mic item control and
 * currentEditPhotoControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.WindowsApp.Utils;

using ValnoRa.DiLand.WindowsApp;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  public partial class EditPhotosView
  {
    #region Methods
    
    /// <summary>
    /// Applies the commands on photos.
    /// </summary>
    /// <param name="confirmationMessage">The confirmation message.</param>
    /// <param name="destination">The destination.</param>
    /// <param name="modificationType">Type of the modification.</param>
    /// <param name="commands">The commands.</param>
    private void ApplyCommandsOnPhotos(string confirmationMessage, PhotoItemActionDestination destination, ApplyCommandsModification modificationType, params ImageCommand[] commands)
    {
      // Replace sets each photo's command list to exactly the given commands, then returns so the
      // removal and enqueue branches below are skipped.
      if (modificationType == ApplyCommandsModification.Replace)
      {
        ExecuteActionOnPhotosWithConfirmation(
          confirmationMessage,
          destination,
          true,
          photo => photo.SetCommands(commands));

        return;
      }

      if (modificationType == ApplyCommandsModification.Remove)
      {
        // A single Sepia or BlackAndWhite command is treated as a colour tone as a whole. Removing
        // BlackAndWhite, for example, also strips any Sepia command from the photo.
        if (commands.Length == 1)
        {
          var firstCommand = commands.First();

          if (firstCommand.Effect == ImageEffect.Sepia || firstCommand.Effect == ImageEffect.BlackAndWhite)
          {
            var effects = new[] { ImageEffect.Sepia, ImageEffect.BlackAndWhite };

            ExecuteActionOnPhotosWithConfirmation(
              confirmationMessage,
              destination,
              true,
              photo =>
              {
                foreach (var effect in effects)
                {
                  // RemoveAll filters the photo's Commands list directly for each of the two tone
                  // effects. Afterwards RemoveEffect is called once, with Sepia only.
                  photo.Commands.RemoveAll(x => x.Effect == effect);
                }

                photo.RemoveEffect(ImageEffect.Sepia);
              });

            return;
          }
        }

        // Any other removal, such as several commands or one non-tone command, calls RemoveEffect
        // once per command's effect. The command values are ignored here.
        ExecuteActionOnPhotosWithConfirmation(
          confirmationMessage,
          destination,
          true,
          photo =>
          {
            foreach (var effect in commands.Select(x => x.Effect))
            {
              photo.RemoveEffect(effect);
            }
          });        
        
        return;
      }

      // Every mode other than Replace and Remove reaches this point. The flag is true only when a
      // FineRotation command has a positive value: a value of 5 gives true, while -2 or 0 gives
      // false. It is passed as the first argument of DisplayWaitAndRun.
      var containsRotateFine = commands.Any(x => x.Effect == ImageEffect.FineRotation && x.Value > 0);

      DisplayWaitAndRun(
        containsRotateFine,
        () =>
        {
          ExecuteActionOnPhotosWithConfirmation(
          confirmationMessage,
          destination,
          true,
          photo =>
          {
            // Each command is handed to EnqueueCommand in array order on every photo of the
            // destination.
            foreach (var command in commands)
            {
              photo.EnqueueCommand(command);
            }
          });
        });
    }

    private void ApplyCropForAll()
    {
      // Sets the ApplyCrop flag on every photo once the confirmation keyed by this message passes.
      // It passes false where the command methods pass true.
      ExecuteActionOnPhotosWithConfirmation(
        "S_Messages_FillAllPhotosConfirmation",
        PhotoItemActionDestination.AllPhotos,
        false,
        x => x.ApplyCrop = true);
    }

    private void ApplyLastAppliedCommands()
    {
      // Replays the remembered commands on the selected photos as a Replace with a null message. A
      // null or empty lastAppliedCommands list does nothing.
      if (lastAppliedCommands != null && lastAppliedCommands.Count > 0)
      {
        ApplyCommandsOnPhotos(
          null,
          PhotoItemActionDestination.SelectedPhotos,
          ApplyCommandsModification.Replace,
          lastAppliedCommands.ToArray());
      }
    }

    /// <summary>
    /// Picks the best product for the photo's pixel size and the requested width in millimetres. If
    /// there is no navigator or no matching product, the photo is left as it was. ApplyProductBrush
    /// runs before SelectWith, in the same order that ChangeProductsAndFrames uses.
    /// </summary>
    private void ApplyProductByWidth(PhotoItem photo, int widthInMm, bool isShortSide)
    {
      var viewNavigator = this.GetViewNavigator<OrderViewState>();

      if (viewNavigator != null)
      {
        var uow = viewNavigator.ViewState.UnitOfWork;
        var photoSize = photo.PixelSize;
        var productByWidth = DomainHelper.FindBestProductByWidth(uow, photoSize, widthInMm, isShortSide);

        if (productByWidth != null)
        {
          productByWidth.ApplyProductBrush();
          photo.SelectWith(productByWidth, controller.PreviewMode);
        }
      }
    }

    /// <summary>
    /// Applies the same commands to all photos.
    /// </summary>
    private void ApplySameCommandsToAll()
    {
      // The single selected photo's commands are copied with ToArray when the delegate runs. That
      // array then replaces the commands of every photo, the source photo included.
      OnSingleSelectedPhoto(
        photo => ApplyCommandsOnPhotos(
          null,
          PhotoItemActionDestination.AllPhotos,
          ApplyCommandsModification.Replace,
          photo.Commands.ToArray()));
    }

    /// <summary>
    /// Applies the same commands to all next photos.
    /// </summary>
    private void ApplySameCommandsToNextPhotos()
    {
      // Same copy-and-replace as ApplySameCommandsToAll, limited to the NextPhotos destination.
      OnSingleSelectedPhoto(
        photo => ApplyCommandsOnPhotos(
          null,
          PhotoItemActionDestination.NextPhotos,
          ApplyCommandsModification.Replace,
          photo.Commands.ToArray()));
    }

    /// <summary>
    /// Applies the same eventTags to next photos.
    /// </summary>
    private void ApplySameEventTagsToNextPhotos()
    {
      // Only runs when the current item is an EventPhotoItem. Next photos that are not event
      // photos are skipped, and the others get the current photo's tags in place of their own.
      var currentEventPhotoItem = mic.SelectedItem as EventPhotoItem;

      if (currentEventPhotoItem != null)
      {
        ExecuteOnNextPhotos(photo =>
          {
            var eventTagPhoto = photo as EventPhotoItem;

            if (eventTagPhoto != null)
            {
              eventTagPhoto.EventPhoto.ReplaceTags(currentEventPhotoItem.EventPhoto.Tags);
            }
          });
      }
    }

    private void ApplySameProductsAndFramesToNextPhotos()
    {
    }

    /// <summary>
    /// Auto contraste for all.
    /// </summary>
    private void AutoContrastForAll()
    {
      // Enqueues AutoContrast with value 1 on all photos after confirmation, whatever they already
      // hold; it does not toggle.
      ApplyCommandsOnPhotos(
      "S_Messages_AutoContrastForAllConfirmation",
      PhotoItemActionDestination.AllPhotos,
      ApplyCommandsModification.Enqueue,
      new[] { new ImageCommand(ImageEffect.AutoContrast, 1) });
    }

    /// <summary>
    /// Autos the correction.
    /// </summary>
    private void AutoCorrection()
    {
      // Toggles the auto-correction effect on the current selection, using the effect and value
      // from GetAutoCorrectionCommand.
      var command = GetAutoCorrectionCommand();

      ToggleCommand(command.Effect, command.Value);
    }

    /// <summary>
    /// Autos the correction for all.
    /// </summary>
    private void AutoCorrectionForAll()
    {
      var command = GetAutoCorrectionCommand();
      var destination = PhotoItemActionDestination.AllPhotos;
      var photos = GetPhotosByDestination(destination);
      // All-or-nothing check: the command is removed from every photo only if each photo already
      // has that exact effect and value. With 10 photos and 9 of them holding it, the command is
      // enqueued on all 10. On an empty photo list All returns true, so the Remove branch runs.
      var applyCommands = photos.All(x => x.Commands.Any(y => y.Effect == command.Effect && y.Value == command.Value));

      if (applyCommands)
      {
        ApplyCommandsOnPhotos("S_Messages_RemoveAutoContrastForAllConfirmation", destination, ApplyCommandsModification.Remove, command);

        return;
      }

      ApplyCommandsOnPhotos("S_Messages_AutoContrastForAllConfirmation", destination, ApplyCommandsModification.Enqueue, command);
    }

    /// <summary>
    /// Auto red eyes.
    /// </summary>
    private void AutoRedEye()
    {
      // Red-eye correction is toggled with value 1, in the same way AutoCorrection toggles its
      // command.
      var command = new ImageCommand(ImageEffect.LanrenexMaticRedEye, 1);

      ToggleCommand(command.Effect, command.Value);
    }

    /// <summary>
    /// Cancels the color profile to use.
    /// </summary>
    private void CancelColorProfileToUse()
    {
      // Clears the chosen colour profile on the selected photos.
      ExecuteOnSelectedPhotos(x => x.ColorProfileToUse = null, true);
    }

    /// <summary>
    /// Cancels the effects.
    /// </summary>
    private void CancelEffects()
    {
      // Under this system setting the selected photos get ResetAllChanges instead of
      // CancelEffects. The method returns so only one of the two is applied.
      if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
      {
        ExecuteActionOnPhotosWithConfirmation(
          null,
          PhotoItemActionDestination.SelectedPhotos,
          true,
          x => x.ResetAllChanges());

        return;
      }
      
      ExecuteActionOnPhotosWithConfirmation(
        null, 
        PhotoItemActionDestination.SelectedPhotos, 
        true, 
        x => x.CancelEffects());
    }

    /// <summary>
    /// Cancels the product frame.
    /// </summary>
    private void CancelProductFrame()
    {
      ExecuteActionOnPhotosWithConfirmation(
        null,
        PhotoItemActionDestination.SelectedPhotos,
        true,
        x =>
        {
          // The crop is reset together with clearing the frame, in that order.
          x.ProductFrame = null;
          x.ResetCrop();
        });
    }

    /// <summary>
    /// Changes the event photo view.
    /// </summary>
    /// <param name="visible">if set to <c>true</c> [visible].</param>
    private void ChangeEventPhotoVisibility(bool visible)
    {
      ExecuteOnSelectedPhotos(
        photo =>
        {
          var eventPhoto = photo as EventPhotoItem;

          if (eventPhoto != null)
          {
            // Visible maps to quantity 1 and hidden to 0. Photos that are not EventPhotoItem are
            // left untouched.
            eventPhoto.Quantity = visible ? 1 : 0;
          }
        }, 
        false);
    }

    /// <summary>
    /// Changes the event tags.
    /// </summary>
    private void ChangeEventTags()
    {
      var viewNavigator = this.GetViewNavigator<OrderViewState>();

      if (viewNavigator != null)
      {
        var items = mic.SelectedItems.Cast<EventPhotoItem>().ToList();

        if (items.Count > 0)
        {
          // The dialog is pre-filled with the tags common to all selected items, and the event is
          // taken from the first item. On confirm, every selected photo gets the chosen set, which
          // replaces tags only some of them had, and focus returns to mic.
          var eventTags = GetCommonEventTags(items);
          var content = new SelectEventPhotoTagsControl(viewNavigator.ViewState.UnitOfWork, items[0].EventPhoto.PhotoAcquisition.Event, false);

          content.SetTags(eventTags);

          ViewUtils.OpenDialog(
            this,
            "Tag",
            content,
            () =>
            {
              var selectedTags = content.GetSelectedTags();

              foreach (var photo in items)
              {
                photo.EventPhoto.ReplaceTags(selectedTags);
              }

              mic.Focus();
            });
        }
      }
    }

    /// <summary>
    /// Changes the fine rotation.
    /// </summary>
    private void ChangeFineRotation()
    {
      SwitchToEdit(SwitchType.Tilt);
    }

    /// <summary>
    /// Changes the paper type.
    /// </summary>
    /// <param name="paperType">Type of the paper.</param>
    /// <param name="check">if set to <c>true</c> [check].</param>
    private void ChangePaperType(PaperType paperType, bool check = true)
    {
      ExecuteOnSelectedPhotos(
        x =>
        {
          if (check)
          {
            // With check, the paper type is set only when the photo has a product whose default
            // output profile channel lists that paper type. Photos without a product stay
            // unchanged. Without check the type is set unconditionally.
            if (x.Product != null && x.Product.DefaultOutputProfileChannel.GetPaperTypes().Contains(paperType))
            {
              x.PaperType = paperType;
            }
          }
          else
          {
            x.PaperType = paperType;
          }
        }, 
        false);
    }

    /// <summary>
    /// Changes the preview mode.
    /// </summary>
    /// <param name="newPreviewMode">The new preview mode.</param>
    /// <param name="optimize">if set to <c>true</c> [optimize].</param>
    private void ChangePreviewMode(PhotoPreviewMode newPreviewMode, bool optimize = true)
    {
      // The preview mode goes on all photos first; then ToOptimizeAfterPreviewMode is cleared on
      // the photos the PhotosToOptimize destination selects.
      ExecuteActionOnPhotos(PhotoItemActionDestination.AllPhotos, false, x => x.PreviewMode = newPreviewMode);
      ExecuteActionOnPhotos(PhotoItemActionDestination.PhotosToOptimize, true, x => x.ToOptimizeAfterPreviewMode = false);
    }

    /// <summary>
    /// Changes products and frames.
    /// </summary>
    private void ChangeProductsAndFrames(bool changeForAll)
    {
      // The key manager is reset before anything else, even when no view navigator is found.
      applicationKeyManager.Reset();

      var viewNavigator = this.GetViewNavigator<OrderViewState>();

      if (viewNavigator != null)
      {
        // changeForAll takes every opened item; otherwise only the selected items are used.
        var items = changeForAll ?
          mic.GetOpenedItems<PhotoItem>().ToList() :
          mic.SelectedItems.Cast<PhotoItem>().ToList();
        Product selectedProduct;
        PaperType selectedPaperType;
        ProductFrame selectedProductFrame;

        // Gets the product, paper type and frame shared by the items. A false result aborts before
        // any dialog opens.
        if (!GetMultiSelectedValues(items, out selectedProduct, out selectedPaperType, out selectedProductFrame))
        {
          return;
        }

        // The product list is narrowed in steps. First by output profile availability, when
        // verification is required. Then by order-summary visibility. In QuickLab mode it is
        // further cut to the exact type of the common product, or to non-PrintWithFrameProduct
        // types when there is none.
        var productList = viewNavigator.ViewState.GetPrintProductsForChangeProduct();

        if (DiLandApp.Core.HasToVerifyOutputProfileAvailability())
        {
          productList = productList.Where(p => OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid)).ToList();
        }

        productList = productList.Where(x => viewNavigator.ViewState.IsProductVisibleByCurrentOrderSummary(x)).ToList();

        if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
        {
          if (selectedProduct != null)
          {
            productList = productList.Where(x => x.IsExactInstanceOf(selectedProduct.GetType())).ToList();
          }
          else
          {
            productList = productList.Where(x => !x.IsExactInstanceOf(typeof(PrintWithFrameProduct))).ToList();
          }
        }
        
        // The dialog is 200 px smaller than the view, with its height capped at 1000. A 1400×1300
        // view gives 1200×1000.
        var content = new SelectProductControl(
          viewNavigator.ViewState.UnitOfWork,
          productList,
          selectedProduct,
          selectedPaperType,
          selectedProductFrame)
        {
          Width = this.ActualWidth - 200,
          Height = Math.Min(this.ActualHeight - 200, 1000)
        };

        // In Studio mode the apply-to-all box appears. Ticking it replaces the item list with all
        // opened items when the dialog is confirmed.
        if (DiLandApp.Core.SystemSettings.IsStudio)
        {
          content.ApplyToAllCheckBox.Visibility = Visibility.Visible;
        }
        
        ViewUtils.OpenDialog(
          this,
          "S_Views_EditPhotos_ChangeProductAndFrames",
          content,
          () =>
        {
          if (content.ApplyToAllCheckBox.IsChecked == true)
          {
            items = mic.GetOpenedItems<PhotoItem>().ToList();
          }
          
          // Nothing changes if the dialog closes without a selected product.
          if (content.SelectedProduct != null)
          {
            DisplayWaitAndRun(
              changeForAll,
              () =>
              {
                // Product and paper filters are cleared and the default media filter is reapplied
                // before any item is modified.
                viewNavigator.ViewState.FilterByProduct = null;
                viewNavigator.ViewState.FilterByPaperType = null;

                var mediaFilter = controller.GetDefaultMediaFilter(viewNavigator.ViewState);

                mic.ApplyFilter(mediaFilter);

                foreach (var item in items)
                {
                  // For each item, SelectWith runs with the controller's preview mode. The
                  // dialog's paper type and frame are assigned after it.
                  content.SelectedProduct.ApplyProductBrush();
                  item.SelectWith(content.SelectedProduct, controller.PreviewMode);
                  item.PaperType = content.SelectedPaperType;
                  item.ProductFrame = content.SelectedProductFrame;
                }

                mic.Focus();

                // Once the loop ends, the changed items are optimized, the price is recomputed,
                // any open edit control refreshes its details, and the selection is reset.
                viewNavigator.ViewState.PhotoLoader.OptimizeItems(items.ToArray());
                UpdatePrice();

                var editPhotoControl = this.currentEditPhotoControl;

                if (editPhotoControl != null)
                {
                  editPhotoControl.UpdateDetails();
                }

                mic.ResetSelection();
              });
          }
        });
      }
    }

    /// <summary>
    /// Changes the quantity.
    /// </summary>
    /// <param name="newQuantity">The new quantity.</param>
    private void ChangeQuantity(int newQuantity)
    {
      // Sets the quantity on the selected photos, passing false as the other quantity and preview
      // changes do.
      ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, false, x => x.Quantity = newQuantity);
    }

    /// <summary>
    /// Changes the tags on photos.
    /// </summary>
    /// <param name="destination">The destination.</param>
    /// <param name="parameter">The parameter.</param>
    private void ChangeTagsOnPhotos(PhotoItemActionDestination destination, object parameter)
    {
      // The parameter must be an IEnumerable<EventTag>, and every target photo must be an
      // EventPhotoItem; both casts throw otherwise.
      var tags = (IEnumerable<EventTag>)parameter;

      ExecuteActionOnPhotos(destination, false, x => ((EventPhotoItem)x).EventPhoto.ReplaceTags(tags));
    }

    private void CheckMenuVisibilitiesAndOpenContextMenu(Button button)
    {
      // Visibilities are recomputed each time the menu opens. Source items depend on the current
      // photo source mode, and both social-network album items are always collapsed.
      this.AddPhotosFromCurrentSourceMenuItem.Visibility = GetComputedPhotoSourceModeVisibility(PhotoSourceMode.Directory, PhotoSourceMode.SocialNetwork);
      this.AddPhotosFromCurrentEventMenuItem.Visibility = GetComputedPhotoSourceModeVisibility(PhotoSourceMode.Event);
      this.AddPhotosFromNewEventMenuItem.Visibility = GetComputedPhotoSourceModeVisibility(PhotoSourceMode.Event);
      this.AddPhotosFromCurrentSocialNetworkAlbumMenuItem.Visibility = Visibility.Collapsed;
      this.AddPhotosFromNewSocialNetworkAlbumMenuItem.Visibility = Visibility.Collapsed;
      this.AddPhotosFromNewSourceMenuItem.Visibility = GetComputedPhotoSourceModeVisibility(PhotoSourceMode.Directory, PhotoSourceMode.SocialNetwork);
      
      this.AutoCorrectionForAllMenuItem.Visibility = (DiLandApp.Core.Settings.SupportsAutoCorrectionsForAll) ? Visibility.Visible : Visibility.Collapsed;
      this.EditPhotosButtonAutoCorrection.Visibility = (DiLandApp.Core.Settings.SupportsAutoCorrections) ? Visibility.Visible : Visibility.Collapsed;
      this.EditPhotosButtonAutoRedEye.Visibility = DiLandApp.Core.SupportsLanrenexMaticEnhance && DiLandApp.Core.Settings.SupportsRedEyes ? Visibility.Visible : Visibility.Collapsed;

      // Both date-stamp items need the feature flag and the setting to be true at the same time.
      var commandVisibility = DiLandApp.Core.Features.SupportsAddDateStamp && DiLandApp.Core.Settings.SupportsAddDateStamp ? Visibility.Visible : Visibility.Collapsed;

      this.DiLandAddDateStampToAllMenuItem.Visibility = commandVisibility;
      this.AddDateStampToAllMenuItem.Visibility = commandVisibility;

      ViewUtils.OpenContextMenu(button);
    }

    #endregion
  }
}
