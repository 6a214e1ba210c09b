using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// Reports whether a local synchronization found new files.
	/// </summary>
	public class LocalSynchronizationJobResult : JobResult
	{
		public LocalSynchronizationJobResult(bool hasNewFiles)
		{
			this.HasNewFiles = hasNewFiles;
		}
		
		public bool HasNewFiles { get; private set; }
	}
}
