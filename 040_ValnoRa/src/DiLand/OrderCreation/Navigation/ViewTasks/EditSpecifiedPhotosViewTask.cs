using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	/// <summary>
	/// Task di visualizzazione associato all'azione di gestione delle foto, su foto specificate.
	/// </summary>
	internal class EditSpecifiedPhotosViewTask : OrderViewTask
	{
		/// <summary>
		/// Photos chosen by the caller; the reference is stored and read only when the steps are
		/// built.
		/// </summary>
		private readonly ICollection<EventPhoto> photos;

		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="EditSpecifiedPhotosViewTask"/>.
		/// </summary>
		/// <param name="photos">Array delle foto da gestire.</param>
		public EditSpecifiedPhotosViewTask(ICollection<EventPhoto> photos)
		{
			this.photos = photos;
		}

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			// The given photos replace the search result before any step is added, so the edit
			// steps see them as found photos.
			ViewState.SearchEventPhotosParams.FoundPhotos.ReplaceWithRange(photos);

			// This step is added first, ahead of the session steps.
			add(new DummyViewStep());
			// The steps match the plain edit sequence, without the new-tab group or a search.
			add(new BeginEventPhotosSessionViewStep(true));
			add(new EditEventPhotosViewStep());
			add(new CommitEventPhotosChangesViewStep(true));
			add(new EditEventPhotosNextOperationViewStep());
		}
	}
}
