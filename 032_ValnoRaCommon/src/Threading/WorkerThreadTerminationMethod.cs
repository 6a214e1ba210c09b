namespace ValnoRa.Common.Threading
{
	/// <summary>
	/// How the worker's last run ended. None until a run has started.
	/// </summary>
	public enum WorkerThreadTerminationMethod
	{
		None,
		Completed,
		Terminated,
		Failed
	}
}
