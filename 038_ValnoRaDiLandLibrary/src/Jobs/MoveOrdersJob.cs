/*
 * Provides the per-order steps of a multi-step transfer to a destination folder. One step checks
 * that the order fits in the free space of the destination's root drive. Another copies the order
 * directory's contents recursively into the destination folder itself. The rollback deletes from
 * the destination each top-level item named in the order directory.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using ValnoRa.Base.IO;
	using ValnoRa.DiLand.Library.Domain;

	public class MoveOrdersJob : MultiStepTransferOrdersJob
	{
		private readonly DirectoryInfoEx destinationDirectory;

		public MoveOrdersJob(string destination, ICollection<object> transferOrderKeys)
			: base(transferOrderKeys)
		{
			this.destinationDirectory = new DirectoryInfoEx(destination, true);
		}

		protected override void CheckOrderTransferability(TransferOrder order)
		{
			// Compares in megabytes, e.g. a 1200 MB order against 800 MB free throws.
			double size = order.Directory.GetLength(FileSystemLengthUnit.MegaBytes);
			double available = IOUtils.GetDiskFreeSpace(this.destinationDirectory.Root, FileSystemLengthUnit.MegaBytes);
			if (size > available)
			{
				throw new ApplicationException("Spazio sul disco insufficiente");
			}
		}

		protected override TransferOrderMode GetTransferOrderMode()
		{
			return TransferOrderMode.RemovableDevice;
		}

		/// <summary>
		/// Deletes by name every top-level folder and file of the order directory from the
		/// destination.
		/// </summary>
		protected override void RollbackPartialTransferedOrder(TransferOrder order)
		{
			foreach (DirectoryInfoEx directory in order.Directory.GetDirectories("*"))
			{
				this.destinationDirectory.GetChildDirectory(directory.Name).SafeDelete();
			}

			foreach (FileInfoEx file in order.Directory.GetFiles("*"))
			{
				this.destinationDirectory.GetChildFile(file.Name).SafeDelete();
			}
		}

		protected override void TransferOrder(TransferOrder order)
		{
			this.CopyDirectoryContent(order.Directory, this.destinationDirectory);
		}

		private void CopyDirectoryContent(DirectoryInfoEx directory, DirectoryInfoEx destinationDirectory)
		{
			foreach (FileInfoEx file in directory.GetFiles("*"))
			{
				this.CheckStatus(true);

				// System files are not copied, but their size still counts toward progress.
				if (!file.IsSystem)
				{
					FileInfoEx dest = destinationDirectory.GetChildFile(file.Name);
					file.CopyTo(dest.FullName, true);
				}
				// Progress is counted in kilobytes, rounded by Convert.ToInt32, so 2.5 KB adds 2.
				int fileSize = Convert.ToInt32(file.GetLength(FileSystemLengthUnit.KiloBytes));
				this.IncrementProgressValue(fileSize);
			}

			foreach (DirectoryInfoEx directory2 in directory.GetDirectories("*"))
			{
				this.CheckStatus(true);

				DirectoryInfoEx dest = destinationDirectory.GetChildDirectory(directory2.Name);
				// Subfolders are copied after the files of the current folder, with the same
				// status check before each.
				this.CopyDirectoryContent(directory2, dest);
			}
		}
	}
}
