/*
 * Runs as a job step that prepares each selected photo backed by a file. For each one it writes
 * the rotation into the full file, then generates its reduced file, logging the photo's name
 * before and after.
 */
using System.Windows;

using ValnoRa.DiLand.Library.Domain;

using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class AlviVikPrepareSelectedPhotos : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            Logger.Info("Begin");

            var viewState = ViewNavigator.ViewState;

            // Photo loading is paused while the files are rewritten; the finally block resumes it
            // even when a photo throws and ends the loop early.
            viewState.PhotoLoader.Suspend();

            try
            {
                foreach (var photo in viewState.SelectedPhotos.OfType<FilePhotoItem>())
                {
                    Logger.Info(photo.Name);

                    photo.ApplyRotationOnFullFile();
                    photo.GenerateReducedFile();

                    Logger.Info(photo.Name + " DONE");
                }
            }
            finally
            {
                viewState.PhotoLoader.Resume();
            }

            Logger.Info("End");
        }
    }
}
