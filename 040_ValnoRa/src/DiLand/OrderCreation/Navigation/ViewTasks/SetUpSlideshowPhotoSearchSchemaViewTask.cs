/*
 * Defines the order task that sets up a slideshow photo search schema. After the common new-tab
 * steps, it selects the schema parameters, loads them, lets the user pick the event photos, saves
 * the parameters and runs the default next-operation step, in that order.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	#region Slideshow

	internal class SetUpSlideshowPhotoSearchSchemaViewTask : OrderViewTask
	{
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			add(new SelectSlideshowPhotoSearchSchemaParametersViewStep());
			add(new LoadSlideshowPhotoSearchSchemaParametersViewStep());
			add(new SearchEventPhotosParametersViewStep("Selezione delle foto per lo slideshow"));
			add(new SaveSlideshowPhotoSearchSchemaParametersViewStep());
			add(new DefaultNextOperationViewStep(null));
		}
	}

	#endregion
}
