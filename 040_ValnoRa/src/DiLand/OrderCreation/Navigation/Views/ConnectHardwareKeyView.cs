/*
 * Waits for a hardware key by polling once per second from construction, and advances to the next
 * view as soon as the key is detected. Confirm returns false in both branches. When canContinue is
 * set, it shows a warning confirmation whose accept action advances the view; otherwise it only
 * returns false. Unloading the view stops the polling.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	using ValnoRa.Base.Commanding;
	using ValnoRa.Base.ComponentModel;
	using ValnoRa.Base.Jobs;
	using ValnoRa.DiLand.WindowsApp.Utils;
	using System;
	using System.Windows;

	public class ConnectHardwareKeyView : OrderViewBase, IConfirmable
	{
		private readonly bool canContinue;

		static ConnectHardwareKeyView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectHardwareKeyView),
				new FrameworkPropertyMetadata(typeof(ConnectHardwareKeyView)));
		}

		readonly JobScheduler scheduler = new JobScheduler();

		public ConnectHardwareKeyView(bool canContinue)
			: base(null)
		{
			this.canContinue = canContinue;

			this.scheduler.ScheduleEvery(TimeSpan.FromSeconds(1), new RelayJob(this.VerifyIfHardwareKeyIsConnected));
		}

		public bool Confirm()
		{
			bool confirmed;
			if (this.canContinue)
			{
				var confirmationText = ViewState.LocManager.GetString("S_Views_ConnectHardwareKey_WarningStyleActivation");
				Action confirmed2 = delegate { ViewNavigator.ActivateNextView(); };
				ViewUtils.ShowConfirmation(this, confirmationText, confirmed2);
				confirmed = false;
			}
			else { confirmed = false;} 
			return confirmed;
		}

		protected override void OnUnloaded()
		{
			this.scheduler.Stop();

			base.OnUnloaded();
		}

		private void VerifyIfHardwareKeyIsConnected()
		{
			if (HardwareKeyUtils.IsHardwareKeyConnected())
				this.Dispatcher.Invoke(new Action(() =>
				{
					this.scheduler.Stop();
					this.ViewNavigator.ActivateNextView();
				}));
		}
	}
}
