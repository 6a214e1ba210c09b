using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di apertura di monitor addizionali.
	/// </summary>
	internal class CustomerMonitorViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// Only the new-tab group and the monitor step make up this sequence.
			CommonViewSteps.AddNewTabViewSteps(add);
			add(new CustomerMonitorViewStep());
		}
		/// <summary>
		/// Fornisce la <see cref="ViewTask{OrderViewState}"/> successiva a quella corrente.
		/// </summary>
		/// <returns>La <see cref="ViewTask{OrderViewState}"/> successiva a quella corrente, oppure null se non è prevista nessun task successivo.</returns>
		public override ViewTask<OrderViewState> GetNextViewTask()
		{
			// The next task is always a new instance of this one, so the monitor sequence starts
			// again each time it ends.
			return new CustomerMonitorViewTask();
		}
	}
}
