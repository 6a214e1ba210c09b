/*
 * Moves the photo editing view between browsing and editing a photo, and applies text, effect,
 * free-crop and price updates while editing. SwitchToEdit picks an editor variant from the opened
 * photos' products and settings and chooses the photo to edit. It then either shows the editor in
 * a dialog or docks it beside a smaller mic grid. SwitchToView undoes the docked layout and turns
 * large thumbnails off again. The two share isInEditing, currentEditPhotoControl, currentColumns
 * and currentRows, so a docked edit has to be left through SwitchToView to get the grid back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using ValnoRa.Base;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Logging;

using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	/// <summary>
	/// Interaction logic for EditPhotosView.xaml
	/// </summary>
	public partial class EditPhotosView : IEditPhotosContainer
	{
		/// <summary>
		/// Builds an EditPhotoControl for the opened photos and shows it in one of three dialog
		/// paths, each of which returns early, or else docks it in EditPhotoPanel.
		/// </summary>
		void SwitchToEdit(SwitchType mode)
		{
			var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			var photos = mic.GetOpenedItems<PhotoItem>().ToList();

			// A screen diagonal below 13 counts as small; for example 12.5 gives true and 13 gives
			// false.
			var isSmallDisplay = Base.Helpers.GetDisplayDiagonalHelper.GetDisplayDiagonal()<13;

			if (mode == SwitchType.Crop)
				EnterCrop();

			foreach (var photo in photos)
			{
				// The flag is set before the background optimize is queued, so OptimizeItems sees
				// it on every photo in the snapshot.
				photo.CreateLargeThumbnail = true;
			}
			System.Threading.ThreadPool.QueueUserWorkItem(state => navigator.ViewState.PhotoLoader.OptimizeItems(photos.ToArray()));

			var editPhotoControlType = EditPhotoControlType.Normal;
			// When this setting is on, an IDPhotoCardProduct, a composition or an ID-photo-card
			// controller forces PassportPhoto, even after BiometricPassportPhoto was chosen.
			// SupportsBio is tested on any opened photo, not only on the passport one.
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
			{
				if (photos.Any(x => x.Product!=null && x.Product.IsPassportPhoto))
				{
					if (photos.Any(x => x.Product != null&& x.Product.SupportsBio))
						editPhotoControlType = EditPhotoControlType.BiometricPassportPhoto;
					else
						editPhotoControlType = EditPhotoControlType.PassportPhoto;
				}

				if (photos.Any(x => x.Product != null && x.Product is DiLand.Library.Domain.Products.IDPhotoCardProduct))
				{
					editPhotoControlType = EditPhotoControlType.PassportPhoto;
				} else if (photos.Any(x => x.Product != null && x.Product.IsComposition))
				{
					editPhotoControlType = EditPhotoControlType.PassportPhoto;
				} else if (controller is EditIDPhotoCardProductPhotosViewController)
				{
					editPhotoControlType = EditPhotoControlType.PassportPhoto;
				}
			}

			// This block runs after the previous one and can override it, turning PassportPhoto
			// back into BiometricPassportPhoto.
			if ((DiLandApp.Core.PassportPhotosWithDedicatedScreen)|| isSmallDisplay)
			{
				if (photos.Any(x => x.Product != null && x.Product.IsPassportPhoto))
				{
					if (photos.Any(x => x.Product != null && x.Product.SupportsBio))
						editPhotoControlType = EditPhotoControlType.BiometricPassportPhoto;
					else
						editPhotoControlType = EditPhotoControlType.PassportPhoto;
				}
			}
			

			var editPhotoControl = new EditPhotoControl(mode, editPhotoControlType, controller.OkCancel);
			editPhotoControl.OrderMode = orderMode;
			currentEditPhotoControl = editPhotoControl;


			PhotoItem selectedPhoto = navigator.ViewState.LastSelectedPhoto;

			// A pending gadget preview reference wins over LastSelectedPhoto. It is cleared once
			// used, so the next switch does not reuse it. If no opened photo matches,
			// selectedPhoto becomes null and falls through to the mic selection below.
			if (StringUtils.HasContent(navigator.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId))
			{
				var f = navigator.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId;
				selectedPhoto = photos.FirstOrDefault(x => x.FlexyImageRefId == f);
				navigator.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId = null;
			}

			if (selectedPhoto == null)
				selectedPhoto = (mic.LastSelectedItem ?? mic.SelectedItem) as PhotoItem;

			// The selection is narrowed to the chosen photo before CheckSelection. With no photo
			// found, the selection is left as it was.
			if (selectedPhoto != null)
			{
				mic.SelectedItems.Clear();
				mic.SelectedItems.Add(selectedPhoto);
				selectedPhoto.SaveChangesInHistory();
			}

			CheckSelection();

			// Qualanex order mode always edits in a dialog. Height is capped at 1024 minus a 50
			// margin, so a 1080-high view gives 974.
			if (orderMode && DiLandApp.Core.SystemSettings.IsQualanex)
			{
				this.isInEditing = true;
				SelectPhotoForEdit(selectedPhoto);

				editPhotoControl.Width = ActualWidth - 50;
				editPhotoControl.Height = Math.Min(ActualHeight, 1024) - 50;

				// Routes ApplicationCommands.New raised inside the editor to commandRegistry,
				// using the command parameter's string as the key.
				var cb = new CommandBinding() { Command = ApplicationCommands.New };
				cb.Executed += (sender, e) => commandRegistry.Execute(e.Parameter.ToString());
				editPhotoControl.CommandBindings.Add(cb);

				// The second callback reselects the first selected item and returns to the grid
				// through SwitchToView.
				ViewUtils.OpenDialog(this, string.Empty, editPhotoControl, () => { }, () =>
				{
					var s = mic.SelectedItems.FirstOrDefault();
					mic.UnselectAll(false);
					mic.SelectItems(new[] { s });
					mic.UpdateView(s, false);
					SwitchToView();
				});

				return;
			};

			// Order mode, either passport variant, or a selected product whose default output
			// channel is an ID photo card marks the edit as small-screen.
			var smallScreen = orderMode || (editPhotoControlType == EditPhotoControlType.PassportPhoto) || (editPhotoControlType == EditPhotoControlType.BiometricPassportPhoto);

			if (selectedPhoto != null && selectedPhoto.Product != null && selectedPhoto.Product.DefaultOutputProfileChannel.IsIDPhotoCard)
				smallScreen = true;

			// The editor becomes a popup in three cases: small-screen with the setting below, a
			// passport photo while the dedicated passport screen is on, or small-screen on a
			// display under 13.
			var popupStyle = smallScreen && DiLand.WindowsApp.DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro;

			if ((DiLandApp.Core.PassportPhotosWithDedicatedScreen) && (selectedPhoto!=null) && (selectedPhoto.Product != null) && (selectedPhoto.Product.IsPassportPhoto))
			{
				popupStyle = true;
			}

			if (smallScreen)
			{
				if (isSmallDisplay)
				{
					popupStyle = true;
				}
			}

			if (popupStyle)
			{
				// The order tab is hidden only for this setting. The control's width leaves a 50
				// margin, so a 1920-wide view gives 1870.
				if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
					currentEditPhotoControl.OrderTabItem.Visibility = Visibility.Collapsed;
				isInEditing = true;
				SelectPhotoForEdit(selectedPhoto);

				editPhotoControl.Width = ActualWidth - 50;
				editPhotoControl.Height = ActualHeight;

				var cb = new CommandBinding() { Command = ApplicationCommands.New };
				cb.Executed += (sender, e) => commandRegistry.Execute(e.Parameter.ToString());
				editPhotoControl.CommandBindings.Add(cb);

				ViewUtils.OpenDialog(this, string.Empty, editPhotoControl, () => { }, () =>
				{
					// Outside order mode this callback leaves the view by navigating, previous or
					// next depending on previousViewOnCancel, instead of restoring the grid.
					if (orderMode)
						SwitchToView();
					else
						{
						if (previousViewOnCancel)
							navigator.ActivatePreviousView();
						else
							navigator.ActivateNextView(); 
						}
				});

				return;
			};

			// Order mode under this setting always edits in a popup with the order tab hidden.
			if (orderMode && DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro) // do pop up when we are in the preview
			{
				currentEditPhotoControl.OrderTabItem.Visibility = Visibility.Collapsed;
				isInEditing = true;
				SelectPhotoForEdit(selectedPhoto);

				editPhotoControl.Width = ActualWidth - 50;
				editPhotoControl.Height = ActualHeight;

				var cb = new CommandBinding() { Command = ApplicationCommands.New };
				cb.Executed += (sender, e) => commandRegistry.Execute(e.Parameter.ToString());
				editPhotoControl.CommandBindings.Add(cb);

				ViewUtils.OpenDialog(this, string.Empty, editPhotoControl, () => { }, () =>
				{
					SwitchToView();
				});

				return;
			};

			// The docked editor shows the order tab only in order mode.
			if (!orderMode)
				editPhotoControl.OrderTabItem.Visibility = Visibility.Collapsed;
			                        
			EditPhotoPanel.Content = editPhotoControl;
            
			this.isInEditing = true;

			// The editor takes half the view along the longer axis, for example 540 of a 1080-high
			// vertical view.
			var vertical = (bool)FindResource("IsAspectRatioVertical");

			if (vertical)
			{
				EditPhotoPanel.Height = ActualHeight / 2;
				EditPhotoPanel.Margin = (Thickness)FindResource("TopMargin");
			}
			else
			{
				EditPhotoPanel.Width = ActualWidth / 2;
				EditPhotoPanel.Margin = (Thickness)FindResource("LeftMargin");
			}

			PhotosToolbar.Visibility = Visibility.Collapsed;
			// The grid size is saved before the editing-size resources overwrite it at the end of
			// this method, and SwitchToView restores it from these fields.
			currentColumns = mic.Columns;
			currentRows = mic.Rows;
           
			CommandsPanel.Visibility = Visibility.Collapsed;
			EditPhotoPanel.Visibility = Visibility.Visible;
			SelectPhotoForEdit(selectedPhoto);

			mic.Columns = (int)FindResource("EditPhotosColumnsInEditing");
			mic.Rows = (int)FindResource("EditPhotosRowsInEditing");
			mic.UpdateView(selectedPhoto, false);
		}

		/// <summary>
		/// Leaves editing: it drops large thumbnails, re-optimizes and leaves crop. It restores the
		/// docked layout only when currentColumns is positive, and only the docked path of
		/// SwitchToEdit sets that value.
		/// </summary>
		void SwitchToView()
		{
			var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			var photos = mic.GetOpenedItems<PhotoItem>();
			foreach (var photo in photos)
				photo.CreateLargeThumbnail = false;
			
			OptimizeAllPhotos();

			isInEditing = false;
			LeaveCrop();

			if (currentColumns > 0)
			{
				PhotosToolbar.Visibility = Visibility.Visible;
				CommandsPanel.Visibility = Visibility.Visible;

				EditPhotoPanel.Visibility = Visibility.Collapsed;
				EditPhotoPanel.Content = null;
				currentEditPhotoControl = null;

				mic.Columns = currentColumns;
				mic.Rows = currentRows;
				mic.UpdateView(mic.SelectedItem, false);
			}
		}

		/// <summary>
		/// Toggles an ImageCommand built from effect and value on each selected photo.
		/// </summary>
		void ToggleCommand(ImageEffect effect, double value = 0.0d)
		{
			ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, photo => photo.ToggleCommand(new ImageCommand(effect, value)));
		}

        private void ToggleFreeCrop()
        {
            // Flips IsFreeCrop on each selected photo independently, so a mixed selection stays
            // mixed with every value inverted.
            ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, false, x => x.IsFreeCrop = !x.IsFreeCrop);
        }


		void UpdateCurrentPhotoPositions()
		{
			var list = mic.GetOpenedItems<PhotoItem>().ToList();
			int i = 0;
			foreach (var item in list)
			{
				// Numbers the opened photos from 1; for three photos this gives "1 / 3", "2 / 3"
				// and "3 / 3".
				item.CurrentPhotoPosition = string.Format("{0} / {1}", (i += 1), list.Count);
			}
		}

		/// <summary>
		/// A null txt means a new text is being added. Otherwise the existing text is edited in
		/// place. Nothing happens when no photo is selected.
		/// </summary>
		void UpdateImageTextControl(EditImageTextControl textControl, ImageTextControl txt)
		{
			var isAdding = txt == null;

			var photo = GetSelectedPhotos().FirstOrDefault();
			if (photo != null)
			{
				
				// The offered fonts depend on the product of the first selected photo.
				var list = DiLandApp.Core.GetFontFamilies(photo.Product);

				var vc = new ProcessView.EditTextProcessView(list);

				if (txt != null)
				{
					vc.SelectedText = txt.Text;
					vc.SelectedForeground = txt.Foreground;
					vc.SelectedFontFamily = txt.FontFamily;
					vc.SelectedFontWeight = txt.FontWeight;
					vc.SelectedFontStyle = txt.FontStyle;
					vc.SelectedTextAlignment = txt.TextAlignment;
				}
				else
				{
					vc.SelectedForeground = lastFontForeground;
					vc.SelectedFontFamily = lastFontFamily;
					vc.SelectedFontWeight = lastFontWeight;
					vc.SelectedFontStyle = lastFontStyle;
					vc.SelectedTextAlignment = lastTextAlignment;
				}
				// Keys stay suspended while the dialog is open. Both callbacks resume them, so the
				// suspension is always balanced.
				ApplicationKeyManager.Suspend();
				ViewUtils.OpenDialog(this, "S_Views_EditPhotos_Text", vc, () =>
				{
					ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, false, x => 
					{
						try
						{
							// Empty text leaves the photo and the remembered style unchanged.
							if (string.IsNullOrEmpty(vc.SelectedText))
								return;

							lastFontFamily = vc.SelectedFontFamily;
							lastFontForeground = vc.SelectedForeground;
							lastFontWeight = vc.SelectedFontWeight;
							lastFontStyle = vc.SelectedFontStyle;
							lastTextAlignment = vc.SelectedTextAlignment;

							if (isAdding)
								txt = new ImageTextControl();

							txt.Text = vc.SelectedText;
							txt.FontFamily = lastFontFamily;
							txt.Foreground = lastFontForeground;
							txt.FontWeight = lastFontWeight;
							txt.FontStyle = lastFontStyle;
							txt.TextAlignment = lastTextAlignment;

							// A new control is added to the text layer. An existing one is shrunk
							// to fit its changed text.
							if (isAdding)
								textControl.Add(txt);
							else
								txt.ShrinkWidth();

							textControl.SaveToTexts();
							textControl.Select(txt);
						}
						catch(Exception ex)
						{
							LogManager.GenericLogger.Error(ex);
						}
					});
					ApplicationKeyManager.Resume();
				}, () =>
				{
					ApplicationKeyManager.Resume();
				}
				);
			}
		}

		/// <summary>
		/// Does nothing when no view navigator is found.
		/// </summary>
		void UpdatePrice()
		{
			var navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			if (navigator != null)
			{
				// Sums Quantity over the selected photos among all loaded items; for example,
				// selected photos with quantities 2 and 3 give 5.
				var quantity = mic.Loader.Items.FilterByType<PhotoItem>().Where(x => x.Selected).Sum(x => x.Quantity);
				var s = navigator.ViewState.LocManager.GetString("S_Views_EditPhotos_NoOfPrints", quantity);
				
				// The status line is skipped for the print tool family, but the order view's price
				// is still refreshed at the end.
				if (!DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
					this.FindAncestor<IOrderView>().UpdateStatus(GetImageHelper.GetImage("Metro", "SelectAll.png", false), s);
				if (DiLandApp.Core.SystemSettings.IsStudio)
				{
					foreach (var instance in this.GetVisualChildren<EditPhotosDefaultControl>())
					{
						var r = OrderSummaryHelper.GetOrderSummary(navigator.ViewState, false);

						if (r.Lines.Count > 0)
						{
							// Each summary line reads description, " x " and quantity, for example
							// "Print x 4", one line per entry. The summary is hidden when it has
							// no lines.
							instance.OrderSummaryTextBlock.Text = string.Join(Environment.NewLine, r.Lines.Select(x => x.Description + " x " + x.Quantity).ToArray());
							instance.OrderSummaryTextBlock.Visibility = Visibility.Visible;
						}
						else
							instance.OrderSummaryTextBlock.Visibility = Visibility.Collapsed;
					}
				}
				this.FindAncestor<IOrderView>().UpdatePrice();
			}
		}
	}
}
