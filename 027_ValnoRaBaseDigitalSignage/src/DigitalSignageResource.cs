namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;

	#endregion

	public abstract class DigitalSignageResource
	{
		#region Constructors (1)

		/// <summary>
		/// With these defaults a resource is shown once per draw and uses no timed fallback. A
		/// Frequence of 1 among siblings that are all 1 means it is always drawn.
		/// </summary>
		public DigitalSignageResource()
		{
			Repetitions = 1;
			Frequence = 1;
			MinimumDuration = TimeSpan.Zero;
			Texts = new List<DigitalSignageText>();
		}

		#endregion Constructors

		#region Properties (5)
		/// <summary>
		/// Gets or sets the frequence.
		/// </summary>
		/// <value>The frequence.</value>
		public int Frequence
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the minimum duration.
		/// </summary>
		/// <value>The minimum duration.</value>
		public TimeSpan MinimumDuration
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the repetitions.
		/// </summary>
		/// <value>The repetitions.</value>
		public int Repetitions
		{
			get;
			set;
		}
		public IList<DigitalSignageText> Texts
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (2) 

		public IList<DigitalSignageText> GetTextsToUse()
		{
			// Returns the live list, so changes made by a caller affect this resource.
			return this.Texts;
		}

		public abstract FrameworkElement GetElement(Stretch stretch);

		#endregion Methods
	}
}
