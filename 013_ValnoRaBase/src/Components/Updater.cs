namespace ValnoRa.Base.Components
{
	using ValnoRa.Base.Workers;
	using System;

	/// <summary>
	/// Checks for a software update on every tick of the interval and downloads it to the
	/// destination path; a failed check is logged and tried again at the next tick.
	/// </summary>
	public abstract class Updater : IntervalWorker
	{
		private readonly string updateDestinationPath;

		protected Updater(string updateDestinationPath, TimeSpan dueTime, TimeSpan period)
			: base(dueTime, period)
		{
			this.updateDestinationPath = updateDestinationPath;
		}

		protected override void OnInvoke()
		{
			VerifyAndDownloadUpdate(updateDestinationPath);
		}

		protected abstract void VerifyAndDownloadUpdate(string updateDestinationPath);
	}
}
