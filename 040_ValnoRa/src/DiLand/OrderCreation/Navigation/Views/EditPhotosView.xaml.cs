/*
 * Hosts a WPF grid of photos (mic) where the user edits photos and confirms or cancels an order.
 * The parameterless constructor loads the XAML, builds the view, command and key managers, wires
 * the selection, double-click, load and unload handlers, and picks which command sets are visible
 * from the kiosk model settings. The two-argument constructor runs it first, then applies the
 * options of the controller passed in. Confirm and Cancel both first leave an active edit and keep
 * the view open. After that, Confirm in order mode runs a chain of order checks, and any failing
 * check stops it with a message.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	/// <summary>
	/// Interaction logic for EditPhotosView.xaml
	/// </summary>
	public partial class EditPhotosView: UserControl, IConfirmable, ICancellable, IParameterizedCommandExecutor, IEditPhotosContainer
	{
		public static EditPhotosView CurrentEditPhotosView = null;
		readonly ApplicationKeyManager applicationKeyManager;
		readonly CommandRegistry commandRegistry;
		readonly EditPhotosViewController controller;
		readonly DispatcherViewManager dispatcherViewManager;
		ActionOnKeyUp actionOnKeyUp = ActionOnKeyUp.None;
		ICollection<ImageCommand> copiedCommands = new List<ImageCommand>();
		int currentColumns = 0;
		EditPhotoControl currentEditPhotoControl = null;
		int currentRows = 0;
		ICustomerMonitor customerMonitor = new NullCustomerMonitor();
		bool isInEditing = false;
		bool isInZoomMode = false;
		PhotoItem lastSelectedPhoto = null;
		ICollection<ImageCommand> lastAppliedCommands = new List<ImageCommand>();
		/// <summary>
		/// WPF reads the comma-separated string as a fallback list, so the first installed family
		/// in it is used.
		/// </summary>
		FontFamily lastFontFamily = new FontFamily("Arial Rounded MT, Tahoma, Arial");
		Brush lastFontForeground = Brushes.Crimson;
		FontStyle lastFontStyle = FontStyles.Normal;
		FontWeight lastFontWeight = FontWeights.Normal;
		TextAlignment lastTextAlignment;
		bool loaded = false;
		PhotoPreviewMode oldPreviewMode = PhotoPreviewMode.Auto;
		bool orderMode = true;
		bool previousViewOnCancel = false;
		SelectEventPhotoTagsControl selectEventPhotoTagsControl = null;
		SelectProductsAndFramesControl selectProductsAndFramesControl = null;
		EditPhotosEventTagsControl tagsControl = null;

		// Constructors

		public EditPhotosView(EditPhotosViewController controller, bool orderMode): this()
		{
			// Because this() runs first, InitializeComponent has already created mic, the panels
			// and the toolbar that the lines below configure.
			this.controller = controller;
			this.orderMode = orderMode;
			// These are static members of PhotoItem, so they apply to every photo item in the
			// process, not only to those shown here.
			PhotoItem.GlobalInEvidenceBrush = controller.GlobalInEvidenceBrush;
			PhotoItem.GlobalShowCopies = true;
			mic.SelectionMode = controller.InitialSelectionMode;
			// The toolbar's selection is enabled only for Multiple mode; in any other mode
			// AllowSelection keeps its value from the XAML.
			if (mic.SelectionMode == SelectionMode.Multiple)
			{
				PhotosToolbar.AllowSelection = true;
			}
			CommandsBorder.Visibility = controller.ShowCommandsBorder? Visibility.Visible: Visibility.Collapsed;
			CommandsPanel.Visibility = controller.ShowCommandsPanel? Visibility.Visible: Visibility.Collapsed;
			// The PJP commands panel is created only when it will be visible, so the collapsed
			// case never builds one.
			if (controller.ShowPJP)
			{
				PJPPanel.Child = new PJPCommandsPanel();
			}
			PJPPanel.Visibility = controller.ShowPJP? Visibility.Visible: Visibility.Collapsed;
			// The toolbar is collapsed only when DisplayToolbar is false; otherwise it keeps its
			// XAML visibility.
			if (!(controller.DisplayToolbar))
			{
				PhotosToolbar.Visibility = Visibility.Collapsed;
			}
		}

		public EditPhotosView()
		{
			InitializeComponent();
			dispatcherViewManager = new DispatcherViewManager(this);
			commandRegistry = new CommandRegistry(this);
			applicationKeyManager = new ApplicationKeyManager(this);
			mic.SelectionChanged += WhenSelectionChanged;
			mic.PreviewMouseDoubleClick += WhenPreviewMouseDoubleClick;
			// RegisterCommands and RegisterKeysOnApplicationKeyManager run after the registry and
			// key manager above exist, because those objects are passed to them.
			RegisterCommands(commandRegistry);
			RegisterKeysOnApplicationKeyManager(applicationKeyManager);
			Loaded += WhenLoaded;
			Unloaded += EditPhotosView_Unloaded;
			// IXVONO QuickLab kiosks that are not SL Pro get their own command set, and all other
			// models get the standard one. In event mode, the edit button is hidden unless editing
			// is allowed.
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
			{
				if ((DiLandApp.Core.Settings.KioskMode == KioskMode.Event) && !DiLandApp.Core.Settings.EventModeAllowEditPhotos)
				{
					IxvonoQuickLabEditPhotosButton.Visibility = Visibility.Collapsed;
				}
				IxvonoQuickLabCommands.Visibility = Visibility.Visible;
			}
			else
			{
				StandardCommands.Visibility = Visibility.Visible;
			}
			// The Qualanex command set is shown in addition to whichever of the two command sets
			// was made visible above.
			if (DiLandApp.Core.SystemSettings.IsQualanex)
			{
				QualanexCommands.Visibility = Visibility.Visible;
			}
			if (DiLandApp.Core.SystemSettings.IsSLProOrDSLab)
			{
				IxvonoQuickLabChangeAllPhotosButton.Visibility = Visibility.Visible;
			}
			// When an order can hold only one product, both the add-photos and the change-product
			// buttons are hidden.
			if (!DiLandApp.Core.SupportsOrderWithMoreThanOneProduct)
			{
				AddPhotosButton.Visibility = Visibility.Collapsed;
				QualanexChangeProductButton.Visibility = Visibility.Collapsed;
			}
			// The clone-and-add button is shown only on models that are neither Qualanex nor IXVONO
			// QuickLab without SL Pro.
			if (!DiLandApp.Core.SystemSettings.IsQualanex && !DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
			{
				CloneAndAddProductsStandardButton.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// These explicit IEditPhotosContainer members read controller, which only the two-argument
		/// constructor assigns.
		/// </summary>
		bool IEditPhotosContainer.DisplayAddPhotos
		{
			get { return (controller.AddPhotosStrategy != AddPhotosStrategy.Disabled); }
		}

		bool IEditPhotosContainer.DisplayConfirmCommands
		{
			get { return controller.ShowConfirmCommands; }
		}

		bool IEditPhotosContainer.EditEventPhotos
		{
			get { return controller.EditEventPhotos; }
		}

		bool IEditPhotosContainer.IsInOrderMode
		{
			get { return orderMode; }
		}

		bool IEditPhotosContainer.ShowCommandsBorder
		{
			get { return controller.ShowCommandsBorder; }
		}

		/// <summary>
		/// Works only on the first selected photo and does nothing when none is selected.
		/// </summary>
		public void AddOrChangeSingleText()
		{
			PhotoItem photo = GetSelectedPhotos().FirstOrDefault();
			if (photo == null)
			{
				return;
			}
			// Given presets such as "A" and "B", the chooser lists three entries: the custom-text
			// entry with a null value, then "A" and then "B".
			List<string> singleTextPresetValues = photo.Product.GetSingleTextPresetValues();
			if ((singleTextPresetValues != null) && (singleTextPresetValues.Count > 0))
			{
				IList<NameValue<string, string>> values = new List<NameValue<string, string>>();
                values.Add(new NameValue<string, string>(LocManager.GetString("S_Views_EditPhotos_CustomSingleText"), null));
                foreach (string singleTextPresetValue in singleTextPresetValues)
				{
					values.Add(new NameValue<string, string>(singleTextPresetValue, singleTextPresetValue));
				}
				ChooserProcessView chooserProcessView = new ChooserProcessView(values, "Name");
				ViewUtils.OpenDialog(this, "S_Views_EditPhotos_Text", chooserProcessView, delegate
				{
					NameValue<string, string> customSingleTextPreset = chooserProcessView.SelectedItem as NameValue<string, string>;
					// Choosing the custom entry gives a null Value, so it falls through to
					// SetupCustomizedSingleText. The same happens for any selection that is not a
					// string NameValue.
					if ((customSingleTextPreset != null) && customSingleTextPreset.Value.HasContent())
					{
						photo.SingleText = customSingleTextPreset.Value.ToString();
					}
					else
					{
						SetupCustomizedSingleText(photo);
					}
				});
			}
			else
			{
				SetupCustomizedSingleText(photo);
			}
		}

		/// <summary>
		/// A positive filterId sets a Filter command on each selected photo, for example 3 gives
		/// ImageCommand(Filter, 3). Zero or a negative value removes the Filter effect instead.
		/// </summary>
		public void ApplyFilter(int filterId)
		{
			if (filterId > 0)
			{
				ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, delegate(PhotoItem x)
				{
					x.SetFilterCommand(new ImageCommand(ImageEffect.Filter, filterId));
				});
			}
			else
			{
				ExecuteActionOnPhotos(PhotoItemActionDestination.SelectedPhotos, true, delegate(PhotoItem x)
				{
					x.RemoveEffect(ImageEffect.Filter);
				});
			}
		}

		/// <summary>
		/// Returning false keeps the view open and only switches from editing back to viewing. This
		/// happens unless the controller is in OnlyInEditMode, where cancelling proceeds even while
		/// editing.
		/// </summary>
		public bool Cancel()
		{
			if (isInEditing && !controller.OnlyInEditMode)
			{
				SwitchToView();
				return false;
			}
			return true;
		}

		public bool Confirm()
		{
			// Same edit guard as Cancel: while an edit is active, confirming returns to viewing
			// instead of confirming.
			if (isInEditing && !controller.OnlyInEditMode)
			{
				SwitchToView();
				return false;
			}
			if (orderMode)
			{
				int totalQuantity = GetTotalQuantity();
				// An order with zero total copies is refused before any other check runs.
				if (totalQuantity == 0)
				{
					ViewUtils.DisplayMessage(this, "S_Messages_NoPhotosOrdered");
					return false;
				}
				ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
				AppSettings settings = DiLandApp.Core.Settings;
				// Only event-mode kiosks check the total against the configured minimum and
				// maximum copies per product. A non-empty message means the order is out of range.
				if (settings.KioskMode == KioskMode.Event)
				{
					string copiesMessage = viewNavigator.ViewState.GetCopiesMessage(totalQuantity, settings.EventModeMinQuantityPerProduct, settings.EventModeMaxQuantityPerProduct);
					if (copiesMessage.HasContent())
					{
						ViewUtils.ShowMessage(this, copiesMessage);
						return false;
					}
				}
				// Order limitations are checked here only when the order summary is not displayed.
				if (!DiLandApp.Core.Settings.DisplayOrderSummary)
				{
					string orderLimitationErrorMessage = viewNavigator.ViewState.GetErrorMessageForOrderLimitations();
					if (!string.IsNullOrEmpty(orderLimitationErrorMessage))
					{
						ViewUtils.ShowMessage(this, orderLimitationErrorMessage, MessageBoxButton.OK, delegate { });
						return false;
					}
				}
				// The photos opened in the grid are the ones counted for the accepted-range
				// validation.
				IEnumerable<PhotoItem> photosInOrder = mic.GetOpenedItems<PhotoItem>();
				if (!(ViewUtils.ValidateGetRangeOfAcceptedPhotos(this, photosInOrder)))
				{
					return false;
				}
				// The remaining-prints check is skipped entirely on demo licences.
				if (!(DiLandApp.Core.LicensedFeatures.Demo))
				{
					OrderSummaryResult orderSummary = OrderSummaryHelper.GetOrderSummary(viewNavigator.ViewState, false);
					foreach (OrderSummaryResultLine line in orderSummary.Lines)
					{
						// verifico eventuali quantita rimaste per il prodotto associato alla riga e stampo un messaggio in caso di violazione
						if ((line.Product != null) && (line.Product.DefaultOutputProfileChannel != null) && line.Product.DefaultOutputProfileChannel.HasToCheckRemainingPrints() && line.Product.DefaultOutputProfileChannel.OutputProfile.VerifyRemainingPrints)
						{
							// For example, a line with quantity 10 whose channel reports 6
							// remaining prints shows the message with the product name and 6, then
							// returns false. Only the first such line is reported.
							int remainingPrints = line.Product.DefaultOutputProfileChannel.GetRemainingPrints(line.Quantity);
							if (line.Quantity > remainingPrints)
							{
								string message = viewNavigator.ViewState.LocManager.GetString("S_Messages_CannotPrintPerRemainingPrints", line.Product.Name, remainingPrints);
								ViewUtils.ShowMessage(this, message, MessageBoxButton.OK, delegate (object msg) { });
								return false;
							}
						}
					}
				}
			}
			// The order is cleared and the slideshow shown on every successful path, including
			// when not in order mode. customerMonitor starts as a NullCustomerMonitor.
			ClearOrder();
			customerMonitor.ShowSlideshow();
            return true;
		}



	}
}
