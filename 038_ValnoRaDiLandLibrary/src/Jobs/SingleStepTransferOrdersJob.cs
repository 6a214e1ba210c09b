/*
 * Transfers all transferable orders in one call. It loads them in a fresh unit of work and hands
 * the whole list to TransferOrders. It then marks each order transferred and commits; if
 * TransferOrders throws, nothing is marked or committed.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System.Collections.Generic;
	using System.Linq;
	using ValnoRa.DiLand.Library.Domain;
	using DevExpress.Xpo;

	public abstract class SingleStepTransferOrdersJob : TransferOrdersJob
	{
		public SingleStepTransferOrdersJob(ICollection<object> transferOrderKeys)
			: base(transferOrderKeys)
		{
		}

		protected override void OnExecute()
		{
			using (UnitOfWork uow = new UnitOfWork())
			{
				List<TransferOrder> orders = this.GetTransferibleOrders(uow).ToList();
				this.TransferOrders(orders);
				orders.ForEach(order => order.SetTransferred());

				uow.CommitChanges();
			}
		}

		protected abstract void TransferOrders(ICollection<TransferOrder> orders);
	}
}
