/*
 * Handles orders still waiting for transfer. The user can upload them, move them to a chosen
 * folder, or put them off until next time. Upload and move run the jobs of every output profile in
 * job windows. Afterwards the view moves to the next step only when no pending transfer orders
 * remain.
 */
using System;
using System.Windows;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Utils;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class TransferHomeOrdersView : OrderViewBase, IConfirmable
	{
		static TransferHomeOrdersView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TransferHomeOrdersView), new FrameworkPropertyMetadata(typeof(TransferHomeOrdersView)));
		}

		public TransferHomeOrdersView()
			: base(null)
		{
		}

		public bool Confirm()
		{
			// Nothing is checked; confirmation always goes ahead.
			return true;
		}

		/// <summary>
		/// The empty override replaces the base class's focus handling with none.
		/// </summary>
		public override void OnFocused()
		{
		}

		protected override void RegisterCommands(ValnoRa.Base.Commanding.CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("UploadOrders", this.UploadOrders);
			r.Register("MoveOrders", this.MoveOrders);
			r.Register("SendNextTime", this.SendNextTime);
		}

		private void MoveOrders()
		{
			var directory = DialogUtils.SelectDirectory("MoveOrders");
			if (directory != null)
			{
				using (var session = new DevExpress.Xpo.Session())
				{
					foreach (var outputProfile in DomainHelper.GetOutputProfiles(session))
					{
						var moveOrdersJob = outputProfile.GetMoveOrdersJob(directory.FullName);
						// Profiles that return no move job are skipped.
						if (moveOrdersJob != null)
						{
							ExecuteJobWindow.ExecuteJobEx(this, moveOrdersJob, true);
						}
					}
				}

				if (!DomainHelper.ThereArePendingTrasferOrders(new DevExpress.Xpo.Session()))
				{
					ViewNavigator.ActivateNextView();
				}
			}
		}

		private void SendNextTime()
		{
			ViewUtils.ShowConfirmation(this, "S_Views_TransferHomeOrders_SendNextTime_Message", () => ViewNavigator.ActivateNextView());
		}

		private void UploadOrders()
		{
			try
			{
				Exception exception = null;

				using (var session = new DevExpress.Xpo.Session())
				{
					foreach (var outputProfile in DomainHelper.GetOutputProfiles(session))
					{
						foreach (var uploadOrdersJob in outputProfile.GetUploadOrdersJobs(TimeSpan.Zero))
						{
							var jobExecution = ExecuteJobWindow.ExecuteJobEx(this, uploadOrdersJob, false);
							if (jobExecution != null)
							{
								// This keeps the first error from any job run so far. It is not
								// reset between profiles, so once set it is shown after that
								// profile and after each later one.
								exception = exception ?? jobExecution.ThrownException;
							}
						}

						if (exception != null)
						{
							DialogUtils.ShowException(this, exception);
						}
					}
				}
			}
			finally
			{
				// Runs even when a job throws, so the view still advances if every pending order
				// has been transferred.
				if (!DomainHelper.ThereArePendingTrasferOrders(new DevExpress.Xpo.Session()))
				{
					ViewNavigator.ActivateNextView();
				}
			}
		}
	}
}
