/*
 * Asks the operator to pick the source folder for event numbering when the event contact sheet
 * product uses manual folder selection. The single operation opens a folder dialog. An existing
 * folder is stored both in the view state and on the order, and the flow then moves on.
 * PerformArchiveForEventsJobViewStep later reads the view-state folder.
 */
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Properties;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEventNumberingFolderViewStep : NextOperationViewStep
    {
        public SelectEventNumberingFolderViewStep()
        {
            Title = "S_Views_SelectEventNumberingFolder_Title";
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as EventContactSheetProduct;
            // The step is skipped only when both the view-state folder and the order's saved path
            // are set; if either is missing, the step is shown again.
            var hasEventNumberingManualFolder = state.EventNumberingManualFolder != null && state.Order.EventNumberingManualFolder.HasContent();
            return product != null && product.FolderSelection == EventContactSheetProductFolderSelection.Manual && !hasEventNumberingManualFolder;
        }

        protected override string GetMessage()
        {
            return string.Empty;
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Views_SelectEventNumberingFolder_Message", () =>
            {
                SelectFolder();
            });
        }

        private void SelectFolder()
        {
            var folder = ValnoRa.Base.Utils.DialogUtils.SelectDirectory();
            // Cancelling the dialog, or picking a folder that does not exist, keeps the step open
            // with nothing changed.
            if (folder != null && folder.Exists)
            {
                ViewNavigator.ViewState.EventNumberingManualFolder = folder;
                ViewNavigator.ViewState.Order.EventNumberingManualFolder = folder.FullName;
                ViewNavigator.ActivateNextView();
            }
        }
    }
}
