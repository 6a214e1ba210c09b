/*
 * Takes a card payment through a separate Stripe terminal process, exchanging small XML messages
 * with it over a named pipe. On load the order is saved with its number and barcode. The process
 * and pipe are then started, and an Init message carries the key, currency, amount in minor units,
 * reader id and receipt email. A scheduler then sends "Get" every second, or "Exit" once shutdown
 * has begun. Replies come in through the pipe's read event to OnDataEvent: a captured payment
 * confirms the order, a payment error offers a retry or a fallback, and other errors are shown.
 * Every way out goes through GoNext, which runs once. It closes the terminal off the UI thread
 * through WaitAndCloseStripeTerminal, which waits on a shared reset event for the payment to
 * finish before the next step runs on the dispatcher.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Logging;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library;
using ValnoRa.Base.WindowsApp.Navigation;
using DevExpress.Xpo;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using System.IO.IsolatedStorage;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.Base.WindowsApp;
using System.Windows.Controls.Primitives;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Controls;
using System.Threading;
using ValnoRa.Base.Helpers;
using System.Xml.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	/// <summary>
	/// Besides the pipe and process fields, the view keeps a "gone" flag so only one outcome is
	/// acted on, and a "cancelled" flag that silences later terminal events.
	/// </summary>
	public class StripeTerminalProcessConfirmationView : OrderViewBase, ICancellable
	{
		#region Construction Logic

		static StripeTerminalProcessConfirmationView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StripeTerminalProcessConfirmationView), new FrameworkPropertyMetadata(typeof(StripeTerminalProcessConfirmationView)));
		}

		public StripeTerminalProcessConfirmationView()
			: base(null)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// This and PayWithCashVisibility are opposites: the cancel button shows only when cash
		/// payment is disabled, and the pay-with-cash button only when it is enabled.
		/// </summary>
		public Visibility CancelOrderVisibility
		{
			get
			{
				if (DiLandApp.Core.Settings.StripePayWithCash)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility PayWithCashVisibility
		{
			get
			{
				if (DiLandApp.Core.Settings.StripePayWithCash)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public static readonly DependencyProperty TotalProperty =
			DependencyProperty.Register("Total", typeof(string), typeof(StripeTerminalProcessConfirmationView),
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

		/// <summary>
		/// Passing null shuts down the terminal without any follow-up step; the cancel request is
		/// always reported as handled.
		/// </summary>
		public bool Cancel()
		{
			this.WaitAndCloseStripeTerminal(null);

			return true;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}

		#region Load logic

		// - Setup next step logic
		// - Track when the user presses any key
		protected override void OnLoaded()
		{
			base.OnLoaded();

			// The object is serving as the owner for its 
			// command bindings and has to be loaded within the template.
			if (this.ViewNavigator == null) return;

			// The order is saved with its number and barcode before the terminal is started.
			this.ViewState.Order.GenerateOrderNumberAndInfo();
			this.ViewState.Order.EnsureBarcode();
			this.ViewState.UnitOfWork.CommitChanges();

			this.StartStripeTerminalProcess();

			// The status poll starts after the Init message has been sent, so "Get" requests
			// follow initialisation.
			this.scheduler.ScheduleEvery(
				TimeSpan.FromSeconds(1),
				new RelayJob(this.CheckStripeTerminalStatus)
			);

			var summary = OrderSummaryHelper.GetOrderSummary(this.ViewState, false);
			this.Total = string.Format("{0} {1}",
				this.ViewState.LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader"),
				summary.Price.ToString("C"));
		}

		protected override void OnUnloaded()
		{
			// Polling stops before the terminal is closed, so CheckStripeTerminalStatus does not
			// keep writing to a pipe that is shutting down.
			this.scheduler.Stop();

			// Make sure the pipe is closed
			this.CloseStripeTerminalAndWait();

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

			r.Register("ShowOrderDetails", ShowOrderDetails);

			r.Register("PayLater", PayLater);
		}

		private void CancelOrderProcess()
		{
			this.GoNext(confirmed: false);
		}

		private readonly JobScheduler scheduler = new JobScheduler();

		/// <summary>
		/// Each tick sends &lt;Data&gt;Get&lt;/Data&gt;, or &lt;Data&gt;Exit&lt;/Data&gt; once
		/// exitFlag is set, but only while a process exists and the pipe is connected. After
		/// sending Exit the tick closes the terminal. Later ticks then find the process null and
		/// send nothing.
		/// </summary>
		private void CheckStripeTerminalStatus()
		{
			var cmd = "Get";
			if (this.exitFlag)
			{
				cmd = "Exit";
			}
			var request = new XElement("Data", cmd);
			var s = request.ToString(SaveOptions.DisableFormatting);

			Logger.Info("Write", LogParams.Add("String", s));

			if (this.process != null && this.clientPipe != null && this.clientPipe.IsConnected)
			{
				this.clientPipe.SendData(s);
			}

			if (this.exitFlag)
			{
				this.CloseStripeTerminalAndWait();
			}
		}

		/// <summary>
		/// Setting exitFlag first switches the poll to Exit and makes a late payment error count as
		/// a cancel. The process gets up to 5000 ms to exit before it is killed. Nulling it means
		/// repeated calls only stop the pipe again.
		/// </summary>
		private void CloseStripeTerminalAndWait()
		{
			this.exitFlag = true;

			if (this.process != null)
			{
				if (!this.process.WaitForExit(5000))
				{
					this.process.Kill();
				}
				this.process = null;
			}

			if (this.clientPipe != null)
			{
				this.clientPipe.Stop();
			}
		}

		private void ConfirmOrderProcess()
		{
			this.GoNext(confirmed: true);
		}

		/// <summary>
		/// Set only on the plain cancel path; once true, PresentCard events no longer change the
		/// screen and payment errors no longer open a dialog.
		/// </summary>
		private bool cancelled = false;

		/// <summary>
		/// "gone" is never cleared here, so only the first call has any effect. A PaymentCaptured
		/// event arriving after pay-later, or a second cancel, is ignored.
		/// </summary>
		private void GoNext(bool confirmed)
		{
			if (this.gone)
			{
				return;
			}
			this.gone = true;

			if (confirmed)
			{
				this.ViewState.PaidByCreditCard = true;
				this.ViewState.Order.PaidByCreditCard = true;
				// Payment fields are committed before the terminal closes; the next view is
				// activated only after the shutdown in WaitAndCloseStripeTerminal has finished.
				this.ViewState.Order.PaymentType = "CreditCard";
				this.ViewState.UnitOfWork.CommitChanges();

				this.WaitAndCloseStripeTerminal(this.ViewNavigator.ActivateNextView);
			}
			else
			{
				// With cash payment and a cash password, a declined card leads to the cash
				// confirmation path instead of ending the order: a ProcessConfirmationViewStep
				// task is inserted and activated once the terminal has closed.
				if (DiLandApp.Core.Settings.StripePayWithCash &&
					StringUtils.HasContent(DiLandApp.Core.Settings.StripePayWithCashPassword))
				{
					this.WaitAndCloseStripeTerminal(continueWithCashPayment);

					void continueWithCashPayment()
					{
						// Change PaymentType to StripeCash to remember this transaction
						this.ViewState.StripePaymentType = StripePaymentType.Cash;

						this.ViewNavigator.InsertTask(new SimpleViewTask(
							new ProcessConfirmationViewStep()
						));
						this.ViewNavigator.ActivateNextView();
					}
				}
				else
				{
					// Without a cash password, the order is left pending, marked not to be
					// processed at the end and committed. The kiosk then restarts after the
					// terminal closes. If cash is enabled, the payment type is still recorded as
					// Cash.
					this.cancelled = true;
					if (DiLandApp.Core.Settings.StripePayWithCash)
					{
						// Change PaymentType to StripeCash to remember this transaction
						this.ViewState.StripePaymentType = StripePaymentType.Cash;
					}

					this.ViewState.PaidByCreditCard = false;
					this.ViewState.Order.Status = OrderStatus.Pending;
					this.ViewState.Order.PaidByCreditCard = false;
					this.ViewState.ProcessOrderAtEnd = false;
					this.ViewState.UnitOfWork.CommitChanges();

					this.WaitAndCloseStripeTerminal(
						restartKiosk
					);

					void restartKiosk()
					{
						this.ViewNavigator.StartTask(
							new ResetAndRestartKioskOrderViewTask("S_Views_ProcessConfirmation_Description"),
							true, true);
					}
				}
			}
		}

		/// <summary>
		/// The root element's text gives the message kind. For example, &lt;Data
		/// Name="PaymentCaptured"&gt;Event&lt;/Data&gt; is an event named by its Name attribute,
		/// while errors carry Message and, for PaymentError, Code attributes. All UI work is done
		/// through Dispatcher.Invoke.
		/// </summary>
		private void OnDataEvent(string resultString)
		{
			Logger.Info("Read", LogParams.Add("String", resultString));

			var xElement = XElement.Parse(resultString);
			switch (xElement.Value)
			{
				case "Event":
					var eventName = xElement.Attribute("Name").Value;
					switch (eventName)
					{
						case "PaymentCaptured":
							// The event is set before confirming, so the
							// WaitAndCloseStripeTerminal started by GoNext returns at once instead
							// of waiting out its 5-second timeout.
							this.stripeTerminalPaymentFinished.Set();

							this.Dispatcher.Invoke(new Action(() => this.ConfirmOrderProcess()));
							break;
						case "DiscoveringReaders":
						case "ConnectingToReader":
						case "ReaderConnected":
						case "ProcessingPayment":
						case "PaymentProcessed":
							break;
						case "PresentCard":
							// Swaps the waiting-for-connection text for the present-card message,
							// unless the order has already been cancelled.
							if (!this.cancelled)
							{
								this.Dispatcher.Invoke(new Action(() => {
									((TextBlock)this.GetTemplateChild("PART_WaitForConnectionTextBlock")).Visibility = Visibility.Collapsed;
									((TextBlock)this.GetTemplateChild("PART_MessageTextBlock")).Visibility = Visibility.Visible;

									ViewUtils.ShowMessage(this, "S_Views_SumUpProcessConfirmation_Message");
								}));
							}
							break;
					}
					break;
				case "PaymentError":
					var paymentErrorMessage = xElement.Attribute("Message").Value;
					var paymentErrorCode = xElement.Attribute("Code").Value;
					OnPaymentFailed(paymentErrorMessage, paymentErrorCode);
					break;
				case "Error":
				case "CommandError":
					{
						string errorMessage = xElement.Attribute("Message").Value;
						this.Dispatcher.Invoke(new Action(() =>
							ViewUtils.ShowMessage(this, errorMessage)
						));
						break;
					}
				case "OK":
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Reset on every start of the terminal, set when a payment is captured or fails, and
		/// waited on for at most 5 seconds while shutting down.
		/// </summary>
		private readonly ManualResetEvent stripeTerminalPaymentFinished = new ManualResetEvent(initialState: false);

		/// <summary>
		/// The event is set first because a user cancelling on the reader also arrives as a payment
		/// error. If shutdown had already begun, the error just cancels the order. Otherwise the
		/// localized text for the Stripe error code is shown, falling back to Stripe's own message,
		/// with a try-again line in front. Yes restarts the terminal; No shows the operator
		/// warning, prints the order summary receipt and cancels the order.
		/// </summary>
		private void OnPaymentFailed(string stripeErrorMessage, string stripeErrorCode)
		{
			// Should consider that a payment failure happens when a user cancels a payment
			this.stripeTerminalPaymentFinished.Set();

			if (this.cancelled)
			{
				return;
			}

			this.Dispatcher.Invoke(new Action(
				() =>
				{
					if (this.exitFlag)
					{
						this.CancelOrderProcess();
						return;
					}

					var locManager = this.ViewNavigator.ViewState.LocManager;

					// Try to translate the error message based on the Stripe error code
					string errorText = locManager.GetString(
						StripeHelper.GetTranslationKeyFromErrorCode(stripeErrorCode)
					);

					// If no translation can be provided, set the original Stripe error text
					if (StringUtils.IsNullOrEmpty(errorText))
					{
						errorText = stripeErrorMessage;
					}

					// Append a "please try again" message to any of these errors
					string errorMessage = string.Format(
						"{0}\n\n{1}",
						locManager.GetString("S_Views_SumUpProcessConfirmation_TryAgain"),
						errorText
					);

					ViewUtils.ShowMessage(this, errorMessage,
						MessageBoxButton.YesNo, (object result) =>
						{
							if ((MessageBoxResult)result == MessageBoxResult.Yes)
							{
								// The restart works because CloseStripeTerminalAndWait nulls the
								// process, which lets StartStripeTerminalProcess past its guard;
								// it also clears exitFlag and resets the event.
								this.WaitAndCloseStripeTerminal(this.StartStripeTerminalProcess);
							}
							else
							{
								// We should print out this failed order receipt as well
								string warningMessage = DiLandApp.Core.Settings.StripeTerminalPaymentErrorMessage;

								// If admin didn't provide a custom error, we should display the default one.
								warningMessage = StringUtils.OrDefault(warningMessage,
									ValnoRa.Base.Lang.LocManager.GetString("S_Views_SumUpProcessConfirmation_Operator")
								);

								// We tell the customer to talk with the operators.
								DialogUtils.ShowWarning(this, warningMessage);

								// Print out summary.
								var R_Order = this.ViewState.Order;
								DiLandApp.Core.PrintOrderSummaryReceipt(R_Order);

								// Resume the cancel order process.
								this.CancelOrderProcess();
							}
						});
				}
			));
		}

		/// <summary>
		/// Asks for confirmation first; only a confirmed answer takes the unconfirmed path of
		/// GoNext.
		/// </summary>
		private void PayLater()
		{
			ViewUtils.ShowConfirmation(this, "S_Config_OrderConfirmationMode_ByCreditCard_PayLater", () =>
			{
				this.GoNext(confirmed: false);
			});
		}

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
					this.Focus();	// Back to this screen.
				},
				onCancel: () =>
				{
					this.Focus();	// Back to this screen.
				}
			);
		}
		#endregion

		#region StripeSDK communication tools

		private ClientPipe clientPipe = null;
		private Process process = null;
		/// <summary>
		/// Set by CloseStripeTerminalAndWait and cleared by StartStripeTerminalProcess.
		/// </summary>
		private bool exitFlag = false;

		private bool gone = false;

		/// <summary>
		/// Does nothing while a process is already running. The charged amount is
		/// OriginalOrderPrice when it is above zero, otherwise the summary price.
		/// </summary>
		private void StartStripeTerminalProcess()
		{
			if (this.process != null)
			{
				return;
			}

			this.exitFlag = false;
			this.stripeTerminalPaymentFinished.Reset();

			var summary = OrderSummaryHelper.GetOrderSummary(this.ViewNavigator.ViewState, false);

			Settings.GetSettings(null);
			decimal originalOrderPrice = this.ViewNavigator.ViewState.Order.OriginalOrderPrice;
			decimal amount = summary.Price;
			if (originalOrderPrice > 0)
			{
				amount = originalOrderPrice;
			}

			// Start the SDK process but don't wait till its termination
			var terminalParams = new StripeHelper.StripeProcessParams();
			this.process = StripeHelper.CreateStripeTerminalProcess(terminalParams);
			// Start a named pipe
			this.clientPipe = new ClientPipe(".", "StripeTerminalPaymentPipe");
			clientPipe.ReadDataEvent += this.WhenClientPipeReadDataEvent;
			this.clientPipe.Start();

			if (this.process != null && this.clientPipe != null && this.clientPipe.IsConnected)
			{
				var pp = new
				{
					StripeSecretKey = DiLandApp.Core.Settings.StripePrivateKey,
					Currency = StringUtils.OrDefault(DiLandApp.Core.Settings.StripeCurrency, "eur"),
					Amount = amount,
					ReaderId = DiLandApp.Core.Settings.StripeTerminalReaderId,
					ReceiptEmail = this.ViewNavigator.ViewState.StripeReceiptEmail ?? string.Empty,
				};

				// The currency is matched by exact code equality, so its case must match the
				// Currencies table.
				var financialToFactor = StripeHelper.Currencies.FirstOrDefault(x => x.Code == pp.Currency);
				// Stripe expects amounts in the smallest currency unit. For example, 12.499 in eur
				// is rounded to 12.50, multiplied by 100 and sent as 1250. For a zero-decimal
				// currency, 12.50 is multiplied by 1 and truncated to 12.
				var cutTail = (financialToFactor?.IsZeroDecimal ?? false) ? 1 : 100; // Stripe has a special case of currencies, which doesn't need cents in Amount parameter

				var onRequest = new XElement("Data", "Init");
				onRequest.SetAttributeValue("StripeSecretKey", pp.StripeSecretKey);
				onRequest.SetAttributeValue("Currency", pp.Currency);
				XLinqUtils.SetAttributeConvertedValue(onRequest, "Amount", Math.Truncate(Math.Round(pp.Amount, 2) * cutTail));
				onRequest.SetAttributeValue("StripeTerminalReaderId", pp.ReaderId);
				onRequest.SetAttributeValue("ReceiptEmail", pp.ReceiptEmail);

				var s = onRequest.ToString(SaveOptions.DisableFormatting);

				this.clientPipe.SendData(s);
			}

			((TextBlock)this.GetTemplateChild("PART_WaitForConnectionTextBlock")).Visibility = Visibility.Visible;
			((TextBlock)this.GetTemplateChild("PART_MessageTextBlock")).Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Shows the wait display on the UI thread, then does the blocking work on a thread-pool
		/// thread. It pauses 100 ms, sends Cancel if still connected, then waits up to 5 s for the
		/// payment to finish. Closing can then take up to another 5 s. Only a non-null next hides
		/// the wait display, and it then runs next on the dispatcher.
		/// </summary>
		private void WaitAndCloseStripeTerminal(Action next)
		{
			this.Dispatcher.Invoke(new Action(delegate ()
			{
				WindowsUtils.FindAncestor<IOrderView>(this).DisplayWait();

				ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object state)
				{
					Thread.Sleep(100);
					if (this.process != null && this.clientPipe != null && this.clientPipe.IsConnected)
					{
						var request = new XElement("Data", "Cancel");
						var s = request.ToString(SaveOptions.DisableFormatting);
						this.clientPipe.SendData(s);
					}
					this.stripeTerminalPaymentFinished.WaitOne(TimeSpan.FromSeconds(5));

					this.CloseStripeTerminalAndWait();

					if (next != null)
					{
						this.Dispatcher.Invoke(new Action(delegate ()
						{
							WindowsUtils.FindAncestor<IOrderView>(this).HideWait();
						}));

						this.Dispatcher.Invoke(next);
					}
				}));
			}));
		}

		/// <summary>
		/// A read with no data closes the terminal instead of being parsed.
		/// </summary>
		private void WhenClientPipeReadDataEvent(object sender, PipeEventArgs e)
		{
			string s = e.Data?.ToString();
			if (s == null)
			{
				this.CloseStripeTerminalAndWait();
			}
			else
			{
				this.OnDataEvent(s);
			}
		}

		#endregion
	}
}
