/*
 * Reports processed orders that are not yet flagged as updated to the remote service as Processed.
 * It commits after each success, so earlier updates stay saved when a later one fails. A failed
 * order is logged and left unflagged, so a later run can retry it.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System;
	using System.Linq;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.Library.Modules.Solnovex;
	using DevExpress.Xpo;
	
	public class UpdateSolnovexOrderStatusesJob : UnitOfWorkJob
	{
		private readonly SolnovexStoreId storeId;

		public UpdateSolnovexOrderStatusesJob(SolnovexStoreId storeId)
		{
			this.storeId = storeId;
		}

		protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
		{
			foreach (Order order in from x in DomainHelper.GetSolnovexOrders(uow)
									where !x.IsSolnovexStatusUpdatedOnTheServer && x.IsProcessed
									select x)
			{
				try
				{
					// int.Parse throws on a non-numeric SolnovexOrderID; that is caught below and
					// only this order is skipped.
					SolnovexHelper.UpdateOrderStatus(this.storeId.StoreId, this.storeId.StoreDownloaderKey, this.storeId.Token, this.storeId.Mac, this.storeId.SoftwareLicense, int.Parse(order.SolnovexOrderID), MobileOrderStatus.Processed, null);
					order.IsSolnovexStatusUpdatedOnTheServer = true;
					uow.CommitChanges();
				}
				catch (Exception exc)
				{
					this.Logger.Error(exc);
				}
			}
		}
	}
}
