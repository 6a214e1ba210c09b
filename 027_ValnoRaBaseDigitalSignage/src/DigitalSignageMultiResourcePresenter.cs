/*
 * Base for resources that contain other resources. It chooses, for each session, which children
 * appear and how many times.
 */
namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	#endregion

	/// <summary>
	/// Base clase for sequence and animations.
	/// </summary>
	public abstract class DigitalSignageMultiResourcePresenter : DigitalSignageResource
	{
		#region Fields (1)

		private Random random = new Random(Environment.TickCount);

		#endregion Fields

		#region Constructors (1)

		public DigitalSignageMultiResourcePresenter()
		{
			this.Resources = new List<DigitalSignageResource>();
		}

		#endregion Constructors

		#region Properties (1)

		public IList<DigitalSignageResource> Resources
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods (2)

		// Public Methods (1) 

		public IList<DigitalSignageResource> GetResourcesToUseInThisSession()
		{
			var resources = new List<DigitalSignageResource>();
			var resourcesToDisplay = new List<DigitalSignageResource>();
			// Max throws on an empty Resources list, so at least one child is required.
			var maxFrequenceRange = this.Resources.Max(r => r.Frequence);
			foreach (var resource in this.Resources)
			{
				// rnd is uniform in 1..max, so a resource is kept with probability Frequence /
				// max. With frequencies 1 and 4, the first is kept one time in four and the second
				// always; a Frequence of 0 is never kept.
				var rnd = this.random.Next(maxFrequenceRange) + 1;
				if (rnd <= resource.Frequence)
				{
					resourcesToDisplay.Add(resource);
				}
			}

			foreach (var resource in resourcesToDisplay)
			{
				// Each selected resource is added Repetitions times in a row, and a new list is
				// built on every call.
				for (int i = 0; i < resource.Repetitions; i++)
				{
					resources.Add(resource);
				}
			}

			return resources;
		}

		#endregion Methods
	}
}
