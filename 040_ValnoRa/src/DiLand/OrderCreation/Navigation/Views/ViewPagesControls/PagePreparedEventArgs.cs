/*
 * Carries a prepared page and its preloaded images, keyed by string, from the preparer's worker to
 * the PagePrepared handlers. Both values are set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
	public class PagePreparedEventArgs
		: EventArgs
	{
		public PagePreparedEventArgs(OrderPage page, Dictionary<string, ImageSource> images)
		{
			OrderPage = page;
			Images = images;
		}

		public Dictionary<string,ImageSource> Images { get; private set; }

		public OrderPage OrderPage { get; private set; }
	}
}
