using System;
using System.IO;
using ValnoRa.Common;
using ValnoRa.Common.Threading;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Copies orders into destPath. Despite the name, the source files are left in place.
	/// </summary>
	public sealed class MoveOrdersWorkerThread : TransferOrdersWorkerThread
	{
		private string destPath = null;
		private string directoryToDelete = null;

		public MoveOrdersWorkerThread(string srcPath, string destPath) : base(srcPath)
		{
			this.destPath = destPath;
		}

		protected override void Rollback()
		{
			try
			{
				// Only the destination folder of the last folder order is removed on rollback.
				CommonHelper.ForceDeleteDirectory(directoryToDelete);
			}
			finally
			{
				base.Rollback();
			}
		}

		protected override void TransferOrderFile(OrderInfo orderInfo)
		{
			// I file zip non possono essere spostati perchè naturalmente
			// sono rinominati tramite il proprio Id (il proprio GUID)
			// ed il mittente potrebbe controllare lo spostamento dell'ordine
			// controllando la presenza dello Zip nella propria cartella

			string sourcePath = orderInfo.ZipPath;
			string destFilePath = Path.Combine(destPath, Path.GetFileName(sourcePath));
			// Zip files are copied, not moved, and any existing file at the destination is
			// overwritten.
			File.Copy(sourcePath, destFilePath, true);
			IncProgressValue(CommonHelper.GetFileSize(sourcePath));
		}

		protected override void TransferOrderFolder(OrderInfo orderInfo)
		{
			Log("Inizio spostamento di {0}", orderInfo.Number);

			DirectoryInfo srcDirInfo = new DirectoryInfo(orderInfo.OrderPath);
			string destDirPath = Path.Combine(destPath, new DirectoryInfo(orderInfo.OrderPath).Name);
			// Recorded before copying so Rollback can remove a partial copy.
			directoryToDelete = destDirPath;
			CopyOrders(orderInfo.OrderPath, destDirPath);
			Log("{0} spostato", orderInfo.Number);
		}

		private void CheckFreeSpace(string srcPath, string destPath)
		{
			ulong usedDiskSpace = Convert.ToUInt64(CommonHelper.GetDirectorySize(srcPath));

			string driveName = Path.GetPathRoot(destPath);
			// GetDiskFreeSpace is multiplied by 1024 to compare it with the byte size of the
			// source.
			ulong freeDiskSpace = CommonHelper.GetDiskFreeSpace(driveName) * 1024ul;
			if (usedDiskSpace > freeDiskSpace)
			{
				Log("Lo spazio sul disco di destinazione è insufficiente");
				throw new WorkerThreadMessageException("STR_Op_Move_NoSpace");
			}
		}

		private void CopyOrders(string srcPath, string destPath)
		{
			// The check runs again at every subfolder level, each time comparing that subfolder
			// against the current free space.
			CheckFreeSpace(srcPath, destPath);

			CommonHelper.CreateDirectoryIfNeed(destPath);
			DirectoryInfo srcDirInfo = new DirectoryInfo(srcPath);

			// Copy all child directories.
			foreach (DirectoryInfo dir in srcDirInfo.GetDirectories())
			{
				CheckForCancel();
				string newDestPath = Path.Combine(destPath, dir.Name);
				CopyOrders(dir.FullName, newDestPath);
			}

			// Copy the files and overwrite destination files if they already exist.
			foreach (FileInfo file in srcDirInfo.GetFiles())
			{
				CheckForCancel();

				string destFilePath = Path.Combine(destPath, file.Name);
				// Files that CanCopyFile rejects are skipped silently and do not add to progress.
				if (CommonHelper.CanCopyFile(file.FullName))
				{
					// Se non riesco a ad utilizzare l'accesso in lettura/scrittura
					// oppure l'accesso in sola lettura non tento lo spostamento ma
					// lascio il file nella cartella corrente
					// Il motivo di questo comportamento è l'impossibilità ad accedere in lettura/scrittura
					// al thumbnail se l'utente sta visualizzando l'ordine su dicommerce

					// Siccome nel caso presente sollevo l'eccezione solo se ho l'accesso in lettura/scrittura
					// ed il controllo sul ReadOnly attributes questo blocco equivale a "GeCopyFile"

					File.Copy(file.FullName, destFilePath, true);
					IncProgressValue(CommonHelper.GetFileSize(destFilePath));
				}
			}
		}

		protected override string GetOperation()
		{
			return "STR_Op_MovingOrders";
		}
	}
}
