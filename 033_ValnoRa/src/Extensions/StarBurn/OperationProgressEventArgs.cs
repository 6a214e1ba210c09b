using System;

namespace ValnoRa.Extensions.StarBurn
{
	/// <summary>
	/// This class defines the method that handle the progress events.
	/// </summary>
	public class OperationProgressEventArgs : EventArgs
	{
		private int percent;

		public OperationProgressEventArgs(int percent)
		{
			this.percent = percent;
		}

		/// <summary>
		/// Indicates the percent of opartion progress.
		/// </summary>
		public int Percent
		{
			get { return percent; }
		}

		/// <summary>
		/// Term of OperationProgressEventArgs.Percent == int.MaxValue indicates that
		/// the operation causing the event has completed.
		/// </summary>
		public bool Completed
		{
			// int.MaxValue is reserved as the completion marker, so real progress must never use
			// it. A value of 100 still counts as in progress.
			get { return percent == int.MaxValue; }
		}
	}
}
