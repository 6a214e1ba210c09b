/*
 * Each call to WakeUp queues a single ExecuteBackupJob from the current repository directory to
 * the configured backup destination, and queues nothing when no destination is set.
 */
using System;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Components
{
	public class BackupExecutor : JobProcessor
	{
		#region Public Methods
		public void WakeUp()
		{
			var settings = Settings.GetSettings();
			var backupDestinationDirectory = settings.BackupDestinationDirectory;
			if (!String.IsNullOrEmpty(backupDestinationDirectory))
			{
				var sourceDirectory = DiLandRepository.Current.Directory.FullName;
				var executeBackupJob = new ExecuteBackupJob(sourceDirectory, backupDestinationDirectory);
				base.Enqueue(new[] {executeBackupJob});
			}
		}
		#endregion
	}
}
