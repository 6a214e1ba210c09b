namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;

	#endregion

	/// <summary>
	/// A caption shown over a resource for a given time.
	/// </summary>
	public class DigitalSignageText
	{
		#region Constructors (1)

		public DigitalSignageText(string text, TimeSpan duration)
		{
			this.Text = text;
			this.Duration = duration;
		}

		#endregion Constructors

		#region Properties (2)

		public TimeSpan Duration
		{
			get;
			private set;
		}

		public string Text
		{
			get;
			private set;
		}

		#endregion Properties
	}
}
