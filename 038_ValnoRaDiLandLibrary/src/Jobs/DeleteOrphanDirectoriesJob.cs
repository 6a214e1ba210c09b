/*
 * Deletes subdirectories that no database record names. Order, transfer order and event folders
 * are checked against the DirectoryName of every record, soft-deleted ones included. This covers
 * the repository directories, the default external events directory when it is set and exists, and
 * the external repository when there is one. It then checks each event's original, working and
 * public image folders against the directory names of that event's acquisitions. Folders whose
 * names end in ".COM" are always kept, and a folder that cannot be deleted is logged and skipped.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DevExpress.Xpo;
	using ValnoRa.Base.Jobs;
	using ValnoRa.DiLand.Library.Domain;

	public class DeleteOrphanDirectoriesJob : Job
	{
		protected override void OnExecute()
		{
			PurgeDirectories<Order>(DiLandRepository.Current.OrdersDirectory, x => x.DirectoryName);
			PurgeDirectories<TransferOrder>(DiLandRepository.Current.TransferOrdersDirectory, x => x.DirectoryName);
			PurgeDirectories<Event>(DiLandRepository.Current.EventsDirectory, x => x.DirectoryName);
			string defaultExternalEventsDirectory = Settings.GetSettings(null).DefaultExternalEventsDirectory;
			if (!string.IsNullOrEmpty(defaultExternalEventsDirectory) && Directory.Exists(defaultExternalEventsDirectory))
			{
				PurgeDirectories<Event>(new Base.IO.DirectoryInfoEx(defaultExternalEventsDirectory, true), x => x.DirectoryName);
			}

			ExternalRepository external = DiLandRepository.Current.GetExternalRepository();
			if (external != null)
			{
				PurgeDirectories<Order>(external.OrdersDirectory, x => x.DirectoryName);
				PurgeDirectories<TransferOrder>(external.TransferOrdersDirectory, x => x.DirectoryName);
			}

			using (UnitOfWork uow = new UnitOfWork())
			{
				XPCollection<Event> deletedEvents = new XPCollection<Event>(uow);
				// SelectDeleted makes XPO include soft-deleted events alongside live ones, so
				// every event is visited.
				deletedEvents.SelectDeleted = true;
				foreach (Event e in deletedEvents)
				{
					// Acquisitions marked deleted still count as valid, so their folders are kept.
					e.PhotoAcquisitions.SelectDeleted = true;
					List<string> validNames = e.PhotoAcquisitions.Select(x => x.DirectoryName).ToList();
					PurgeDirectories(e.AllOriginalImagesDirectory, validNames);
					PurgeDirectories(e.AllWorkingImagesDirectory, validNames);
					PurgeDirectories(e.PublicDirectory, validNames);
				}
			}
		}

		private void PurgeDirectories(Base.IO.DirectoryInfoEx parentDirectory, ICollection<string> validNames)
		{
			foreach (Base.IO.DirectoryInfoEx dir in parentDirectory.GetDirectories("*"))
			{
				// Matching is by exact folder name; e.g. "ABC.COM" is kept even when no record
				// names it.
				if (!dir.Name.EndsWith(".COM") && !validNames.Contains(dir.Name))
				{
					try
					{
						dir.SafeDelete();
					}
					catch (System.Exception exc)
					{
						// One failed deletion does not stop the rest of the purge.
						this.Logger.Error(exc);
					}
				}
			}
		}

		private void PurgeDirectories<T>(Base.IO.DirectoryInfoEx parentDirectory, System.Func<T, string> selector)
		{
			// Each call opens its own unit of work via SelectField.
			HashSet<string> validNames = SelectField(selector);
			PurgeDirectories(parentDirectory, validNames);
		}

		private HashSet<TResult> SelectField<T, TResult>(System.Func<T, TResult> selector)
		{
			using (UnitOfWork uow = new UnitOfWork())
			{
				XPCollection<T> collection = new XPCollection<T>(uow);
				collection.SelectDeleted = true;
				// The HashSet constructor enumerates the lazy Select while the unit of work is
				// still open.
				return new HashSet<TResult>(collection.Select(selector));
			}
		}
	}
}
