using System;
using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di creazione di un ordine di stampa.
	/// </summary>
	internal class CreateEventPhotosOrderViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			CommonViewSteps.AddNewTabViewSteps(add);
			CommonViewSteps.AddSearchEventPhotosViewSteps(add);
			add(new BeginEventPhotosSessionViewStep(false));
			add(new SelectEventPhotosViewStep(PhotoPreviewMode.Selected));
			add(new SetProductToSelectedEventPhotosViewStep());
			add(new OrderEventPhotosViewStep());
			add(new EndUserInformationViewStep(true, false));
			// The photo changes are committed before the order lines are created only when this
			// setting is on; otherwise the step is left out.
			if (DiLandApp.Core.Settings.SaveChangesOnEventPhotosAfterEachOrder)
				add(new CommitEventPhotosChangesViewStep(false));
			add(new CreateOrderLinesViewStep(true));
			// Order workers are stopped before the order is processed and its photos are exported.
			add(new StoppingOrderWorkersViewStep());
			add(new OrderProcessingViewStep());
			add(new ExportingOrderEventPhotosViewStep());
			// The reset comes last, after processing and export have both run.
			add(new OrderResettingViewStep());
		}
		/// <summary>
		/// Fornisce la <see cref="ViewTask{OrderViewState}"/> successiva a quella corrente.
		/// </summary>
		/// <returns>La <see cref="ViewTask{OrderViewState}"/> successiva a quella corrente, oppure null se non è prevista nessun task successivo.</returns>
		public override ViewTask<OrderViewState> GetNextViewTask()
		{
			// This always returns a new instance of the same task, so after each reset a new order
			// starts on the same sequence.
			return new CreateEventPhotosOrderViewTask();
		}
	}
}
