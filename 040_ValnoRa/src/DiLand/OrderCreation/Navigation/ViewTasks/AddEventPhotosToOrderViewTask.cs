using System;
using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di aggiunta delle foto all'ordine corrente.
	/// </summary>
	internal class AddEventPhotosToOrderViewTask : OrderViewTask
	{
		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// The search steps come first so the later steps have found photos to work on. There
			// are no new-tab steps, so this sequence runs within the state already set up.
			CommonViewSteps.AddSearchEventPhotosViewSteps(add);
			// False here, while the editing sequences pass true.
			add(new BeginEventPhotosSessionViewStep(false));
			add(new SelectPhotosViewStep(PhotoPreviewMode.Selected));
			add(new SetProductToSelectedEventPhotosViewStep());
		}
	}
}
