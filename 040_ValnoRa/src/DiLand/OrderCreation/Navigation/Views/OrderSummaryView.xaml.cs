/*
 * Code-behind for the order summary screen. On first load it reads the order summary from the
 * navigator's view state and builds a grid with one row per summary line, hiding fee, shipping,
 * discount and price columns that are zero on every line, then shows the total, VAT and any
 * messages. Edit and delete buttons carry an OrderLineRef in their Tag, and a shared click handler
 * runs the action stored there; that action changes the OrderViewState and restarts a view task
 * after clearing navigation history. Registered commands add to the cart, change the additional
 * price, save for later or print now; the last two go through ConfirmView, which may ask for a
 * name before moving to the next view. Confirm checks terms, out-of-order state, remaining prints
 * and order limits before the order may go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Popups;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System.Windows.Media;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public partial class OrderSummaryView
	{
		/// <summary>
		/// Defaults to Collapsed, so the add-to-cart button stays hidden until WhenLoaded works out
		/// the real value with GetAddToCartVisibility.
		/// </summary>
		public static readonly DependencyProperty AddToCartVisibilityProperty = DependencyProperty.Register(
			"AddToCartVisibility", typeof (Visibility), typeof (OrderSummaryView),
			new UIPropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Defaults to Visible. WhenLoaded can later collapse it for online passport orders or
		/// event contact sheet products.
		/// </summary>
		public static readonly DependencyProperty SaveForLaterVisibilityProperty = DependencyProperty.Register(
			"SaveForLaterVisibility", typeof (Visibility), typeof (OrderSummaryView), new PropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Defaults to Collapsed. The constructor sets it from the operator setting and then forces
		/// it back to Collapsed for the very-home client.
		/// </summary>
		public static readonly DependencyProperty SaveOrderVisibilityProperty = DependencyProperty.Register(
			"SaveOrderVisibility", typeof (Visibility), typeof (OrderSummaryView), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Column indices of OrderSummaryGrid used by AddText and the button methods. They must
		/// stay in step with the grid's column definitions. FirstButton is the column that holds
		/// the edit and delete buttons of a row.
		/// </summary>
		private static class OrderSummaryGridColumns
		{
			internal const int Description = 0;
			internal const int Quantity = 1;
			internal const int UnitPrice = 2;
			internal const int FixFee = 3;
			internal const int ShippingCost = 4;
			internal const int Discount = 5;
			internal const int Price = 6;
			internal const int FirstButton = 7;
		}

		/// <summary>
		/// Travels in a button's Tag so that one click handler can run the right action for the
		/// right order line. Action receives this same object back, giving it the product, paper
		/// type and line Guid.
		/// </summary>
		private class OrderLineRef
		{
			public OrderLineRef(Product product, PaperType paperType, Guid currentOrderLineGuid,
				Action<OrderLineRef> action)
			{
				Product = product;
				PaperType = paperType;
				CurrentOrderLineGuid = currentOrderLineGuid;
				Action = action;
			}

			public Action<OrderLineRef> Action { get; private set; }

			public Guid CurrentOrderLineGuid { get; private set; }

			public PaperType PaperType { get; private set; }

			public Product Product { get; private set; }
		}

		/// <summary>
		/// Set in WhenLoaded before any text cell is added. It is both each row's fixed height and
		/// the MaxHeight of every TextBlock made by AddText.
		/// </summary>
		public double maxRowHeight;
		/// <summary>
		/// Makes the payment-on-next-screen text blink. It is started only in the constructor and
		/// stopped in WhenUnloaded.
		/// </summary>
		private readonly DispatcherTimer paymentOnNextScreenTimer = new DispatcherTimer();
		private readonly bool displayCommands;
		private readonly CommandRegistry registry;
		private bool isLoaded;
		/// <summary>
		/// The grid row that AddText and AddButtons write into. Line rows start at 1, and
		/// WhenLoaded moves this on after each summary line.
		/// </summary>
		private int row = 1;

		/// <summary>
		/// With displayCommands false, the view shows no edit or delete buttons, no Lanrenex
		/// confirmation popup, and no promotional code or price error handling.
		/// </summary>
		public OrderSummaryView(bool displayCommands = true)
		{
			// The handlers are hooked here, but the grid is filled only in WhenLoaded, because the
			// navigator and its view state are reached through this.GetViewNavigator().
			InitializeComponent();
			this.displayCommands = displayCommands;
			Loaded += WhenLoaded;
			Unloaded += WhenUnloaded;
			registry = new CommandRegistry(this);
			// The commands are registered by name. PrintNow runs the demo check first and stops
			// there if that check returns true; otherwise it confirms with processing at the end.
			registry.Register("AddToCart", () => AddToCartUI());
			registry.Register("ChangeAdditionalPrice", () => ChangeAdditionalPrice());
			registry.Register("SaveForLater", () => ConfirmView(false));
			registry.Register("PrintNow", () =>
			{
				if (ViewUtils.CheckForBramerenLabDemo(this))
				{
					return;
				}
				ConfirmView(true);
			});
			// This operator-based value can be overridden below. The very-home-client check runs
			// last, so it always wins.
			SaveOrderVisibility = DiLandApp.Core.SystemSettings.UsedByOperator ? Visibility.Visible : Visibility.Collapsed;

			if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
			{
				var comAccess = DiLandApp.Core.LanleDor;
				// The blinking hint is shown and its timer started only when free payment is not
				// configured. Each tick, one second apart, toggles its visibility.
				if (!comAccess.GetConfiguredFreePayment())
				{
					PaymentOnNextScreenTextBlock.Visibility = Visibility.Visible;
					paymentOnNextScreenTimer.Tick += WhenPaymentOnNextScreenTimerTick;
					paymentOnNextScreenTimer.Interval = TimeSpan.FromSeconds(1);
					paymentOnNextScreenTimer.Start();
				}
			}

			if (DiLandApp.Core.SystemSettings.IsVeryHomeClient)
			{
				SaveOrderVisibility = Visibility.Collapsed;
			}
		}

		public Visibility AddToCartVisibility
		{
			get { return (Visibility)GetValue(AddToCartVisibilityProperty); }
			set { SetValue(AddToCartVisibilityProperty, value); }
		}

		/// <summary>
		/// Home clients get a different localized label for the same print-now command.
		/// </summary>
		public string PrintNowButtonText
		{
			get
			{
				string textNameToUse = "S_Views_OrderSummary_PrintNow";
				if (DiLandApp.Core.SystemSettings.IsHomeClient)
				{
					textNameToUse = "S_Views_OrderSummary_PBD_SaveForPrinting";
				}
				return LocManager.GetString(textNameToUse);
			}
		}

		public Visibility SaveForLaterVisibility
		{
			get { return (Visibility)GetValue(SaveForLaterVisibilityProperty); }
			set { SetValue(SaveForLaterVisibilityProperty, value); }
		}

		public Visibility SaveOrderVisibility
		{
			get { return (Visibility)GetValue(SaveOrderVisibilityProperty); }
			set { SetValue(SaveOrderVisibilityProperty, value); }
		}

		/// <summary>
		/// Runs its checks in a fixed order, and the first one that fails shows its message or
		/// starts its task and returns false: accepted terms, out-of-order state, remaining prints,
		/// order limits. Only after all of them pass do the LanleDor and Lanrenex branches decide
		/// the result.
		/// </summary>
		public bool Confirm()
		{
			var navigator = this.GetViewNavigator();
			var state = navigator.ViewState;

			AccountAndCustomerInformation accountAndCustomerInformation = DiLandApp.Core.AccountAndCustomerInformation;

			if (accountAndCustomerInformation != null)
			{
				// This runs only when account information exists. A checkbox is required only when
				// its URL has content. An unchecked box or a null IsChecked counts as not
				// accepted. For example, with both URLs set and only the data-safety box ticked,
				// the result is true AND false, which is false.
				bool termsAndCGonditionsconfirmed = true;
				if (StringUtils.HasContent(accountAndCustomerInformation.AccountTermsAndAgreementsUrl))
				{
					termsAndCGonditionsconfirmed &= ReadTermsAndAgreementsConditionsCheckBox.IsChecked ?? false;
				}
				if (StringUtils.HasContent(accountAndCustomerInformation.AccountDataSafetyUrl))
				{
					termsAndCGonditionsconfirmed &= ReadDataSafetyConditionsCheckBox.IsChecked ?? false;
				}

				if (!termsAndCGonditionsconfirmed)
				{
					ViewUtils.ShowMessage(this, "S_Views_TransferHomeOrders_AcceptTerms", MessageBoxButton.OK, x => { });
					return false;
				}
			}

			if (state.GetIsOutOfOrder())
			{
				// Starts the out-of-order task and returns false, so the caller does not go on
				// with the order.
				navigator.StartTask(new GoOutOfOrderViewTask());
				return false;
			}

			if (!state.VerifyRemainingPrints(this))
			{
				return false;
			}

			string errorMessageForOrderLimitations = state.GetErrorMessageForOrderLimitations();
			if (!string.IsNullOrEmpty(errorMessageForOrderLimitations))
			{
				ViewUtils.ShowMessage(this, errorMessageForOrderLimitations, MessageBoxButton.OK, x => { });
				return false;
			}

			// With the LanleDor, the method returns true here before any confirmation popup.
			if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
			{
				return true; // Don't show any order summary confirmation
			}

			// Without the ability to change the order here, or outside the Lanrenex-with-commands
			// case, it simply returns true.
			if (DiLandApp.Core.SystemSettings.CanChangeOrderInOrderSummary)
			{
				if (DiLandApp.Core.SystemSettings.IsLanrenex && displayCommands)
				{
					ViewUtils.OpenPopup(this, new LanrenexOrderSummaryConfirmationControl(),
						x =>
						{
							var result = (LanrenexOrderSummaryConfirmationControlResult)x;
							switch (result)
							{
								case LanrenexOrderSummaryConfirmationControlResult.Checkout:
									navigator.ActivateNextView();
									break;
								case LanrenexOrderSummaryConfirmationControlResult.AddToCart:
									AddToCart();
									break;
							}
						});
					// Returns false so the caller doesn't move on; the popup callback moves to the
					// next view itself on Checkout. Any other result leaves the user on this
					// screen.
					return false;
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Places one styled button at column FirstButton plus the given offset in the current row.
		/// Its Tag is the Product itself, not an OrderLineRef.
		/// </summary>
		private void AddButton(string name, Product product, System.Windows.RoutedEventHandler whenClick, int column)
		{
			var button = new Button {Style = (Style) FindResource(name), Tag = product};
			button.Click += whenClick;

			Grid.SetRow(button, row);
			Grid.SetColumn(button, OrderSummaryGridColumns.FirstButton + column);
			OrderSummaryGrid.Children.Add(button);
		}

		/// <summary>
		/// Puts every button of a row into one WrapPanel in the FirstButton column. This lets a row
		/// hold an Edit button and a Delete button without needing extra columns.
		/// </summary>
		private void AddButtons(ICollection<FrameworkElement> buttons)
		{
			var panel = new WrapPanel {VerticalAlignment = VerticalAlignment.Center};
			foreach (var button in buttons)
			{
				panel.Children.Add(button);
			}
			Grid.SetRow(panel, row);
			Grid.SetColumn(panel, OrderSummaryGridColumns.FirstButton);
			OrderSummaryGrid.Children.Add(panel);
		}

		private void AddText(string text, int column)
		{
			// Wrapping and ellipsis trimming together with the height cap keep a long description
			// from growing past the fixed row height.
			var txt = new TextBlock
			{
				Style = (Style) FindResource("OrderSummaryView_RowStyle"),
				Text = text,
				TextWrapping = TextWrapping.Wrap,
				TextTrimming = TextTrimming.CharacterEllipsis,
				MaxHeight = maxRowHeight
			};
			Grid.SetRow(txt, row);
			Grid.SetColumn(txt, column);
			OrderSummaryGrid.Children.Add(txt);
		}

		/// <summary>
		/// Resets the selection and filter state and clears navigation history before starting
		/// AddToCartViewTask. The photo selection flow therefore opens fresh and cannot navigate
		/// back into this summary. Promotional codes are switched back on here, while the edit and
		/// delete paths switch them off.
		/// </summary>
		private void AddToCart(bool fromNewSource = false)
		{
			var navigator = this.GetViewNavigator();
			OrderViewState state = navigator.ViewState;

			// Orders with IsFromSelvaLor can take more products only when
			// CreateOrEditDiLandStudioOrders is set.
			if (state.Order.IsFromSelvaLor && !DiLandApp.Core.CreateOrEditDiLandStudioOrders)
			{
				ViewUtils.ShowMessage(this, "S_Texts_OperationNotSupported", MessageBoxButton.OK, null);
				return;
			}

			state.Category = null;
			state.SelectPhotosState.HorizontalOffset = 0;
			state.SelectPhotosState.CurrentItem = null;
			state.IsAddingProducts = true;
			state.ShowEventsPhotoSourceInThisOrder = false;
			state.FilterByProduct = null;
			state.FilterByPaperType = null;
			state.FilterByPaperMediaType = null;
			state.ShowPromotionalCodes = true;
			state.SelectedPhotos.Clear();

			navigator.ClearHistory();

			if (fromNewSource)
			{
				// Only a new-source start drops the current filter; otherwise the previous filter
				// is kept for the next selection.
				state.CurrentFilter = null;
			}

			navigator.StartTask(new AddToCartViewTask(fromNewSource, SelectProductMode.SkipPrintsProduct), false);
		}

		private void AddToCartUI()
		{
			// On Qualanex systems the user chooses: Yes adds from a new source, No adds from the
			// current source, and Cancel or any other result does nothing.
			if (DiLandApp.Core.SystemSettings.IsQualanex)
			{
				ViewUtils.ShowMessage(this, "S_Views_OrderSummary_AddToCartUI", MessageBoxButton.YesNoCancel,
					result =>
					{
						switch ((MessageBoxResult) result)
						{
							case MessageBoxResult.Yes:
								AddToCart(true);
								return;
							case MessageBoxResult.No:
								AddToCart();
								return;
							default:
								return;
						}
					});
				return;
			}
			AddToCart();
		}

		/// <summary>
		/// Opens an input dialog prefilled with the current additional price. Text that is blank,
		/// cannot be parsed in the current culture, is negative, or equals the current value leaves
		/// the order unchanged. For example, 3 typed over a current 2.5 sets 3 and starts a task
		/// that puts UpdateOrderProductPricesViewStep at the front to recompute prices.
		/// </summary>
		private void ChangeAdditionalPrice()
		{
			var navigator = this.GetViewNavigator();
			var state = navigator.ViewState;

			var content = new InputControl(state.Order.AdditionalPrice.ToString(), false);
			this.OpenDialog("S_Config_KioskServiceTypes_AdditionalPrice", content,
				delegate
				{
					var newValueString = (content.TypedText ?? "").Trim();
					decimal newValue;
					if (!decimal.TryParse(newValueString, out newValue))
					{
						// -1 marks a parse failure, so the check below rejects it the same way as
						// a negative entry.
						newValue = -1;
					}

					if (newValue >= 0 && newValue != state.Order.AdditionalPrice)
					{
						state.Order.AdditionalPrice = newValue;
						var task = new SimpleViewTask(ViewStepPosition.Front, new UpdateOrderProductPricesViewStep());
						navigator.StartTask(task);
					}
				});
		}

		/// <summary>
		/// Shared by SaveForLater (false) and PrintNow (true). ProcessOrderAtEnd and
		/// IsSavingForLater are always set as opposites. The end-user phone and room number are
		/// cleared on every call.
		/// </summary>
		private void ConfirmView(bool processOrderAtEnd)
		{
			ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();
			bool askForUserName = false;

			navigator.ViewState.Order.EndUserPhone = string.Empty;
			navigator.ViewState.Order.EndUserRoomNumber = string.Empty;

			navigator.ViewState.ProcessOrderAtEnd = processOrderAtEnd;
			navigator.ViewState.IsSavingForLater = !processOrderAtEnd;
			if (string.IsNullOrEmpty(navigator.ViewState.Order.EndUserName))
			{
				askForUserName = true;
			}

			// With no end-user name, the next view is reached only from the dialog callback, after
			// the typed text has been stored as the name. Otherwise it is reached at once.
			if (askForUserName)
			{
				var content = new InputControl(string.Empty, false);
				this.OpenDialog("S_Views_OrderSummary_ProjectName", content, (() =>
					{
						navigator.ViewState.Order.EndUserName = content.TypedText;
						navigator.ActivateNextView();
					}));
			}
			else
			{
				navigator.ActivateNextView();
			}
		}

		/// <summary>
		/// The OrderLineRef is not used here. After confirmation, clearing ArchiveType to 0 removes
		/// the archive line, and CompleteOrderViewTask rebuilds the flow from a cleared history.
		/// </summary>
		private void DeleteArchiveType(OrderLineRef orderLineRef)
		{
			ViewUtils.ShowConfirmation(this, "S_Views_OrderSummary_DeleteOrderLineConfirmation", () =>
			{
				var navigator = this.GetViewNavigator();
				OrderViewState state = navigator.ViewState;

				state.ArchiveType = 0;
				navigator.ClearHistory();

				navigator.StartTask(new CompleteOrderViewTask(), false);
			});
		}

		/// <summary>
		/// After confirmation, it stores the line's product, paper type and Guid in the state, then
		/// asks the state for the current order line, deletes it, commits the unit of work and
		/// restarts CompleteOrderViewTask.
		/// </summary>
		private void DeleteOrderLine(OrderLineRef orderLineRef)
		{
			ViewUtils.ShowConfirmation(this, "S_Views_OrderSummary_DeleteOrderLineConfirmation", () =>
			{
				var navigator = this.GetViewNavigator();
				OrderViewState state = navigator.ViewState;

				Product sessionProduct = orderLineRef.Product;

				state.Product = sessionProduct;
				state.FilterByProduct = sessionProduct;
				state.FilterByPaperType = orderLineRef.PaperType;
				state.CurrentOrderLineGuid = orderLineRef.CurrentOrderLineGuid;
				state.ShowPromotionalCodes = false;

				// For products that are not compositions, every selected photo that matches both
				// the product and the paper type is returned to an unassigned state: no product,
				// undefined paper, not selected, quantity 1.
				if (!sessionProduct.IsComposition)
				{
					foreach (var photoItem in state.PhotoLoader.GetSelectedItems())
					{
						if (photoItem.Product == sessionProduct && photoItem.PaperType == orderLineRef.PaperType)
						{
							photoItem.Product = null;
							photoItem.PaperType = PaperType.Undefined;
							photoItem.Selected = false;
							photoItem.Quantity = 1;
						}
					}
				}

				OrderLine orderLine = state.GetCurrentOrderLine();

				if (orderLine != null)
				{
					orderLine.Delete();
				}
				state.UnitOfWork.CommitChanges();
				navigator.ClearHistory();

				navigator.StartTask(new CompleteOrderViewTask(), false);
			});
		}

		/// <summary>
		/// Used for option lines such as ANTS or email passport delivery. modifyOrder clears the
		/// matching flag on the order, and then the flow restarts from a cleared history.
		/// </summary>
		private void DeleteOrderOption(Action<Order> modifyOrder)
		{
			ViewUtils.ShowConfirmation(this, "S_Views_OrderSummary_DeleteOrderLineConfirmation", () =>
			{
				var navigator = this.GetViewNavigator();
				OrderViewState state = navigator.ViewState;

				modifyOrder(state.Order);
				navigator.ClearHistory();

				navigator.StartTask(new CompleteOrderViewTask(), false);
			});
		}

		/// <summary>
		/// Points the state at this line's product, paper type and Guid, and turns promotional
		/// codes off, before starting EditOrderLineViewTask from a cleared history.
		/// </summary>
		private void EditOrderLine(OrderLineRef orderLineRef)
		{
			var navigator = this.GetViewNavigator();
			OrderViewState state = navigator.ViewState;

			state.Product = orderLineRef.Product;
			state.FilterByProduct = orderLineRef.Product;
			state.FilterByPaperType = orderLineRef.PaperType;
			state.CurrentOrderLineGuid = orderLineRef.CurrentOrderLineGuid;
			state.ShowPromotionalCodes = false;

			navigator.ClearHistory();
			navigator.StartTask(new EditOrderLineViewTask());
		}

		/// <summary>
		/// The checks run in order and the first match wins. An ANTS or email-passport order always
		/// hides the button. The very-home client then shows it before the operator, multi-product,
		/// change-in-summary, Lanrenex and displayCommands checks are reached. For example, a
		/// very-home client with displayCommands false still gets Visible.
		/// </summary>
		private Visibility GetAddToCartVisibility()
		{
			if (DiLandApp.Core.SystemSettings.IsAlviVik)
			{
				return Visibility.Collapsed;
			}

			ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();

			if (navigator == null)
			{
				return Visibility.Collapsed;
			}

			OrderViewState state = navigator.ViewState;
			Order order = state.Order;
			Settings.GetSettings(null);

			if (order.ANTS)
			{
				return Visibility.Collapsed;
			}

			if (order.SendPassportPhotosViaEmail)
			{
				return Visibility.Collapsed;
			}

			if (DiLandApp.Core.SystemSettings.IsVeryHomeClient)
			{
				return Visibility.Visible;
			}

			if (DiLandApp.Core.SystemSettings.UsedByOperator)
			{
				return Visibility.Collapsed;
			}

			if (!DiLandApp.Core.SupportsOrderWithMoreThanOneProduct)
			{
				return Visibility.Collapsed;
			}

			if (!DiLandApp.Core.SystemSettings.CanChangeOrderInOrderSummary)
			{
				return Visibility.Collapsed;
			}

			if (DiLandApp.Core.SystemSettings.IsLanrenex)
			{
				return Visibility.Collapsed;
			}

			if (!displayCommands)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		private Button GetDiLandButton(Product product, PaperType paperType, Guid currentOrderLineGuid, string style, Action<OrderLineRef> action)
		{
			var button = new Button();
			button.Tag = new OrderLineRef(product, paperType, currentOrderLineGuid, action);
			button.Style = (Style)FindResource(style);
			button.VerticalAlignment = VerticalAlignment.Center;
			button.Click += WhenDiLandButtonClick;
			return button;
		}

		/// <summary>
		/// Hidden when there is no navigator or the order is an online passport order. Same rule as
		/// GetSaveForLaterVisibility.
		/// </summary>
		private Visibility GetDryLabAddToCartVisibility()
		{
			ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();

			if (navigator == null)
			{
				return Visibility.Collapsed;
			}

			OrderViewState state = navigator.ViewState;
			Order order = state.Order;

			if (order.OnlinePassport)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		private ValnoRa.DiLand.OrderCreation.LanrenexControls.LanrenexButton GetLanrenexButton(Product product, PaperType paperType, Guid currentOrderLineGuid, string image,
																					Action<OrderLineRef> action)
		{
			var button = new ValnoRa.DiLand.OrderCreation.LanrenexControls.LanrenexButton();
			button.Tag = new OrderLineRef(product, paperType, currentOrderLineGuid, action);
			button.ButtonImage = image;
			button.ButtonHeight = 65;
			button.VerticalAlignment = VerticalAlignment.Center;
			button.Click += WhenLanrenexButtonClick;
			return button;
		}

		private Visibility GetSaveForLaterVisibility()
		{
			ViewNavigator<OrderViewState> navigator = this.GetViewNavigator();

			if (navigator == null)
			{
				return Visibility.Collapsed;
			}

			OrderViewState state = navigator.ViewState;
			Order order = state.Order;

			if (order.OnlinePassport)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}

		/// <summary>
		/// Builds the order summary again and shows the update-promotional-code button if any of
		/// its used output profiles supports promotional codes.
		/// </summary>
		private Visibility GetUpdatePromotionalCodeButtonVisibility()
		{
			var navigator = this.GetViewNavigator();
			var outputProfiles = OrderSummaryHelper.GetOrderSummary(navigator.ViewState, false).GetUsedOutputProfiles();
			if (outputProfiles.Any(x => x.SupportsPromotionalCodes))
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		/// <summary>
		/// Both Edit and Delete buttons of the non-Lanrenex style come here. The Tag must be an
		/// OrderLineRef, or the cast throws.
		/// </summary>
		private void WhenDiLandButtonClick(object sender, RoutedEventArgs e)
		{
			var button = (FrameworkElement)sender;
			var orderLineRef = (OrderLineRef)button.Tag;

			orderLineRef.Action(orderLineRef);
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			// The grid is built once. isLoaded is set only at the end, so if the navigator is
			// still null the early return leaves it false and the next Loaded event tries again.
			if (!isLoaded)
			{
				AddToCartVisibility = GetAddToCartVisibility();
				SaveForLaterVisibility = GetSaveForLaterVisibility();
				DryLabAddToCartButton.Visibility = GetDryLabAddToCartVisibility();

				ChangeAdditionalPriceButton.Visibility = DiLandApp.Core.Settings.CanChangeAdditionalPriceInOrderSummary ? Visibility.Visible : Visibility.Collapsed;

				var navigator = this.GetViewNavigator();

				if (navigator == null)
				{
					return;
				}

				// Event contact sheet products hide all three add and save buttons, whatever the
				// settings earlier in this method chose.
				if (navigator.ViewState.Product is EventContactSheetProduct)
				{
					SaveForLaterVisibility = Visibility.Collapsed;
					AddToCartVisibility = Visibility.Collapsed;
					DryLabAddToCartButton.Visibility = Visibility.Collapsed;
				}

				AccountAndCustomerInformation accountAndCustomerInformation = DiLandApp.Core.AccountAndCustomerInformation;

				if (accountAndCustomerInformation != null)
				{
					TermsAndAgreementsConditionsPanel.Visibility = Visibility.Visible;

					// The terms panel is shown whenever account information exists. Each
					// read-conditions sub-panel is then collapsed when its URL is empty. This
					// matches the checks in Confirm.
					if (StringUtils.IsNullOrEmpty(accountAndCustomerInformation.AccountTermsAndAgreementsUrl))
					{
						ReadTermsAndAgreementsConditionsPanel.Visibility = Visibility.Collapsed;
					}

					if (StringUtils.IsNullOrEmpty(accountAndCustomerInformation.AccountDataSafetyUrl))
					{
						ReadDataSafetyConditionsPanel.Visibility = Visibility.Collapsed;
					}
				}

				OrderSummaryResult osr = OrderSummaryHelper.GetOrderSummary(navigator.ViewState, false);

				bool displayFixFee = false;
				bool displayDiscount = false;
				bool displayPrice = false;
				bool displayShippingCost = false;

				// The cast needs MetroButtonIconHeight to be a double resource. For example, an
				// icon height of 48 gives max(75, 68) = 75, and 64 gives 84.
				maxRowHeight = Math.Max(75, (double)FindResource("MetroButtonIconHeight") + 20);

				// Extra rows keep a short order from leaving the grid half empty. A view shorter
				// than 1000 gets 3 instead of 5.
				var extraRowCount = 5;
                if (this.ActualHeight < 1000)
                {
                    extraRowCount = 3;
                }

				// Adds one more row than the larger of line count and extra rows, because line
				// content starts at row 1. For example, 2 lines at a height of 900 give max(2, 3)
				// + 1 = 4 rows (0 to 3), and 7 lines give 8 rows, each with a bottom border across
				// all columns.
				for (int i = 0; i < Math.Max(osr.Lines.Count, extraRowCount) + 1; i++)
				{
					OrderSummaryGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(maxRowHeight)});

					// Add a bottom border for each row
					var border = new Border
					{
						BorderThickness = new Thickness(0, 0, 0, 1),
						SnapsToDevicePixels = true,
						BorderBrush = (Brush)FindResource("ViewForegroundBrush"),
						Margin = new Thickness(0, 1, 0, 1)
					};
					Grid.SetColumnSpan(border, OrderSummaryGrid.ColumnDefinitions.Count);
					Grid.SetRow(border, i);
					OrderSummaryGrid.Children.Add(border);
				}

				row = 1;

				// Counts lines with a product. Delete buttons on product lines appear only when
				// this count is more than one, so the last product of an order can be edited but
				// not deleted.
				bool hasProducts = osr.Lines.Count(x => x.Product != null) > 1;

				foreach (OrderSummaryResultLine line in osr.Lines)
				{
					string description = line.Description;

					if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && line.Product != null)
					{
						description = line.Product.IxvonoCategory + " " + line.Description;
					}

					AddText(description.Trim(), OrderSummaryGridColumns.Description);
					AddText(line.Quantity.ToString(), OrderSummaryGridColumns.Quantity);
					AddText(line.UnitPrice.ToString("C"), OrderSummaryGridColumns.UnitPrice);
					AddText(line.FixFee.ToString("C"), OrderSummaryGridColumns.FixFee);
					AddText(line.ShippingCost.ToString("C"), OrderSummaryGridColumns.ShippingCost);
					AddText(line.Discount.ToString("C"), OrderSummaryGridColumns.Discount);

					// A column stays visible if any line has a positive value in it. Unit price
					// and price are shown or hidden together, using either value.
					if (line.FixFee > 0) displayFixFee = true;
					if (line.Discount > 0) displayDiscount = true;
					if (line.UnitPrice > 0 || line.Price > 0) displayPrice = true;
					if (line.ShippingCost > 0) displayShippingCost = true;

					AddText(line.Price.ToString("C"), OrderSummaryGridColumns.Price);

					if (displayCommands && DiLandApp.Core.SystemSettings.CanChangeOrderInOrderSummary)
					{
						var buttons = new List<FrameworkElement>();

						if (line.Product != null)
						{
							if (DiLandApp.Core.SystemSettings.IsLanrenex)
							{
								// Lanrenex uses image buttons labelled BackToOriginal and Delete;
								// other systems use styled buttons. Both kinds route through an
								// OrderLineRef to EditOrderLine or DeleteOrderLine.
								buttons.Add(GetLanrenexButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "BackToOriginal", EditOrderLine));

								if (hasProducts)
								{
									buttons.Add(GetLanrenexButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "Delete", DeleteOrderLine));
								}
							}
							else
							{
								buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_EditOrderLineButtonStyle", EditOrderLine));

								if (hasProducts)
								{
									buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_DeleteOrderLineButtonStyle", DeleteOrderLine));
								}
							}
						}
						else if (line.ArchiveType > 0)
						{
							if (DiLandApp.Core.SystemSettings.IsLanrenex)
							{
								buttons.Add(GetLanrenexButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "Delete", DeleteArchiveType));
							}
							else
							{
								buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_DeleteOrderLineButtonStyle", DeleteArchiveType));
							}
						}
						else
						{
							// Option lines are matched by their Type string. Each gets a delete
							// button whose action clears that option's flag on the order. Any
							// other type gets no buttons.
							if (line.Type == "SendPassportPhotosViaEmail")
							{
								buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_DeleteOrderLineButtonStyle",
															r => DeleteOrderOption(order => order.SendPassportPhotosViaEmail = false)));
							}
							else if (line.Type == "ANTS")
							{
								buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_DeleteOrderLineButtonStyle",
															r => DeleteOrderOption(order => order.ANTS = false)));
							}
							else if (line.Type == "UKePassport")
							{
								buttons.Add(GetDiLandButton(line.Product, line.PaperType, line.CurrentOrderLineGuid, "OrderSummaryView_DeleteOrderLineButtonStyle",
															r => DeleteOrderOption(order => order.UKePassport = false)));
							}
						}

						if (buttons.Count > 0)
						{
							AddButtons(buttons);
						}
					}

					row++;
				}

				// Setting a width to 0 hides the column while leaving the column indices used by
				// AddText correct.
				if (!displayFixFee) FixFeeColumn.Width = new GridLength(0);
				if (!displayShippingCost) ShippingCostColumn.Width = new GridLength(0);
				if (!displayDiscount) DiscountColumn.Width = new GridLength(0);
				if (!displayPrice)
				{
					UnitPriceColumn.Width = new GridLength(0);
					PriceColumn.Width = new GridLength(0);
				}

				foreach (string message in osr.Messages)
				{
					MessagesPanel.Children.Add(new TextBlock
					{
						Text = message
					});
				}
				// The total and VAT text appear only for a positive order price. The VAT amount
				// also needs the feature flag and a positive VatAmount, and its label reads VAT or
				// tax depending on the DisplaysVatAs setting.
				if (osr.Price > 0)
				{
					TotalTextBlock.Text = navigator.ViewState.LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader")
						+ " " + osr.Price.ToString("C");
					TotalTextBlock.Visibility = Visibility.Visible;
					var displayVatAmount = DiLandApp.Core.Features.DisplayVatAmountOnOrderSummary && osr.VatAmount > 0;
					if (displayVatAmount)
					{
						var vatOrTaxStringName = DiLandApp.Core.Settings.DisplaysVatAs == DisplaysVatAs.Vat ? "S_Texts_VatAmount" : "S_Texts_TaxAmount";
						VatAmountTextBlock.Text = string.Format("({0}: {1:C})", LocManager.GetString(vatOrTaxStringName), osr.VatAmount);
						VatAmountTextBlock.Visibility = Visibility.Visible;
					}
					else
					{
						VatAmountTextBlock.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					TotalTextBlock.Visibility = Visibility.Collapsed;
				}

				if (displayCommands)
				{
					// A promotional code error message takes precedence: its popup is shown, and
					// the price update error below is then not checked.
					var lannelixPromotionCodeErrorMessage = navigator.ViewState.Order.LannelixPromotionCodeErrorMessage;
					if (!string.IsNullOrEmpty(lannelixPromotionCodeErrorMessage))
					{
						ViewUtils.OpenPopup(this, new WrongPromotionalCodePopup(lannelixPromotionCodeErrorMessage), result => { });
					}
					else
					{
						if (navigator.ViewState.Order.HasErrorInUpdateOrderProductPrices)
						{
							var message = navigator.ViewState.LocManager.GetString("S_Views_OrderSummary_HasErrorInUpdateOrderProductPrices");
							// The price-error popup is shown only once per view state, using the
							// flag, but its text is added to MessagesPanel on every build of the
							// view.
							if (!navigator.ViewState.HasErrorInUpdateOrderProductPricesMessageDisplayed)
							{
								navigator.ViewState.HasErrorInUpdateOrderProductPricesMessageDisplayed = true;
								ViewUtils.ShowMessage(this, message, MessageBoxButton.OK, x => { });
							}
							MessagesPanel.Children.Add(new TextBlock
							{
								Text = message
							});
						}
					}

					UpdatePromotionalCodeButton.Visibility = GetUpdatePromotionalCodeButtonVisibility();
				}
			}
			isLoaded = true;
		}

		/// <summary>
		/// Lanrenex buttons raise Click with EventArgs, hence this separate handler. Its logic is
		/// the same as WhenDiLandButtonClick.
		/// </summary>
		private void WhenLanrenexButtonClick(object sender, EventArgs e)
		{
			var button = (FrameworkElement)sender;
			var orderLineRef = (OrderLineRef)button.Tag;

			orderLineRef.Action(orderLineRef);
		}

		private void WhenPaymentOnNextScreenTimerTick(object sender, EventArgs e)
		{
			if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
			{
				// Toggles between Visible and Hidden, not Collapsed, so the text blinks without
				// changing the layout around it. The check repeats the constructor's LanleDor
				// condition on every tick.
				PaymentOnNextScreenTextBlock.Visibility = PaymentOnNextScreenTextBlock.Visibility == Visibility.Visible
															? Visibility.Hidden
															: Visibility.Visible;
			}
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// Stops the blinking timer when the view leaves the visual tree.
			paymentOnNextScreenTimer.Stop();
		}
	}
}
