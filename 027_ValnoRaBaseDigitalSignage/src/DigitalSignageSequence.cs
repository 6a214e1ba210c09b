namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System.Windows;
	using System.Windows.Media;
	using DigitalSignage.Controls;

	#endregion

	/// <summary>
	/// Plays its resources one after the other, each followed by its captions.
	/// </summary>
	public class DigitalSignageSequence : DigitalSignageMultiResourcePresenter
	{
		#region Properties (2)

		public DigitalSignageSequencePresentationMode PresentationMode
		{
			get;
			set;
		}

		public DigitalSignageSequenceRepetitionMode RepetitionMode
		{
			get;
			set;
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (1) 

		public override FrameworkElement GetElement(Stretch stretch)
		{
			// A new control draws a fresh selection of the resources each time.
			return new DigitalSignageSequenceControl(this);
		}

		#endregion Methods
	}
}
