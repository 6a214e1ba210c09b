using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di gestione delle foto.
	/// </summary>
	internal class EditEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			CommonViewSteps.AddSearchEventPhotosViewSteps(add);
			// True here, while the ordering sequences pass false.
			add(new BeginEventPhotosSessionViewStep(true));
			add(new EditEventPhotosViewStep());
			// The commit runs after the edit step, so changes are saved before the next-operation
			// choice.
			add(new CommitEventPhotosChangesViewStep(true));
			add(new EditEventPhotosNextOperationViewStep());
		}
	}
}
