namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using ValnoRa.Base.Commanding;
	using ValnoRa.Base.Jobs;
	using static ValnoRa.Base.Lang;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.OrderCreation.Navigation;
	using ValnoRa.DiLand.OrderCreation.Navigation.Views;
	using KeyGesture = System.Windows.Input.KeyGesture;

	public partial class PrintingOrderViewErrorControl : UserControl
	{
		private readonly CommandRegistry registry;

		/// <summary>
		/// The scheduler.
		/// </summary>
		private readonly JobScheduler scheduler = new JobScheduler();

		/// <summary>
		/// Inidica si la operación fue terminada.
		/// </summary>
		private volatile bool done;

		/// <summary>
		/// Initializes a new instance of the <see cref="PrintingOrderViewErrorControl"/> class.
		/// </summary>
		/// <param name="singleMessage">
		/// The single Message.
		/// </param>
		public PrintingOrderViewErrorControl(string singleMessage)
			: this()
		{
			// The commands are registered only by this constructor; the parameterless constructor
			// leaves the registry null and starts no polling.
			this.registry = new CommandRegistry(this);
			this.registry.Register("Retry", this.Retry, (KeyGesture)null);
			this.registry.Register("CancelOrder", this.CancelOrder, (KeyGesture)null);
			this.registry.Register("SkipProducts", this.SkipProducts, (KeyGesture)null);
			this.Unloaded += this.WhenUnloaded;
			// Polls the printers every three seconds on a scheduler job, not on the UI thread, so
			// UI work inside the job must be marshalled through the Dispatcher.
			this.scheduler.ScheduleEvery(
					TimeSpan.FromSeconds(3),
				new RelayJob(this.VerifyAndContinue));

			this.RefreshPrinters();

			// A null or empty message shows the live printer status; otherwise the text is used as
			// a localization key and shown instead.
			if (string.IsNullOrEmpty(singleMessage))
			{
				this.PrintersScreen.Visibility = Visibility.Visible;
				return;
			}

			this.SingleMessageTextBlock.Text = LocManager.GetString(singleMessage);

			this.SingleMessageScreen.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrintingOrderViewErrorControl"/> class.
		/// </summary>
		public PrintingOrderViewErrorControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The cancel order.
		/// </summary>
		private void CancelOrder()
		{
			this.scheduler.Stop();
			ViewUtils.ClosePopup(this, PrintingOrderViewErrorControlResult.CancelOrder);
		}

		/// <summary>
		/// The refresh printers.
		/// </summary>
		private void RefreshPrinters()
		{
			this.PrintersContainer.Child = new PrintersStatusView();
		}

		/// <summary>
		/// The retry.
		/// </summary>
		private void Retry()
		{
			this.scheduler.Stop();
			ViewUtils.ClosePopup(this, PrintingOrderViewErrorControlResult.Retry);
		}

		private void SkipProducts()
		{
			this.scheduler.Stop();
			ViewUtils.ClosePopup(this, PrintingOrderViewErrorControlResult.SkipProducts);
		}


		/// <summary>
		/// The verify and continue.
		/// </summary>
		private void VerifyAndContinue()
		{
			// Queried before Invoke so the printer check does not block the UI thread.
			var issues = DomainHelper.ThereAreIssuesOnPrintingPrinters();
			this.Dispatcher.Invoke(new Action(delegate
			{
				if (issues == false)
				{
					// A tick already queued on the Dispatcher may run after the popup closed; the
					// flag makes it close only once with Retry.
					if (this.done)
					{
						return;
					}

					this.done = true;
					this.scheduler.Stop();
					ViewUtils.ClosePopup(this, PrintingOrderViewErrorControlResult.Retry);
					return;
				}

				// Printers still have issues, so the status view is rebuilt to show their current
				// state.
				this.RefreshPrinters();
			}));
		}

		/// <summary>
		/// The when unloaded.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// Stops polling when the popup leaves the tree, whichever way it was closed.
			this.scheduler.Stop();
		}

	}
}
