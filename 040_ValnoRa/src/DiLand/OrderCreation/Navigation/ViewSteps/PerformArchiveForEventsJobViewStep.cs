/*
 * Runs the archive job for event contact sheet orders that have event numbering enabled.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PerformArchiveForEventsJobViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as EventContactSheetProduct;
            return product != null && product.EventNumberingEnabled;
        }

        protected override Job GetJob()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as EventContactSheetProduct;
            DirectoryInfoEx folder;
            // A folder picked in SelectEventNumberingFolderViewStep takes precedence; otherwise
            // the product's event directory is wrapped. GetJob relies on Display having confirmed
            // that the product is an EventContactSheetProduct.
            if (state.EventNumberingManualFolder != null)
            {
                folder = state.EventNumberingManualFolder;
            }
            else
            {
                folder = new DirectoryInfoEx(product.EventDirectory, true);
            }
            return new ArchiveForEventsJob(state.Order.Oid, folder);
        }
    }
}
