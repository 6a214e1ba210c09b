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
	/// Task di visualizzazione associato all'azione di stampa del materiale fotografico specificato.
	/// </summary>
	internal class ProcessSpecifiedEventPhotosViewTask : SpecifiedEventPhotosViewTask
	{
		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="ProcessSpecifiedEventPhotosViewTask"/>.
		/// </summary>
		/// <param name="photos">Array delle foto da processare.</param>
		public ProcessSpecifiedEventPhotosViewTask(ICollection<EventPhoto> photos) : base(photos)
		{
		}

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		protected override void AddViewStepsForSpecifiedPhotos(Action<ViewStep<OrderViewState>> add)
		{
			// This step is added first, before the processing parameters.
			add(new DummyViewStep());
			// The steps match the plain print sequence but skip the search, because the base class
			// has already set the found photos.
			add(new ProcessEventPhotosParametersViewStep());
			add(new InsertProcessEventPhotosTitleViewStep());
			add(new ProcessingEventPhotosViewStep());
			add(new ProcessEventPhotosNextOperationViewStep());
		}
	}
}
