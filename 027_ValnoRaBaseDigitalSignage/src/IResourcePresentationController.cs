namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;

	#endregion

	/// <summary>
	/// An element that tells when its presentation has finished, so a sequence or an animation
	/// moves on.
	/// </summary>
	public interface IResourcePresentationController
	{
		event EventHandler PresentationCompleted;

		bool SupportsPresentationCompleted { get; }
	}
}
