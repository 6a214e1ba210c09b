using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di stampa del materiale fotografico.
	/// </summary>
	internal class ProcessEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// The title is a resource key for the search step.
			CommonViewSteps.AddSearchEventPhotosViewSteps(add, "S_Views_SearchPhotosToPrintTitle");
			// Parameters and title are both collected before the processing step.
			add(new ProcessEventPhotosParametersViewStep());
			add(new InsertProcessEventPhotosTitleViewStep());
			add(new ProcessingEventPhotosViewStep());
			add(new ProcessEventPhotosNextOperationViewStep());
		}
	}
}
