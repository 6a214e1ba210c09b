/*
 * Runs the cash-payment confirmation step of a kiosk order after Stripe. On load it gives the
 * order its number and barcode and commits them. When cash payment is enabled and a cash password
 * is set, it shows a description, the total and an image, and waits for the ConfirmOrder or
 * CancelOrder command, each of which runs only after the password is typed correctly. Otherwise it
 * moves on to the pay-later path straight away. Confirming marks the order as paid with payment
 * type "StripeCash" and moves to the next view; pay-later leaves the order pending and starts a
 * task that resets and restarts the kiosk.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library;
using ValnoRa.Base.WindowsApp.Navigation;
using DevExpress.Xpo;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.Base.WindowsApp;
using System.Windows.Controls.Primitives;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.Base.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class StripeCashConfirmationView : OrderViewBase
	{
		#region Construction Logic

		static StripeCashConfirmationView()
		{
			// Makes WPF look up this control's default template by its own type rather than by the
			// base class's type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StripeCashConfirmationView), new FrameworkPropertyMetadata(typeof(StripeCashConfirmationView)));
		}

		public StripeCashConfirmationView()
			: base(null)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Worked out from the current settings on every read; nothing here raises a change
		/// notification.
		/// </summary>
		public Visibility ConfirmAndCancelOrderVisibility
		{
			get
			{
				if (this.ConfirmAndCancelOrderWithPassword)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Collapsed;
				}
			}
		}

		public bool ConfirmAndCancelOrderWithPassword
		{
			get
			{
				// Both must hold: with cash enabled but an empty password the result is false, and
				// OnLoaded skips the password screen and goes to PayLater.
				bool result = DiLandApp.Core.Settings.StripePayWithCash &&
					StringUtils.HasContent(DiLandApp.Core.Settings.StripePayWithCashPassword);
				return result;
			}
		}

		/// <summary>
		/// Filled in by OnLoaded only in password mode; otherwise it keeps its empty-string
		/// default.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty =
			DependencyProperty.Register("Description", typeof(string),
			typeof(StripeCashConfirmationView), new PropertyMetadata(""));

		public string Description
		{
			get
			{
				return (string)GetValue(DescriptionProperty);
			}
			set
			{
				SetValue(DescriptionProperty, value);
			}
		}

		public static readonly DependencyProperty TotalProperty =
			DependencyProperty.Register("Total", typeof(string), typeof(StripeCashConfirmationView),
			new PropertyMetadata(""));

		public string Total
		{
			get
			{
				return (string)GetValue(TotalProperty);
			}
			set
			{
				SetValue(TotalProperty, value);
			}
		}

		#endregion
		
		#region Event Handlers

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template may have no PART_Image; the as-cast then leaves the field null, and
			// OnLoaded checks for that before using it.
			this.backgroundImage = this.GetTemplateChild("PART_Image") as Image;
		}

		private Image backgroundImage;

		#region Load logic

		// - Setup next step logic
		// - Track when the user presses any key
		protected override void OnLoaded()
		{
			base.OnLoaded();

			// The object is serving as the owner for its 
			// command bindings and has to be loaded within the template.
			if (this.ViewNavigator == null) return;

			if (this.ConfirmAndCancelOrderWithPassword)
			{
				// Display a custom view (just one image with no margin). 
				if (this.backgroundImage != null)
				{
					// The bitmap's own Width and Height cap the image size, so it is never
					// stretched past its natural size.
					BitmapSource image = GetImageHelper.GetImage("Jobs", "CopyPhotos.png");

					this.backgroundImage.Source = image;
					this.backgroundImage.MaxWidth = image.Width;
					this.backgroundImage.MaxHeight = image.Height;
				}

				this.Description = this.ViewState.LocManager.GetString("S_Views_ProcessConfirmation_Description");
				OrderSummaryResult summary = OrderSummaryHelper.GetOrderSummary(this.ViewState, false);
				// Combines the localized total-price header with the summary price formatted as
				// currency by the current culture, for example the header followed by "12.50" with
				// a currency symbol.
				this.Total = string.Format("{0} {1}",
					this.ViewState.LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader"),
					summary.Price.ToString("C"));

				// Both branches save the order number and barcode before anything else, so the
				// order is stored with them whether it is later confirmed or left to pay later.
				this.ViewState.Order.GenerateOrderNumberAndInfo();
				this.ViewState.Order.EnsureBarcode();
				this.ViewState.UnitOfWork.CommitChanges();
			}
			else
			{
				this.ViewState.Order.GenerateOrderNumberAndInfo();
				this.ViewState.Order.EnsureBarcode();
				this.ViewState.UnitOfWork.CommitChanges();

				// Without a cash password the operator is never asked, and the order goes straight
				// down the unconfirmed path.
				PayLater();
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();
		}

		#endregion

		#endregion Loaded Event Handler


		#region Command Registration Logic

		/// <summary>
		/// Each view has a chance to register its own set of commands.
		/// </summary>
		protected override void RegisterCommands(CommandRegistry r)
		{
			// Registering a command from RegisterCommands method instead of a constructor, 
			// because at the time construction of the object the ViewState is not set 
			// and we can't reference it from the method (which is passed as a parameter).
			base.RegisterCommands(r);

			// Confirming and cancelling both require the cash password; showing the order details
			// does not.
			r.Register("ConfirmOrder",
				() =>
				{
					this.AcceptUserAndRunAction(ConfirmOrderProcess);
				});

			r.Register("CancelOrder",
				() =>
				{
					this.AcceptUserAndRunAction(CancelOrderProcess);
				});

			r.Register("ShowOrderDetails", ShowOrderDetails);
		}

		/// <summary>
		/// Opens a password dialog and checks the typed text when it completes. Empty text, or text
		/// that does not match the configured cash password, shows the wrong-password message and
		/// does not run the action. The match ignores case with an ordinal comparison, so a
		/// password "Abc" also accepts "abc".
		/// </summary>
		private void AcceptUserAndRunAction(Action action)
		{
			var inputControl = new InputControl(string.Empty, password: true);
			Action onCompleted = () =>
			{
				bool success = false;

				// An empty entry is rejected before the comparison.
				if (string.IsNullOrEmpty(inputControl.TypedText))
				{
					ViewUtils.DisplayMessage(this, "S_Views_ProcessConfirmation_PasswordIsWrong");
					return;
				}

				if (inputControl.TypedText.Equals(DiLandApp.Core.Settings.StripePayWithCashPassword, StringComparison.OrdinalIgnoreCase))
				{
					success = true;
				}
				else
				{
					ViewUtils.DisplayMessage(this, "S_Views_ProcessConfirmation_PasswordIsWrong");
				}

				if (success)
				{
					action();
				}
			};
			ViewUtils.OpenDialog(this, "S_Views_ProcessConfirmation_Password", inputControl, onCompleted);
		}

		/// <summary>
		/// When the flag stays true, the order is cancelled through a CancelOrderViewTask. On an
		/// IXVONO quick lab it goes through PayLater instead.
		/// </summary>
		private void CancelOrderProcess()
		{
			bool goPayLaterProcess = true;

			// On a IXVONO quick lab the order is kept as pay-later rather than cancelled.
			if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
			{
				goPayLaterProcess = false;
			}

			if (goPayLaterProcess)
			{
				this.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled), true, true);
			}
			else
			{
				this.PayLater();
			}
		}

		private void ConfirmOrderProcess()
		{
			this.GoNext(confirmed: true);
		}

		/// <summary>
		/// The unit of work is committed before navigating, so the payment fields are saved before
		/// the view is left. The confirmed path sets PaidByCreditCard on both the view state and
		/// the order. The other path sets the order to Pending, clears ProcessOrderAtEnd and
		/// restarts the kiosk.
		/// </summary>
		private void GoNext(bool confirmed)
		{
			if (confirmed)
			{
				this.ViewState.PaidByCreditCard = true;
				this.ViewState.Order.PaidByCreditCard = true;
				this.ViewState.Order.PaymentType = "StripeCash";
				this.ViewState.UnitOfWork.CommitChanges();

				this.ViewNavigator.ActivateNextView();
			}
			else
			{
				this.ViewState.PaidByCreditCard = false;
				this.ViewState.Order.Status = OrderStatus.Pending;
				this.ViewState.Order.PaidByCreditCard = false;
				this.ViewState.ProcessOrderAtEnd = false;
				this.ViewState.UnitOfWork.CommitChanges();

				this.ViewNavigator.StartTask(
					new ResetAndRestartKioskOrderViewTask("S_Views_ProcessConfirmation_Description"),
					true, true
				);
			}
		}

		private void PayLater()
		{
			this.GoNext(confirmed: false);
		}

		/// <summary>
		/// Shows the order summary without its own commands inside a dialog; closing it either way
		/// hands focus back to this view.
		/// </summary>
		private void ShowOrderDetails()
		{
			var summaryView = new OrderSummaryView(displayCommands: false)
			{
				Margin = new Thickness(30)
			};

			ViewUtils.OpenDialog(
				this,
				"S_Views_ProcessConfirmation_OrderDetailsTitle",
				new Border()
				{
					Child = summaryView,
				},
				onConfirm: () =>
				{
					this.Focus();
				},
				onCancel: () =>
				{
					this.Focus();
				}
			);
		}
		#endregion 

	}
}
