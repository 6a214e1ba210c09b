/*
 * Next-operation step that offers a single operation, which opens a directory picker keyed by the
 * id the caller supplies. When a directory is chosen, it is stored in the view state and the
 * navigator moves to the next view. When the dialog returns null, nothing changes and the step
 * stays open. The caller also supplies the message the step shows. Common operations and the
 * built-in next button are hidden.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectDirectoryViewStep : NextOperationViewStep
    {
        private readonly string message;
        private readonly string usedDirectoryId;

        public SelectDirectoryViewStep(string message, string usedDirectoryId)
        {
            this.message = message;
            this.usedDirectoryId = usedDirectoryId;
            this.DisplayButtonBar = true;
            // The built-in next button is hidden; only the select-directory operation below
            // advances, and only after a directory has been picked.
            this.ForceHideActivateNextViewButton = true;
            this.Title = "S_Views_SelectDirectory_Title";
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
        }

        protected override string GetMessage()
        {
            return this.message;
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Views_NextOperations_SelectDirectory", () =>
            {
                // A null return from the dialog skips both the state update and the navigation.
                DirectoryInfoEx directory = DialogUtils.SelectDirectory(this.usedDirectoryId);
                if (directory != null)
                {
                    this.ViewNavigator.ViewState.SelectedDirectory = directory;
                    this.ViewNavigator.ActivateNextView();
                }
            });
        }

    }
}
