/*
 * Resets the photo source after a session. When products are being added, it carries the selected
 * photos into a fresh loader inside a hidden group.
 */
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class UpdatePreviousPhotoSourceSessionsViewStep : ExecuteRelayJobViewStep
	{
		protected override bool Display()
		{
			return ViewNavigator.ViewState.PhotoLoader != null;
		}

		protected override void OnExecute()
		{
			var viewState = ViewNavigator.ViewState;
			if (viewState.IsAddingProducts)
			{
				// The selected photos are collected into a list before the reset, so they remain
				// reachable afterwards.
				var photos = viewState
					.PhotoLoader.Items
					.FilterByType<PhotoItem>()
					.Where(x => x.Selected)
					.ToList();

				viewState.ResetPhotoSource();
				if (photos.Count > 0)
				{
					// Each photo is copied before a new loader is created and started; a hidden
					// group then begins the new session with them selected.
					photos.ForEach(x => x.Copy());

					viewState.CreatePhotoLoader();
					viewState.PhotoLoader.Start();

					var group = new ListMediaGroup(null, string.Empty, photos.Cast<MediaItem>().ToList()) { Visible = false };
					viewState.PhotoLoader.BeginSession(group, selected: true, asVirtual: false);
				}
			}
			else
				viewState.ResetPhotoSource();
		}
	}
}
