/*
 * Builds the step sequence for receiving photos by email. It yields
 * ChangeEmailPhotoSourceDownloaderFrequency with true before the directory-key step and with false
 * after it, then extracts attachments into the shared Bluetooth directory and sets the media group
 * on that directory.
 */
using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class EmailPhotoSource : PhotoSource
    {
        #region Public Properties

        public override bool AutoSelectPhotos
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Email"; }
        }

        #endregion

        #region Public Methods

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // Because this is an iterator, this line runs only when enumeration starts, so the
            // directory is looked up then and not when GetViewSteps is called.
            var bdir = DiLandApp.Core.FileSystemEntries.BluetoothDirectory;

            yield return new ChangeEmailPhotoSourceDownloaderFrequency(true);
            yield return new InsertEmailPhotoSourceDirectoryKeyViewStep();
            yield return new ChangeEmailPhotoSourceDownloaderFrequency(false);
            yield return new ExtractEmailPhotoSourceAttahcmentsViewStep(bdir.FullName);
            yield return new SetMediaGroupViewStep(bdir.FullName);
        }

        #endregion
    }
}
