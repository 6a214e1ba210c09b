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
	/// Task di visualizzazione associato all'azione di esportazione del materiale fotografico specificato.
	/// </summary>
	internal class ExportSpecifiedEventPhotosViewTask : SpecifiedEventPhotosViewTask
	{
		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="ExportSpecifiedEventPhotosViewTask"/>.
		/// </summary>
		/// <param name="photos">Array delle foto da esportare.</param>
		public ExportSpecifiedEventPhotosViewTask(ICollection<EventPhoto> photos) : base(photos)
		{
		}

		/// <summary>
		/// Aggiunge i <see cref="ViewStep{OrderViewState}"/> da richiamare per la visualizzazione corrente.
		/// </summary>
		/// <param name="add">Metodo da richiamare per il processamento dei <see cref="ViewStep{OrderViewState}"/> aggiunti.</param>
		protected override void AddViewStepsForSpecifiedPhotos(Action<ViewStep<OrderViewState>> add)
		{
			// This step is added first, before the export parameters.
			add(new DummyViewStep());
			// The steps match the plain export sequence, but with no search, because the photos
			// are already set.
			add(new ExportEventPhotosParametersViewStep());
			add(new ExportingEventPhotosViewStep());
			add(new ExportEventPhotosNextOperationViewStep());
		}
	}
}
