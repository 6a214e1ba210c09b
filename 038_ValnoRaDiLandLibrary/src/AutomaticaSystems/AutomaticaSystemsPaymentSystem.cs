/*
 * Adapts the serial terminal interface to the PaymentSystem base class: opening a payment sends
 * the required amount to the terminal, and closing aborts it. The terminal's completed and failed
 * events are passed on to the base class's OnPaymentCompleted and OnPaymentFailed.
 */
using System;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.AutomaticaSystems
{
	public class AutomaticaSystemsPaymentSystem : PaymentSystem
	{
		#region Members

		private readonly IAutomaticaSystemsInterface automaticaSystemsInterface;

		#endregion

		#region Constructors

		public AutomaticaSystemsPaymentSystem(IAutomaticaSystemsInterface automaticaSystemsInterface)
		{
			this.automaticaSystemsInterface = automaticaSystemsInterface;
			this.automaticaSystemsInterface.PaymentCompleted += WhenPaymentCompleted;
			this.automaticaSystemsInterface.PaymentFailed += WhenPaymentFailed;
		}

		#endregion

		#region Protected Methods

		protected override void DoClose(decimal amountToRefund)
		{
			// The base close runs, with the refund amount, before the terminal is told to abort
			// the payment.
			base.DoClose(amountToRefund);
			this.automaticaSystemsInterface.AbortPayment();
		}

		protected override void DoOpen(decimal requiredAmount)
		{
			this.automaticaSystemsInterface.StartPayment(requiredAmount);
		}

		#endregion

		#region Private Methods

		private void WhenPaymentCompleted(object sender, EventArgs e)
		{
			Logger.Info("WhenPaymentCompleted");
			base.OnPaymentCompleted();
		}

		private void WhenPaymentFailed(object sender, EventArgs e)
		{
			Logger.Info("WhenPaymentFailed");
			base.OnPaymentFailed();
		}

		#endregion
	}
}
