using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di importazione di materiale fotografico da batch.
	/// </summary>
	internal class ImportEventPhotosFromBatchViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// There is no search group; the photos come from the chosen directory.
			add(new SelectDirectoryViewStep("S_Views_SelectDirectoryToLoadBatchPhotos", "ExportEventPhotosForBatch"));
			// Importing runs only after a directory has been selected.
			add(new ImportingEventPhotosFromBatchViewStep());
			add(new DefaultNextOperationViewStep(null));
		}
	}
}
