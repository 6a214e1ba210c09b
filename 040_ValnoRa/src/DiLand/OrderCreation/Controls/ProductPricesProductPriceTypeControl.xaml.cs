/*
 * Shows and edits the prices of one price type for a product visibility in a data grid, saving
 * each change through the shared unit of work. The constructor sets the header and column labels,
 * registers the Add and Remove commands, and then loads the grid through UpdateData. Add and
 * Remove change the domain objects, commit, and reload. Cell edits commit when editing ends and
 * again when the grid loses focus. The grid holds a sorted list snapshot, so a change made
 * elsewhere shows only after UpdateData runs again.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class ProductPricesProductPriceTypeControl : UserControl
    {
        private readonly CommandRegistry commandRegistry;
        private readonly ProductPriceType type;
        private readonly UnitOfWork unitOfWork;
        private readonly ProductVisibility visibility;

        /// <summary>
        /// Set while this control commits the row itself, so the CellEditEnding event that this
        /// commit raises again does not start another commit.
        /// </summary>
        private bool isManualEditCommit;

        /// <summary>
        /// Only builds the visual tree and leaves the fields unset, and UpdateData needs them, so
        /// real use goes through the other constructor.
        /// </summary>
        public ProductPricesProductPriceTypeControl()
        {
            InitializeComponent();
        }

        public ProductPricesProductPriceTypeControl(ProductVisibility visibility, ProductPriceType type, UnitOfWork unitOfWork)
            : this()
        {
            this.visibility = visibility;
            this.type = type;
            this.unitOfWork = unitOfWork;

            DescriptionTextBlock.Text = LocManager.GetString(GetHeaderByProductPriceType(visibility.Product, type));

            commandRegistry = new CommandRegistry(this);
            commandRegistry.Register("Add", AddPrice);
            commandRegistry.Register("Remove", RemovePrice);
            
            FromQuantityColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FromQuantity");
            PriceColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_Price");
            FixFeeColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FixFee");
            ServiceFeeColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_ServiceFee");

            // When the IsIxvonoQuickLab system setting is on, the fix fee column is hidden.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                FixFeeColumn.Visibility = Visibility.Collapsed;
            }

            UpdateData();
        }

        /// <summary>
        /// Reloads the visibility and its prices from the store, keeps only this price type and
        /// orders the rows by FromQuantity. For example, rows starting at 50 and 10 show as 10,
        /// then 50.
        /// </summary>
        public void UpdateData()
        {
            visibility.Reload();
            visibility.Prices.Reload();
            PricesDataGrid.ItemsSource = visibility.Prices.Where(x => x.ProductPriceType == type).OrderBy(x => x.FromQuantity).ToList();
        }

        private void AddPrice()
        {
            visibility.AddPrice(10, type);
            unitOfWork.CommitChanges();
            UpdateData();
        }

        /// <summary>
        /// Picks the localization key. PerPageQuantity uses the per-order-line key when the product
        /// does not support per-order-line prices, and any type not listed gets the per-image key.
        /// </summary>
        private string GetHeaderByProductPriceType(Product product, ProductPriceType type)
        {
            switch (type)
            {
                case ProductPriceType.PerOrderLineQuantity:
                    return "S_Product_PricesPerOrderLine";
                case ProductPriceType.PerPageQuantity:
                    return product.SupportsPricesPerOrderLine ? "S_Product_PricesPerPage" : "S_Product_PricesPerOrderLine";
                default:
                    return "S_Product_PricesPerImage";
            }
        }

        private void RemovePrice()
        {
            if (PricesDataGrid.SelectedCells.Count > 0)
            {
                // Only the row of the first selected cell is removed. An item that is not a
                // DomainObject is left alone.
                var selectedCell = PricesDataGrid.SelectedCells.First();
                var domainObject = selectedCell.Item as DomainObject;
                if (domainObject != null)
                {
                    domainObject.Delete();
                    unitOfWork.CommitChanges();
                    UpdateData();
                }
            }
        }

        private void WhenDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (!isManualEditCommit)
            {
                isManualEditCommit = true;
                var grid = (DataGrid)sender;
                // Commits the whole row, not just the cell, before the unit of work is saved
                // below.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                isManualEditCommit = false;
            }
            unitOfWork.CommitChanges();
        }

        private void WhenDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            // The type must match exactly: editing starts only when focus lands on a DataGridCell
            // itself, so one click or tab into a cell opens it for editing.
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                var grid = (DataGrid)sender;
                grid.BeginEdit(e);
            }
        }

        private void WhenDataGridLostFocus(object sender, RoutedEventArgs e)
        {
            unitOfWork.CommitChanges();
        }
    }
}
