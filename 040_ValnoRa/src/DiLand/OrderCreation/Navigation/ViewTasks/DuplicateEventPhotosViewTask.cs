using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di duplicazione di materiale fotografico.
	/// </summary>
	internal class DuplicateEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// The title is a resource key passed on to the search parameters step.
			CommonViewSteps.AddSearchEventPhotosViewSteps(add, "S_Views_SearchPhotosToDuplicateTitle");
			// The group, products, frames, tags and name are all collected before the duplication
			// step runs.
			add(new InsertEventPhotoAcquisitionGroupViewStep());
			add(new SelectEventPhotoProductsAndFramesViewStep());
			add(new SelectEventPhotoTagsViewStep());
			add(new InsertEventPhotoAcquisitionNameViewStep());
			add(new DuplicatingEventPhotosViewStep());
			// False here, while plain import passes true.
			add(new ImportEventPhotosNextOperationViewStep(false));
		}
	}
}
