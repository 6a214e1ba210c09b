/*
 * Base job that transfers orders one at a time in a single UnitOfWork. Subclasses supply
 * TransferOrder and the transfer mode. Each order is checked, given the mode, transferred, marked
 * as transferred and committed on its own. A failure is logged and passed to
 * RollbackPartialTransferedOrder, and the loop moves on. The first exception is rethrown once
 * every order has been tried.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
	public abstract class MultiStepTransferOrdersJob : TransferOrdersJob
	{
		#region constructors
		public MultiStepTransferOrdersJob(ICollection<object> transferOrderKeys)
			: base(transferOrderKeys)
		{

		}
		#endregion

		#region methods
		protected override void OnExecute()
		{
			Exception ex = null;
			using (var uow = new UnitOfWork())
			{
				foreach (var transferOrder in GetTransferibleOrders(uow))
				{
					// Status is checked before each order, and not during it.
					CheckStatus(true);
					try
					{
						CheckOrderTransferability(transferOrder);
						transferOrder.OutputProfile.SetTransferOrderMode(transferOrder, GetTransferOrderMode());
						TransferOrder(transferOrder);
						transferOrder.SetTransferred();
						// Committing per order keeps earlier successes even when a later order
						// fails.
						uow.CommitChanges();
					}
					catch (Exception innerEx)
					{
						Logger.Error(innerEx);
						RollbackPartialTransferedOrder(transferOrder);
						// Only the first failure is kept for rethrowing; later ones are only
						// logged.
						ex = ex ?? innerEx;
					}
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Hooks that do nothing by default. A subclass may throw here to reject an order, or undo
		/// partial work.
		/// </summary>
		protected virtual void CheckOrderTransferability(TransferOrder order)
		{
		}

		protected virtual void RollbackPartialTransferedOrder(TransferOrder order)
		{
		}

		protected override int GetProgressMaximum()
		{
			using (var uow = new UnitOfWork())
			{
				// Progress is measured in kilobytes of the order directories, the unit the transfers
				// add as they go; for example 1.4 KB and 2.7 KB sum to 4.1, which Convert.ToInt32 rounds to 4.
				var totalKB = GetTransferibleOrders(uow).Sum(x => x.Directory.GetLength(Base.IO.FileSystemLengthUnit.KiloBytes));
				return Convert.ToInt32(totalKB);
			}
		}

		protected abstract void TransferOrder(TransferOrder order);
		#endregion
	}
}
