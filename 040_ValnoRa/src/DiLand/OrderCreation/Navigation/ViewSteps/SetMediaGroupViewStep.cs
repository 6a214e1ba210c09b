/*
 * Builds the media group for the current order when this step runs and stores it on the
 * navigator's view state. A Doc2Print product gets a directory group; any other order gets a photo
 * group.
 */
using System.Linq;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.WindowsApp.Helpers;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SetMediaGroupViewStep : ExecuteRelayJobViewStep
    {
        /// <param name="path">path to photos or null</param>
        public SetMediaGroupViewStep(string path = null)
        {
            this.path = path;
        }

        /// <summary>
        /// Null or empty means the source folder is taken from the view state when the step
        /// executes.
        /// </summary>
        private string path;

        /// <summary>
        /// Only the photo group receives this flag; the Doc2Print group is built without it.
        /// </summary>
        public bool DeleteOriginalSourceFilesAtEndOfOrder { get; set; }

        protected override void OnExecute()
        {
            bool copyLocal = false;
            OrderViewState model = ViewNavigator.ViewState;
            bool showRaw = DiLandApp.Core.Settings.ShowRawFiles;
            ImageExtensionHelper.GetExtensions(showRaw, true);
            DrariNooryMediaGroupAcceptor photoAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(true);
            Order o = model.Order;
            // The selected network shared folder is used only when no path was supplied, and only
            // that source is flagged for local copying before better thumbnails.
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(model.SelectedLocalNetworkComputerSharedFolder))
            {
                path = model.SelectedLocalNetworkComputerSharedFolder;
                copyLocal = true;
            }



            if (model.Doc2PrintProduct != null)
            {
                model.MediaGroup = new Doc2PrintDirectoryMediaGroup(model.Order, path,
                    Helper.GetDoc2PrintProductDirectoryMediaGroupAcceptor(),
                    null) { TryToPresentAllItems = false };
            }
            else
            {
                ViewNavigator.ViewState.MediaGroup = new DrariNooryMediaGroup(o, path, photoAcceptor, null) { CopyLocalBeforeBetterThumb = copyLocal, DeleteOriginalSourceFilesAtEndOfOrder = this.DeleteOriginalSourceFilesAtEndOfOrder };
            }
        }
    }
}
