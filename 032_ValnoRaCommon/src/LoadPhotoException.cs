using System;

namespace ValnoRa.Common
{
	/// <summary>
	/// The search of the photos of a folder failed.
	/// </summary>
	public class LoadPhotoException : Exception
	{
	}
}
