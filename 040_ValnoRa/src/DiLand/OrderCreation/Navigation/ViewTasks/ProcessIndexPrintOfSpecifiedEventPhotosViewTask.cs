using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di provinatura del materiale fotografico specificato.
	/// </summary>
	internal class ProcessIndexPrintOfSpecifiedEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Photos chosen by the caller; the reference is stored and read only when the steps are
		/// built.
		/// </summary>
		private readonly ICollection<EventPhoto> photos;

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="ProcessIndexPrintOfSpecifiedEventPhotosViewTask"/>.
		/// </summary>
		/// <param name="photos">Array delle foto da provinare.</param>
		public ProcessIndexPrintOfSpecifiedEventPhotosViewTask(ICollection<EventPhoto> photos)
		{
			this.photos = photos;
		}

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// The found photos are replaced with the given ones first, so the index print runs on
			// exactly this set with no search.
			ViewState.SearchEventPhotosParams.FoundPhotos.ReplaceWithRange(photos);

			// This step is added first, ahead of the title step.
			add(new DummyViewStep());
			add(new InsertIndexPrintTitleViewStep());
			add(new ProcessingEventPhotosIndexPrintViewStep());
			add(new ProcessEventPhotosNextOperationViewStep());
		}
	}
}
