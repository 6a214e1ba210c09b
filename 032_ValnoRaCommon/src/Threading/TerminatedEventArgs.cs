using System;

namespace ValnoRa.Common.Threading
{
	public delegate void TerminatedEventHandler(object sender, TerminatedEventArgs e);

	public class TerminatedEventArgs : EventArgs
	{
		private WorkerThread workerThread;

		public TerminatedEventArgs(WorkerThread workerThread)
		{
			this.workerThread = workerThread;
		}

		public WorkerThread WorkerThread
		{
			get { return this.workerThread; }
		}
	}
}
