using System;

namespace ValnoRa.Common
{
	public class DiLandException : Exception
	{
		public DiLandException(string message) : base(message)
		{
		}
	}
}
