/*
 * Carries the TaskResult of one finished Detect call to TaskDone handlers.
 */
using System;

namespace ValnoRa.ZenmeNix.BioTools
{
	public class TaskDoneEventArgs : EventArgs
	{
		#region Constructors

		public TaskDoneEventArgs(TaskResult result)
		{
			this.TaskResult = result;
		}

		#endregion

		#region Properties

		public TaskResult TaskResult { get; set; }

		#endregion
	}
}
