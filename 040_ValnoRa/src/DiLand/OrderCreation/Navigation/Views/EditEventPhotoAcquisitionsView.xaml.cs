/*
 * Shows the current event's photo acquisitions in a list, newest first, and offers two commands on
 * the selected rows: deleting them (also bound to the Delete key) and opening a photo-editing
 * task. The view manager calls UpdateData to fill the list, and both commands refresh or read that
 * list.
 */
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public partial class EditEventPhotoAcquisitionsView : UserControl
	{
		private CommandRegistry registry;
		private UnitOfWorkViewManager viewManager;

		public EditEventPhotoAcquisitionsView()
		{
			InitializeComponent();
			// UpdateData is handed over as the callback that reloads the list from the manager's
			// unit of work.
			viewManager = new UnitOfWorkViewManager(this, null, UpdateData, true);
			registry = new CommandRegistry(this);

			registry.Register("EditPhotos", EditPhotos);
			registry.Register("DeleteItems", DeleteItems, new KeyGesture(Key.Delete));
		}

		private void DeleteItems()
		{
			if (PhotoAcquisitionsListView.SelectedItems.Count > 0)
			{
				ViewUtils.ShowConfirmation(this, "S_Config_DeleteSelectedItems", () =>
				{
					bool erroes = false;
					// Rows that refuse deletion are skipped and only raise the flag, so the other
					// rows are still deleted.
					foreach (EventPhotoAcquisition photoAcquisition in PhotoAcquisitionsListView.SelectedItems)
					{
						if(photoAcquisition.CanDelete())
						{
							photoAcquisition.Delete();
						}
						else
						{
							erroes = true;
						}
					}
					// The commit runs even when some rows were skipped, so a partial deletion is
					// saved.
					viewManager.UnitOfWork.CommitChanges();
					// Exported once, after the commit, so the exported photos leave out the deleted sessions.
					DiLandApp.Core.Server.ExportPhotos();
					UpdateData();

					if(erroes)
					{
						ViewUtils.DisplayMessage(this, "S_Config_CannotDeleteSingleItem");
					}
				});
			}
		}

		private void EditPhotos()
		{
			List<EventPhoto> photos = new List<EventPhoto>();
			// Only keys are taken from the selection; each acquisition is then loaded again from
			// the navigator's view-state unit of work. For example, two selected acquisitions with
			// 3 and 2 photos give the task 5 photos.
			List<int> oids = new List<int>();
			foreach (EventPhotoAcquisition photoAcquisition in PhotoAcquisitionsListView.SelectedItems)
			{
				oids.Add(photoAcquisition.Oid);
			}

			var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

			foreach (int oid in oids)
			{
				var eventPhotoAcquisition = viewNavigator.ViewState.UnitOfWork.GetObjectByKey<EventPhotoAcquisition>(oid);
				photos.AddRange(eventPhotoAcquisition.Photos);
			}

			viewNavigator.StartTask(new EditSpecifiedPhotosViewTask(photos));
		}

		private void UpdateData()
		{
			var settings = Settings.GetSettings(this.viewManager.UnitOfWork);
			var currentEvent = settings.CurrentEvent;
			// ToList takes a snapshot, so the list changes only when UpdateData runs again.
			this.PhotoAcquisitionsListView.ItemsSource = currentEvent.PhotoAcquisitions.OrderByDescending(x => x.CreatedOn).ToList();
		}
	}
}
