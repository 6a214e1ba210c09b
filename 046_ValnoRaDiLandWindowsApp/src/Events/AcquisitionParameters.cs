/*
 * Holds the choices for an event photo acquisition: group, participation, product, tags and frame
 * orientation.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp.Events
{
	internal class AcquisitionParameters
	{
		public AcquisitionParameters()
		{
			// The default name is the current local time, formatted by the current culture,
			// followed by a space.
			Name = DateTime.Now.ToString() + " ";
			UseHorizontalAndVerticalFrames = false;
			Tags = new List<EventTag>();
		}

		public string Group { get; set; }
		public EventPartecipation Partecipation { get; set; }
		public string Name { get; set; }
		public Product Product { get; set; }
		public ICollection<EventTag> Tags { get; private set; }
		public bool UseHorizontalAndVerticalFrames { get; set; }
	}
}
