using System;

namespace ValnoRa.Extensions.StarBurn
{
	/// <summary>
	/// This class defines the method that handle the error events.
	/// </summary>
	public sealed class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Code and description are set once in the constructor and are read-only afterwards.
		/// </summary>
		private int code;
		private string description;

		public ErrorEventArgs(int code, string description)
		{
			this.code = code;
			this.description = description;
		}

		public int Code
		{
			get { return code; }
		}

		public string Description
		{
			get { return description; }
		}
	}
}
