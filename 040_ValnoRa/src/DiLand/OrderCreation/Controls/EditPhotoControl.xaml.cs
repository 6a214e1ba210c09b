/*
 * Code-behind for a photo editing control. The constructor picks the starting tab, removes or
 * hides tabs and buttons according to app and system settings, and registers named commands that
 * forward to the normal or the passport image control. When the selected tab changes, the tab's
 * Tag string is executed as an application command, and then UpdateDetails re-evaluates which tabs
 * and panels the current product allows. Changes to Photo subscribe the control to that item's
 * PropertyChanged so the crop controls follow it. RefreshPhoto pushes Photo into child data
 * contexts, but nothing here calls it when Photo changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	public partial class EditPhotoControl : ISupportsApply {
		/// <summary>
		/// Created only in the parameterized constructor, so the parameterless constructor leaves
		/// it null and registers no commands.
		/// </summary>
		private readonly CommandRegistry commandRegistry;
		private readonly bool okCancel;
		/// <summary>
		/// Last visibility animated on OriginalImageContainer; starts true, so the first
		/// UpdateDetails that decides to hide the original runs the hide animation.
		/// </summary>
		private bool isOriginalImageVisible = true;
		/// <summary>
		/// Set on each tab switch when the new tab's Tag is SwitchToCrop; read by
		/// UpdateCropHelpMessage.
		/// </summary>
		private bool isInCrop;

		/// <summary>
		/// Runs before the parameterized constructor's body, so the IxvonoQuickLab layout (without
		/// SLPro) is already in place when the settings checks below run.
		/// </summary>
		public EditPhotoControl() {
			InitializeComponent();

			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro) {
				IxvonoQuickLabCorrectionsContainer.Visibility = Visibility.Visible;
				NormalViewPanelCorrectionContainer.Width = 600;
				DockPanel.SetDock(NormalViewPanelCorrectionContainer, Dock.Right);
				ShowManualCorrectionsContextMenuButton.Visibility = Visibility.Collapsed;
				RotateCommandsContainer.Visibility = Visibility.Collapsed;
				IxvonoQuickLabRotateCommands.Visibility = Visibility.Visible;
			}
		}

		public EditPhotoControl(SwitchType switchType, EditPhotoControlType editPhotoControlType, bool okCancel = false)
			: this()
		{
			this.okCancel = okCancel;
			commandRegistry = new CommandRegistry(this);
			// The lambdas read CurrentEditImageControl when the command runs, not when it is
			// registered.
			commandRegistry.Register("ShowEditCropContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(EditCroppingPhotoButton));
			commandRegistry.Register("ShowManualCorrectionsContextMenu", () => CheckMenuVisibilitiesAndOpenContextMenu(ShowManualCorrectionsContextMenuButton));
			commandRegistry.Register("IncrementRedEyeSize", () => CurrentEditImageControl.IncrementRedEyeShapeSize());
			commandRegistry.Register("DecrementRedEyeSize", () => CurrentEditImageControl.DecrementRedEyeShapeSize());
			commandRegistry.Register("ApplyRedEye", () => CurrentEditImageControl.ApplyRedEye());
			commandRegistry.Register("UndoLastRedEye", () => CurrentEditImageControl.UndoLastRedEye());
			commandRegistry.Register("CancelFromOriginalImage", CancelFromOriginalImage);

			commandRegistry.Register("GraphicZoomIn", GraphicZoomIn);
			commandRegistry.Register("GraphicZoomOut", GraphicZoomOut);
			commandRegistry.Register("GraphicReset", GraphicReset);

			// Passport commands target CurrentEditImageControl2, the image control of the passport
			// panel.
			commandRegistry.Register("PassportPhotoRotateCrop", () => CurrentEditImageControl2.RotateCrop());
			commandRegistry.Register("PassportPhotoZoomOut", () => CurrentEditImageControl2.ZoomOut());
			commandRegistry.Register("PassportPhotoZoomIn", () => CurrentEditImageControl2.ZoomIn());

			// A SwitchType not listed here leaves the tab control's selection unchanged. On
			// Qualanex, Edit opens the Qualanex effects tab instead of the order tab.
			switch (switchType) {
				case SwitchType.Edit:
					if (DiLandApp.Core.SystemSettings.IsQualanex) {
						EditTabControl.SelectedItem = QualanexEffectsTabItem;
					}
					else {
						EditTabControl.SelectedItem = OrderTabItem;
					}
					break;

				case SwitchType.Texts:
					EditTabControl.SelectedItem = TextsTabItem;
					break;

				case SwitchType.Crop:
					EditTabControl.SelectedItem = CropTabItem;
					break;

				case SwitchType.Effects:
					EditTabControl.SelectedItem = EffectsTabItem;
					break;

				case SwitchType.Tilt:
					EditTabControl.SelectedItem = TiltTabItem;
					break;

				case SwitchType.RedEye:
					EditTabControl.SelectedItem = RedEyeTabItem;
					break;
			}

			// Tabs for unsupported features are collected first and removed from Items afterwards,
			// which takes them out of the tab strip entirely rather than collapsing them.
			var filtered = new List<Object>();

			AppSettings settings = DiLandApp.Core.Settings;
			if (!settings.SupportsEffects) {
				filtered.Add(EffectsTabItem);
			}
			// Without auto corrections both auto-contrast buttons go. The next check removes only
			// the for-all button when that single feature is missing.
			if (!settings.SupportsAutoCorrections) {
				AutoContrastButton.Visibility = Visibility.Collapsed;
				AutoContrastForAllButton.Visibility = Visibility.Collapsed;
			}
			if (!settings.SupportsAutoCorrectionsForAll) {
				AutoContrastForAllButton.Visibility = Visibility.Collapsed;
			}

			if (!settings.SupportsManualCorrections) {
				ShowManualCorrectionsContextMenuButton.Visibility = Visibility.Collapsed;
			}

			if (!settings.SupportsFineRotation) {
				filtered.Add(TiltTabItem);
			}

			if (!settings.SupportsRedEyes) {
				filtered.Add(RedEyeTabItem);
			}

			foreach (var control in filtered) {
				EditTabControl.Items.Remove(control);
			}

			// On Lanrenex the change-photos container is shown instead, and EditTabControl keeps
			// its markup visibility.
			if (DiLandApp.Core.SystemSettings.IsLanrenex) {
				LanrenexChangePhotosContainer.Visibility = Visibility.Visible;
			}
			else {
				EditTabControl.Visibility = Visibility.Visible;
			}

			// Only one red eye panel is kept. The automatic one is shown when LanrenexMatic enhance is
			// supported, the manual one otherwise.
			if (DiLandApp.Core.SupportsLanrenexMaticEnhance) {
				ManualRedEyePanel.Visibility = Visibility.Collapsed;
			}
			else {
				AutoRedEyePanel.Visibility = Visibility.Collapsed;
			}

			if (!DiLandApp.Core.SupportsOrderWithMoreThanOneProduct) {
				ChangeProductButton.Visibility = Visibility.Hidden;
			}

			// Both panels are collapsed first so that exactly one ends up visible: passport and
			// biometric passport get the passport panel, every other type the normal one.
			NormalViewPanel.Visibility = Visibility.Collapsed;
			PassportPhotoViewPanel.Visibility = Visibility.Collapsed;

			switch (editPhotoControlType) {
				case EditPhotoControlType.PassportPhoto:
				case EditPhotoControlType.BiometricPassportPhoto:
					PassportPhotoViewPanel.Visibility = Visibility.Visible;
					break;
				default:
					NormalViewPanel.Visibility = Visibility.Visible;
					break;
			}

			// Moving the crop by direction is registered only for the passport panel.
			if (PassportPhotoViewPanel.Visibility == Visibility.Visible) {
				commandRegistry.Register("MoveCropToDown", () => CurrentEditImageControl2.MoveCropToDown());
				commandRegistry.Register("MoveCropToUp", () => CurrentEditImageControl2.MoveCropToUp());
				commandRegistry.Register("MoveCropToLeft", () => CurrentEditImageControl2.MoveCropToLeft());
				commandRegistry.Register("MoveCropToRight", () => CurrentEditImageControl2.MoveCropToRight());
			}

			if (editPhotoControlType == EditPhotoControlType.BiometricPassportPhoto) {
				PassportPhotoBlackAndWhiteButton.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Holds a Visibility. UpdateDoNotApplyCropControls sets it to Visible or Hidden; Hidden
		/// keeps the element's layout space.
		/// </summary>
		public static readonly DependencyProperty CanChangeFitOrFillProperty =
			DependencyProperty.Register("CanChangeFitOrFill", typeof(Visibility), typeof(EditPhotoControl),
				new UIPropertyMetadata(Visibility.Visible));

		public Visibility CanChangeFitOrFill {
			get { return (Visibility) GetValue(CanChangeFitOrFillProperty); }
			set { SetValue(CanChangeFitOrFillProperty, value); }
		}

		/// <summary>
		/// Complement of LanrenexVisibility. Both are computed on each read and raise no change
		/// notification.
		/// </summary>
		public Visibility DiLandVisibility {
			get { return  DiLandApp.Core.SystemSettings.IsLanrenex ? Visibility.Collapsed : Visibility.Visible; }
		}

		public Visibility LanrenexVisibility {
			get { return DiLandApp.Core.SystemSettings.IsLanrenex ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Read only in the Qualanex branch of UpdateDetails.
		/// </summary>
		public bool OrderMode { get; set; }

		public static readonly DependencyProperty PhotoProperty =
			DependencyProperty.Register("Photo", typeof (PhotoItem), typeof (EditPhotoControl), new UIPropertyMetadata(null));

		public PhotoItem Photo {
			get { return (PhotoItem) GetValue(PhotoProperty); }
			set { SetValue(PhotoProperty, value); }
		}

		/// <summary>
		/// The null target lets the routed command start from the element that has keyboard focus.
		/// </summary>
		void ISupportsApply.SupportsApplyCancel() {
			ApplicationCommands.New.Execute("ReloadChangesFromHistory", null);
		}

		bool ISupportsApply.SupportsApplyOkAndCancel() {
			return okCancel;
		}

		/// <summary>
		/// Photo may be null here; only the Lanrenex tab update is skipped in that case.
		/// </summary>
		public void RefreshPhoto() {
			CommandsBelowPhotoContainer.DataContext = Photo;
			ToggleFreeCropButton.DataContext = Photo;
			QualanexEffectsTabItem.DataContext = Photo;
			(QualanexEffectsTabItem.Content as FrameworkElement).DataContext = Photo;
			PhotoNavigatorPanel.DataContext = Photo;
			AutoRedEyePanel.DataContext = Photo;

			LanrenexChangePhotosContainer.DataContext = Photo;

			if (DiLandApp.Core.SystemSettings.IsLanrenex && Photo != null) {
				LanrenexChangePhotosTab.UpdatePhoto(Photo);
			}

			AutoContrastButton.DataContext = Photo;
			BlackAndWhiteButton.DataContext = Photo;
			SepiaButton.DataContext = Photo;

			NormalViewPanelCorrectionContainer.DataContext = Photo;
		}

		/// <summary>
		/// Does nothing when Photo is null. When a tab it hides is the selected one, it moves the
		/// selection to index 0 first so no hidden tab stays selected.
		/// </summary>
		public void UpdateDetails() {
			if (Photo != null) {
				if (Photo.CanAdjustCrop == false) {
					RotateCropContainer.Visibility = Visibility.Collapsed;
				}

				// Frames are offered when the product supports them and either has its own frames
				// or the default frame presentation category has at least one child.
				if (Photo.Product.SupportsFrames &&
					(Photo.Product.HasFrames ||
						    Settings.GetSettings(Photo.Product.UnitOfWork).DefaultProductFramePresentationCategory.Children.Count > 0)) {
					FramesTabItem.Visibility = Visibility.Visible;
				} else {
					if (EditTabControl.SelectedItem == FramesTabItem) {
						EditTabControl.SelectedIndex = 0;
					}

					FramesTabItem.Visibility = Visibility.Collapsed;
				}

				// The texts tab needs both the app setting and the product's support.
				bool hideTabs = DiLandApp.Core.Settings.SupportsTexts;
				if (hideTabs && Photo.Product.SupportsTexts) {
					TextsTabItem.Visibility = Visibility.Visible;
				}
				else {
					if (EditTabControl.SelectedItem == TextsTabItem) {
						EditTabControl.SelectedIndex = 0;
					}

					TextsTabItem.Visibility = Visibility.Collapsed;
				}

				// Computed once and then applied to only one of the two date-stamp controls,
				// chosen by the IxvonoQuickLab check; the other stays collapsed.
				Visibility suppotedAddDateStamp = DiLandApp.Core.Features.SupportsAddDateStamp &&
					DiLandApp.Core.Settings.SupportsAddDateStamp
						? Visibility.Visible
						: Visibility.Collapsed;

				PrintDateStampContainer.Visibility = Visibility.Collapsed;
				DiLandPrintDateStampCheckBox.Visibility = Visibility.Collapsed;

				if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro) {
					PrintDateStampContainer.Visibility = suppotedAddDateStamp;
				}
				else {
					DiLandPrintDateStampCheckBox.Visibility = suppotedAddDateStamp;
				}

				SingleTextTabItem.Visibility = Photo.Product.SupportsSingleText
					? Visibility.Visible
					: Visibility.Collapsed;

				// Zoom buttons appear only for a StandardProductFrame laid out freely.
				if (Photo.ProductFrame is StandardProductFrame && Photo.IsProductFrameFreeLayout) {
					ZoomInZoomOutButtonsContainer.Visibility = Visibility.Visible;
				} else {
					ZoomInZoomOutButtonsContainer.Visibility = Visibility.Collapsed;
				}

				// On Qualanex the order, texts and red eye tabs are always hidden. In order mode
				// the Qualanex effects tab and quantity control replace the plain effects tab.
				if (DiLandApp.Core.SystemSettings.IsQualanex) {
					OrderTabItem.Visibility = Visibility.Collapsed;

					if (OrderMode) {
						QualanexEffectsTabItem.Visibility = Visibility.Visible;
						EditImageQuantityControl.Visibility = Visibility.Visible;
						EffectsTabItem.Visibility = Visibility.Collapsed;
						PhotoNavigatorPanel.Visibility = Visibility.Visible;
					}
					else {
						EffectsTabItem.Visibility = Visibility.Visible;
					}

					TextsTabItem.Visibility = Visibility.Collapsed;
					RedEyeTabItem.Visibility = Visibility.Collapsed;
				}

				// The frames control is reinitialized with the current photo on every call.
				editPhotosFramesControl.Initialize(Photo);

				// With filters, a separate filters tab replaces the basic filters panel and the
				// effects tab is renamed; the else branch does not restore the header.
				if (DiLandApp.Core.Features.SupportsFilters) {
					editPhotosFiltersControl.Initialize(Photo);
					FiltersTabItem.Visibility = Visibility.Visible;
					BasicFiltersPanel.Visibility = Visibility.Collapsed;
					EffectsTabItem.Header = LocManager.GetString("S_Controls_EditPhoto_Correction");
				}
				else {
					FiltersTabItem.Visibility = Visibility.Collapsed;
					BasicFiltersPanel.Visibility = Visibility.Visible;
				}

				// Only a selected tab that has a Tag decides whether the original image is shown.
				// Example: preview tab with two commands on the photo sets PrevImageControl.Tag to
				// Original; frames tab with a framed photo uses TinyImage; any other tab hides it.
				if (EditTabControl.SelectedItem is TabItem && ((TabItem)EditTabControl.SelectedItem).Tag != null) {
					bool isOriginalVisible = false;

					string tag = ((TabItem)EditTabControl.SelectedItem).Tag.ToString();
					if (String.Equals(tag, "SwitchToPreview")) {
						if (Photo.Commands.Count > 0) { 
							PrevImageControl.Tag = "Original";
							isOriginalVisible = true;
						}
					}
					else if (String.Equals(tag, "SwitchToFrames") && Photo.HasFrame) {
						PrevImageControl.Tag = "TinyImage";
						isOriginalVisible = true;
					}

					// On IXVONO print tool family products the original is never shown, whatever the
					// tab.
					if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
						isOriginalVisible = false;
					}

					// Animates only when the decision changes: showing fades opacity to 1 over 0.4
					// seconds, hiding drops it to 0 at once.
					if (isOriginalVisible != isOriginalImageVisible) {
						if (isOriginalVisible) {
							var duration = new Duration(TimeSpan.FromSeconds(0.4));
							OriginalImageContainer.BeginAnimation(OpacityProperty, new DoubleAnimation(1, duration));
						}
						else {
							var duration = new Duration(TimeSpan.FromSeconds(0));
							OriginalImageContainer.BeginAnimation(OpacityProperty, new DoubleAnimation(0, duration));
						}

						isOriginalImageVisible = isOriginalVisible;
					}

					// Visibility is set after the animation starts, so a hidden container is
					// collapsed regardless of its opacity.
					Photo.RaiseThumbnailChanged(null);
					if (isOriginalVisible) {
						OriginalImageContainer.Visibility = Visibility.Visible;
					}
					else {
						OriginalImageContainer.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		/// <summary>
		/// Moving the handler from the old item to the new one keeps crop controls following only
		/// the current photo. When Photo becomes null, the crop controls are not updated here.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (e.Property == PhotoProperty) {
				var oldPhotoItem = e.OldValue as PhotoItem;
				if (oldPhotoItem != null) {
					oldPhotoItem.PropertyChanged -= WhenPhotoPropertyChanged;
				}
				var newPhotoItem = e.NewValue as PhotoItem;
				if (newPhotoItem != null) {
					newPhotoItem.PropertyChanged += WhenPhotoPropertyChanged;
					UpdateDoNotApplyCropControls();
					UpdateCropHelpMessage();
				}
			}
		}

		/// <summary>
		/// The cancel command depends on the current tab; see GetCancelFromOriginalImageCommand.
		/// </summary>
		private void CancelFromOriginalImage() {
			string command = GetCancelFromOriginalImageCommand();
			ApplicationCommands.New.Execute(command, null);
		}

		/// <summary>
		/// Photo must be set, since ProductFrame is read directly. The three crop-apply menu items
		/// are hidden whenever the photo has a product frame, then the menu opens bound to the
		/// photo.
		/// </summary>
		private void CheckMenuVisibilitiesAndOpenContextMenu(Button button) {
			Boolean hasFrameInProduct = Photo.ProductFrame != null;
			var vis = hasFrameInProduct ? Visibility.Collapsed : Visibility.Visible;

			var menuItems = new List<MenuItem> {
				DoNotApplyCropForAllMenuItem, ApplyCropForAllMenuItem, DoNotApplyCropMenuItem
			};
			menuItems.ForEach(m => m.Visibility = vis);

			button.ContextMenu.DataContext = Photo;
			ViewUtils.OpenContextMenu(button);
		}

		/// <summary>
		/// The frames tab (Tag compared ignoring case) cancels the product frame. Any other tab, or
		/// no TabItem selected, cancels effects.
		/// </summary>
		private string GetCancelFromOriginalImageCommand() {
			var item = EditTabControl.SelectedItem as TabItem;
			if (item != null && item.Tag.ToString().Equals("SwitchToFrames", StringComparison.OrdinalIgnoreCase))
				return "CancelProductFrame";
			return "CancelEffects";
		}

		/// <summary>
		/// The three graphic commands forward to the product-frame operations of the normal image
		/// control.
		/// </summary>
		private void GraphicReset() {
			CurrentEditImageControl.ProductFrameReset();
		}

		private void GraphicZoomIn() {
			CurrentEditImageControl.ProductFrameZoomIn();
		}

		private void GraphicZoomOut() {
			CurrentEditImageControl.ProductFrameZoomOut();
		}

		/// <summary>
		/// Only the first added item is handled, and tabs without a Tag are ignored. isInCrop is
		/// updated before the crop help refresh so the message matches the new tab. The original
		/// image is collapsed before the tab's command runs, and UpdateDetails may show it again.
		/// </summary>
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems.Count > 0) {
				var newSelectedTabItem = (TabItem) e.AddedItems[0];
				if (newSelectedTabItem.Tag != null) {
					string path = newSelectedTabItem.Tag.ToString();

					newSelectedTabItem.Focus();

					isInCrop = path.Equals("SwitchToCrop", StringComparison.OrdinalIgnoreCase);

					OriginalImageContainer.Visibility = Visibility.Collapsed;
					ApplicationCommands.New.Execute(path, null);

					if (Photo != null) {
						UpdateCropHelpMessage();
					}

					UpdateDetails();
				}
			}
		}

		/// <summary>
		/// A message is shown only in the crop tab and only when the product returns a non-empty
		/// text; in every other case it is hidden and its text cleared.
		/// </summary>
		private void UpdateCropHelpMessage() {
			if (isInCrop) {
				string cropHelpMessage = Photo.Product.GetCropHelpMessage();
				if (!String.IsNullOrEmpty(cropHelpMessage)) {
					CropHelpMessageTextBlock.Visibility = Visibility.Visible;
					CropHelpMessageTextBlock.Text = cropHelpMessage;
					return;
				}
			}
			CropHelpMessageTextBlock.Visibility = Visibility.Collapsed;
			CropHelpMessageTextBlock.Text = String.Empty;
		}

		/// <summary>
		/// Handles a null Photo: fit or fill becomes Hidden, free crop and percent margin collapse,
		/// and the apply-crop grid is hidden. ApplyCropGrid and ManageCropGrid are always opposite:
		/// with ApplyCrop true the manage grid is visible.
		/// </summary>
		private void UpdateDoNotApplyCropControls() {
			CanChangeFitOrFill = Photo != null && Photo.CanChangeFitOrFill() ? Visibility.Visible : Visibility.Hidden;

			IsFreeCropContainer.Visibility = DiLandApp.Core.Features.FreeCrop && Photo != null && Photo.SupportsFreeCrop ? Visibility.Visible : Visibility.Collapsed;
			ApplyCropGrid.Visibility = Photo == null || Photo.ApplyCrop  ? Visibility.Hidden : Visibility.Visible;
			ManageCropGrid.Visibility = ApplyCropGrid.Visibility == Visibility.Visible
				? Visibility.Hidden
				: Visibility.Visible;
			PercMarginControl.Visibility = (Photo == null || Photo.Product == null || Photo.ProductFrame != null || !Photo.Product.SupportsPercMargin) ? Visibility.Collapsed : Visibility.Visible;

			// Move-crop commands are collapsed on print tool family products and are never made
			// visible again here.
			if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
				MoveCropCommandsContainer.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Runs on every property change of the photo, whatever the property name.
		/// </summary>
		private void WhenPhotoPropertyChanged(object sender, PropertyChangedEventArgs e) {
			UpdateDoNotApplyCropControls();
		}
	}
}
