using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di esportazione di materiale fotografico.
	/// </summary>
	internal class ExportEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// The title is a resource key for the search step.
			CommonViewSteps.AddSearchEventPhotosViewSteps(add, "S_Views_SearchPhotosToExportTitle");
			// Parameters are gathered before the export step runs.
			add(new ExportEventPhotosParametersViewStep());
			add(new ExportingEventPhotosViewStep());
			add(new ExportEventPhotosNextOperationViewStep());
		}
	}
}
