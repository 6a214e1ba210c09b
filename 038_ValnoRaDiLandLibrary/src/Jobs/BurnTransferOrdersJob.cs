/*
 * Burns the given transfer orders onto a disc in the burner returned by the burning service. First
 * it checks that a disc is inserted, that it can be written, and that it has room for the orders.
 * If all checks pass, the top-level folders and files of every order directory go into a single
 * burn job, and the job's progress is passed on. The tray is ejected whether the burn runs or not.
 * A failed check throws a localized error, so the base class never marks the orders as
 * transferred.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using ValnoRa.Base;
	using ValnoRa.Base.IO;
	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.Services.Burning;
	using ValnoRa.DiLand.Library.Domain;

	public class BurnTransferOrdersJob : SingleStepTransferOrdersJob
	{
		public BurnTransferOrdersJob(ICollection<object> transferOrderKeys)
			: base(transferOrderKeys)
		{
		}

		public override bool CancellationSupported
		{
			get { return false; }
		}

		public override bool ProgressSupported
		{
			get { return true; }
		}

		protected override TransferOrderMode GetTransferOrderMode()
		{
			return TransferOrderMode.RemovableDevice;
		}

		protected override void TransferOrders(ICollection<TransferOrder> orders)
		{
			IBurningService service = ServiceManager.GetService<IBurningService>();
			string err = null;
			Burner burner = service.GetBurnerByName(null);
			// The checks run in order and only the first failure is kept, so a missing disc is
			// reported even when space would also be short.
			if (!burner.IsDiscInserted())
			{
				err = "S_Views_InsertDiscToBurn_DiscIsNotInserted";
			}
			else if (!burner.IsDiscWriteable())
			{
				err = "S_Views_InsertDiscToBurn_DiscIsNotWriteable";
			}
			else
			{
				// Order sizes are summed before comparing, e.g. orders of 300 and 450 MB need 750
				// MB free.
				double size = Convert.ToDouble(orders.Sum(x => x.SizeInMB));
				double freeSpace = burner.GetFreeSpaceInMegaBytes();
				if (size > freeSpace)
				{
					err = "S_Views_InsertDiscToBurn_FreeSpaceError";
				}
			}

			if (string.IsNullOrEmpty(err))
			{
				BurnJob burnJob = burner.CreateBurnJob("Ordini", true);
				foreach (TransferOrder order in orders)
				{
					// Each order directory's children are added one by one rather than the
					// directory itself, so the disc holds their contents at its top level.
					foreach (DirectoryInfoEx orderDirectory in order.Directory.GetDirectories("*"))
					{
						burnJob.AddFileOrDirectory(orderDirectory.FullName);
					}

					foreach (FileInfoEx orderFile in order.Directory.GetFiles("*"))
					{
						burnJob.AddFileOrDirectory(orderFile.FullName);
					}
				}

				// The handler is attached before Execute so that progress raised during the burn
				// is passed on.
				burnJob.ProgressChanged += this.WhenJobProgressChanged;
				burnJob.Execute();
				burner.TrayEject();
			}
			else
			{
				burner.TrayEject();
				// Throwing here stops SingleStepTransferOrdersJob before it marks the orders
				// transferred or commits.
				throw new ApplicationException(LocManager.GetString(err));
			}
		}

		private void WhenJobProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Only the percentage is forwarded; the user state is dropped.
			this.OnProgressChanged(new ProgressChangedEventArgs(e.ProgressPercentage, null));
		}
	}
}
