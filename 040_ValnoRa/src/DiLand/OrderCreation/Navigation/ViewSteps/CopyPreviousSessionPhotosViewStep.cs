/*
 * Copies photos kept from a previous session; the step is shown only when the view state holds at
 * least one. The job takes the loader and photo collection from the view state. OnInitialize
 * suspends the loader. OnExecute copies each photo with Selected forced true around the Copy call,
 * restores it afterwards, and ticks progress once per photo. So every photo in the collection is
 * copied whatever its selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

using System.Windows.Media.Imaging;
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{

    class CopyPreviousSessionPhotosViewStep : ExecuteJobViewStep
    {

        protected override bool Display()
        {
            return ViewNavigator.ViewState.PreviousSessionPhotos.Count > 0;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png");
        }

        protected override Job GetJob()
        {
            OrderViewState state = ViewNavigator.ViewState;
            return new CopyPreviousSessionPhotosJob(state.PhotoLoader, state.PreviousSessionPhotos);
        }

        protected override string GetMessage()
        {
            return "S_Views_CopyPhotosView_Message";
        }

        internal class CopyPreviousSessionPhotosJob : Job
        {
            private readonly PhotoLoader photoLoader;
            private readonly ICollection<PhotoItem> photos;

            public CopyPreviousSessionPhotosJob(PhotoLoader photoLoader, ICollection<PhotoItem> photos)
            {
                this.photoLoader = photoLoader;
                this.photos = photos;
            }

            protected override int GetProgressMaximum()
            {
                // Progress maximum equals the number of carried-over photos, one tick each in
                // OnExecute.
                return this.photos.Count();
            }

            protected override void OnExecute()
            {
                bool originalSelected;
                foreach (PhotoItem photo in this.photos)
                {
                    CheckStatus(true);
                    // SetSelection viene fatto per assicurare che foto.Copy faccia effettivamente qualcosa
                    // e non lo salti
                    originalSelected = photo.Selected;
                    // The old value is restored right after the copy: a photo that was unselected
                    // goes false to true for Copy, then back to false.
                    photo.Selected = true;
                    photo.Copy();
                    photo.Selected = originalSelected;
                    IncrementProgressValue(1);
                }
            }

            protected override void OnInitialize()
            {
                base.OnInitialize();
                // Unlike CopyPhotosJob there is no null check, so the loader passed in must be
                // set.
                this.photoLoader.Suspend();
            }
        }
    }
}
