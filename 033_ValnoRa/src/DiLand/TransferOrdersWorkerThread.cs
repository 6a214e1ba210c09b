/*
 * Base class for workers that send each order somewhere else. Subclasses supply how a zip file or
 * a folder is transferred. An order not already marked as transferred is sent either as a zip,
 * created if needed, or as a folder. The order is then marked as transferred and dated. Afterwards
 * it may be moved into HistoryPath.
 */
using System;
using System.IO;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using Atalasoft.Imaging;

namespace ValnoRa.DiLand
{
	public abstract class TransferOrdersWorkerThread : IterateOrdersWorkerThread
	{
		protected abstract void TransferOrderFile(OrderInfo orderInfo);
		protected abstract void TransferOrderFolder(OrderInfo orderInfo);

		public TransferOrdersWorkerThread(string srcPath) : base(srcPath) { }

		public TransferOrdersWorkerThread(string srcPath, bool onlyCompressed, int delay) : base(srcPath, onlyCompressed, delay) { }

		protected override void ExecuteOrder(OrderInfo orderInfo)
		{
			if (!LabHelper.IsOrderTransferred(orderInfo))
			{
				if (orderInfo.ZipOrder)
				{
					orderInfo.CreateZipFileIfNeed();
					TransferOrderFile(orderInfo);
				}
				else
				{
					TransferOrderFolder(orderInfo);
				}
				LabHelper.SetOrderTransferred(orderInfo);
				orderInfo.SetTransferredDate();
			}
			else
			{
				Log("{0} bloccato (già trasferito o messo nel cestino)", orderInfo.Number);
			}

			// The history move runs for both transferred and blocked orders. A failure there is
			// only logged, so the order loop continues.
			try
			{
				if (CommonHelper.IsValidString(HistoryPath))
				{
					orderInfo.DeleteZipFile();

					string destPath = Path.Combine(HistoryPath, new DirectoryInfo(orderInfo.OrderPath).Name);
					// Any earlier copy in the history folder is removed first, so the move does
					// not collide with it.
					CommonHelper.ForceDeleteDirectory(destPath);
					CommonHelper.MoveDirectory(orderInfo.OrderPath, destPath);

					Log("{0} messo nello storico", orderInfo.Number);
				}
			}
			catch (Exception ex)
			{
				Log("{0} NON messo nello storico ({1})", orderInfo.Number, ex.Message);
			}
		}
	}
}
