/*
 * Shows one step of an order workflow: a frame with a header, a title, an optional bar of
 * navigation buttons and a container that holds the content the step supplies. Each button names
 * its command in CommandParameter, and clicks pass that name to ViewUtils.ExecuteCommand. The
 * names used ("ActivatePreviousView", "CancelOrder", "ActivateNextView") match the public methods
 * below. The printer list is filled once at construction and then refreshed every five seconds,
 * with the timer running only between Loaded and Unloaded.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;

	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.SL.Compatibility;
	using ValnoRa.Base.SL.SilverlightApp.Navigation;
	using WindowsUtils = global::ValnoRa.Base.WindowsUtils;
	using ValnoRa.DiLand.SL.ServerInterface;
	using ValnoRa.DiLand.SL.SilverlightApp.Domain;
	using ValnoRa.DiLand.SL.SilverlightApp.ProcessView;

	public partial class OrderView : UserControl
	{
		/// <summary>
		/// Set only by the step constructor; the navigation methods below read it to find the
		/// ConfirmView and CancelView hooks.
		/// </summary>
		private readonly FrameworkElement orderContent;
		private readonly DispatcherTimer printersTimer = new DispatcherTimer();

		public OrderView()
		{
			this.InitializeComponent();

			this.printersTimer.Tick += this.printersTimer_Tick;
			this.printersTimer.Interval = TimeSpan.FromSeconds(5);

			this.Loaded += this.WhenLoaded;
			this.Unloaded += this.WhenUnloaded;

			// Fills the printer list right away, so it is not empty for the five seconds before
			// the first tick.
			this.UpdatePrinters();
		}

		public OrderView(OrderViewStep viewStep)
			: this()
		{
			if (viewStep.DisplayButtonBar)
			{
				var buttonsPanel = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
				this.TitleTextBlock.Text = LocManager.GetString(viewStep.Title);
				// The buttons are added as previous, cancel, next. The previous and next buttons
				// also need the navigator to allow the move.
				if (!viewStep.ForceHideActivatePreviousViewButton && viewStep.ViewNavigator.CanActivatePreviousView()) { buttonsPanel.Children.Add(new Button { Content = LocManager.GetString("S_Buttons_ActivatePreviousView"), CommandParameter = "ActivatePreviousView" }); }
				if (!viewStep.ForceHideCancelOrderButton) { buttonsPanel.Children.Add(new Button { Content = LocManager.GetString("S_Buttons_CancelOrder"), CommandParameter = "CancelOrder" }); }
				if (!viewStep.ForceHideActivateNextViewButton && viewStep.ViewNavigator.CanActivateNextView()) { buttonsPanel.Children.Add(new Button { Content = LocManager.GetString("S_Buttons_ActivateNextView"), CommandParameter = "ActivateNextView" }); }
				this.BottomArea.Children.Add(buttonsPanel);
				// The panel gets a negative half margin and each button a positive half margin.
				// Neighbouring buttons end up one full margin apart.
				buttonsPanel.Margin = (Thickness)this.FindResource("NegativeHalfMargin");
				Thickness buttonMargin = (Thickness)this.FindResource("HalfMargin");
				foreach (var button in buttonsPanel.Children.OfType<Button>()) { button.Margin = buttonMargin; }
			}

			this.HeaderArea.Visibility = viewStep.DisplayHeaderBar ? Visibility.Visible : Visibility.Collapsed;

			this.orderContent = viewStep.GetOrderContent();
			this.ContainerArea.Children.Add(this.orderContent);

			// Runs last so the buttons created above are among those it scans.
			this.RegisterButtonCommands();
		}

		public void ActivateNextView()
		{
			// If possible call "ConfirmView" on current view and continue if result is true.

			var goToNextView = true;

			// Takes the first public method named ConfirmView, whatever its signature. It is
			// called with no arguments and its result is cast to bool, so it must be parameterless
			// and return bool. If the content has no such method, navigation goes ahead.
			var confirmViewMethod = this.orderContent.GetType().GetMethods().FirstOrDefault(x => x.Name.Equals("ConfirmView"));
			if (confirmViewMethod != null) { goToNextView = (bool)confirmViewMethod.Invoke(this.orderContent, null); }
			if (goToNextView == false) { return; }

			var navigator = this.GetNavigator();
			navigator.ActivateNextView();
		}

		public void ActivatePreviousView()
		{
			// If possible call "CancelView" on current view and continue if result is true.

			var goToPreviousView = true;

			// Same hook as ConfirmView, but named CancelView; a false result keeps the current
			// view.
			var cancelViewMethod = this.orderContent.GetType().GetMethods().FirstOrDefault(x => x.Name.Equals("CancelView"));
			if (cancelViewMethod != null) { goToPreviousView = (bool)cancelViewMethod.Invoke(this.orderContent, null); }
			if (goToPreviousView == false) { return; }

			var navigator = this.GetNavigator();
			navigator.ActivatePreviousView();
		}

		public void CancelOrder()
		{
			var navigator = this.GetNavigator();
			var orderViewState = navigator.ViewState;
			// Restarting with a new order is offered only when the core is launched and the
			// software is activated; otherwise the application quits.
			if (DiLandApp.Core.IsLauched && orderViewState.IsSoftwareActivated)
			{
				var msg = LocManager.GetString("S_Messages_CancelOrder");
				// With zero photos the short-circuit skips the prompt. With any photos, only OK
				// starts the new order.
				if ((orderViewState.Photos.Count == 0) || (MessageBox.Show(msg, string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK))
				{
					navigator.StartTask(new NewOrderViewTask());
				}
			}
			else
			{
				DiLandApp.Core.QuitApplication();
			}
		}

		public void ChangeSettings()
		{
			var settingsView = new SettingsProcessView();
			ViewUtils.RemoveAllAdorners(this);
			ViewUtils.OpenDialog(this, "photobook+", settingsView, () => { });
		}

		public void NewOrder()
		{
			// Behaves exactly like CancelOrder, including the confirmation prompt and the quit
			// path.
			this.CancelOrder();
		}

		public void OpenOrders()
		{
			var ordersView = new OrdersProcessView(this);
			var title = LocManager.GetString("S_Views_Orders_Title");
			ViewUtils.RemoveAllAdorners(this);
			ViewUtils.OpenDialog(this, title, ordersView, () => { });
		}

		private void printersTimer_Tick(object sender, EventArgs e)
		{
			this.UpdatePrinters();
		}

		private void RegisterButtonCommands()
		{
			// Buttons whose CommandParameter is not a string, or is null or empty, get no handler.
			foreach (var button in WindowsUtils.GetVisualChildren<Button>(this))
			{
				var command = button.CommandParameter as string;
				if (string.IsNullOrEmpty(command) == false)
				{
					button.Click += (sender, e) =>
					{
						var senderAsDependencyObject = (DependencyObject)sender;
						ViewUtils.ExecuteCommand(senderAsDependencyObject, command);
					};
				}
			}
		}

		private void UpdatePrinters()
		{
			// The printers are fetched on a background task. The continuation runs on the caller's
			// synchronization context, so the ItemsSource is set on the UI thread. An exception
			// from the fetch shows up again when Result is read in the continuation.
			Task.Factory.StartNew<List<Printer>>(() => DiLandApp.Core.GetCachedPrinters())
				.ContinueWith(parent =>
					{
						this.PrintersControl.ItemsSource = parent.Result;
					}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			this.printersTimer.Start();
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			this.printersTimer.Stop();
		}
	}
}
