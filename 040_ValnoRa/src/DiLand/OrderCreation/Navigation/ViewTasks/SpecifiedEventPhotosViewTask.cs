using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione di base per le azioni eseguite su foto specificate.
	/// </summary>
	internal abstract class SpecifiedEventPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Photos chosen by the caller; the reference is stored as given and read only when the
		/// steps are built.
		/// </summary>
		private readonly ICollection<EventPhoto> photos;

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="SpecifiedEventPhotosViewTask"/>.
		/// </summary>
		/// <param name="photos">Foto su cui eseguire l'azione.</param>
		public SpecifiedEventPhotosViewTask(ICollection<EventPhoto> photos)
		{
			this.photos = photos;
		}

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per le foto specificate.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		protected abstract void AddViewStepsForSpecifiedPhotos(Action<ViewStep<OrderViewState>> add);

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// The given photos replace any earlier search result in the shared state, so the steps
			// that follow work on them just as if a search had found them.
			ViewState.SearchEventPhotosParams.FoundPhotos.ReplaceWithRange(photos);

			// Subclass steps are added only after the found photos are in place.
			AddViewStepsForSpecifiedPhotos(add);
		}
	}
}
