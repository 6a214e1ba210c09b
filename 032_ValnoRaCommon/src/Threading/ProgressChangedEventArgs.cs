using System;

namespace ValnoRa.Common.Threading
{
	public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

	public class ProgressChangedEventArgs : EventArgs
	{
		private string operation;
		private int progressValue;
		private int progressMaximum;

		public ProgressChangedEventArgs(string operation, int progressValue, int progressMaximum)
		{
			this.operation = operation;
			this.progressValue = progressValue;
			this.progressMaximum = progressMaximum;
		}

		public string Operation
		{
			get { return this.operation; }
		}

		public int ProgressValue
		{
			get { return this.progressValue; }
		}

		public int ProgressMaximum
		{
			get { return this.progressMaximum; }
		}
	}
}
