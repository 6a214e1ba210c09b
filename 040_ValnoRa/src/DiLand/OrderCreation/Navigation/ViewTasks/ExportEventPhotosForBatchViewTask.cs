using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di esportazione di materiale fotografico per batch.
	/// </summary>
	internal class ExportEventPhotosForBatchViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			CommonViewSteps.AddSearchEventPhotosViewSteps(add, "S_Views_SearchPhotosToExportTitle");
			// The second argument matches the one used by batch import, so both sequences pass the
			// same key.
			add(new SelectDirectoryViewStep("S_Views_SelectDirectoryToExportPhotosForBatchPhotos", "ExportEventPhotosForBatch"));
			add(new ExportingEventPhotosForBatchViewStep());
			// Null is passed as the only argument.
			add(new DefaultNextOperationViewStep(null));
		}
	}
}
