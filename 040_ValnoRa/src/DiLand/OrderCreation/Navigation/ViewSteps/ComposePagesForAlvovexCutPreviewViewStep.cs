/*
 * Recomposes every page of the current order line when that line prints through an Alvovex
 * channel. Each page's composed file is deleted before the page is composed again, so the output
 * is rebuilt from the current page state.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ComposePagesForAlvovexCutPreviewViewStep: ExecuteRelayJobViewStep
	{
		protected override bool Display()
		{
			OrderLine orderLine = this.ViewNavigator.ViewState.GetCurrentOrderLine();
            // Cut previews only apply to lines printed through a ALVOVEX output channel.
            return orderLine != null && orderLine.OutputProfileChannel is AlvovexOutputProfileChannel;
		}

		protected override void OnExecute()
		{
			// This reads the current line again and does not check it for null. It relies on
			// Display having found one.
			OrderLine orderLine = this.ViewNavigator.ViewState.GetCurrentOrderLine();

			foreach (OrderPage page in orderLine.Pages)
			{
				page.ComposedFile.SafeDelete();
				page.Compose();
			}
		}
	}
}
