using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di provinatura del materiale fotografico.
	/// </summary>
	internal class ProcessEventPhotosIndexPrintViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			// This title is a literal text, while the other sequences pass resource keys.
			CommonViewSteps.AddSearchEventPhotosViewSteps(add, "Ricerca delle foto per la provinatura");
			// The index-print title is entered before processing begins.
			add(new InsertIndexPrintTitleViewStep());
			add(new ProcessingEventPhotosIndexPrintViewStep());
			add(new ProcessEventPhotosNextOperationViewStep());
		}
	}
}
