/*
 * Resource whose element is an animation control showing its child resources as a tiled grid; the
 * stretch argument is not used.
 */
namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System.Windows;
	using System.Windows.Media;
	using DigitalSignage.Controls;

	#endregion

	public class DigitalSignageAnimation : DigitalSignageMultiResourcePresenter
	{
		#region Methods (1)

		// Public Methods (1) 

		public override FrameworkElement GetElement(Stretch stretch)
		{
			return new DigitalSignageAnimationControl(this);
		}

		#endregion Methods
	}
}
