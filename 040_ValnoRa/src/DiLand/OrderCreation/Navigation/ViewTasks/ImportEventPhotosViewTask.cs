using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di importazione di materiale fotografico.
	/// </summary>
	internal class ImportEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// The source is chosen first, then acquisition details, all before importing.
			add(new SelectSourceToImportEventPhotosViewStep());
			add(new InsertEventPhotoAcquisitionGroupViewStep());
			add(new SelectEventPhotographerViewStep());
			add(new SelectEventPhotoProductsAndFramesViewStep());
			add(new SelectEventPhotoTagsViewStep());
			add(new InsertEventPhotoAcquisitionNameViewStep());
			add(new ImportingPhotosViewStep());
			// True here, while duplication passes false.
			add(new ImportEventPhotosNextOperationViewStep(true));
		}
	}
}
