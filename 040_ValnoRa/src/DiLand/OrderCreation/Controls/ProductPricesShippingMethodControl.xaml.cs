/*
 * Lists and edits the prices one product has for one shipping method, saving through the shared
 * unit of work. The constructor sets the labels, registers Add and Remove, and loads the grid.
 * Each add or remove commits and then rebuilds the grid from a fresh query. Cell edits commit the
 * row and save when editing ends, and losing focus saves again.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class ProductPricesShippingMethodControl : UserControl
    {
        private readonly CommandRegistry commandRegistry;
        private readonly ShippingMethod method;
        private readonly Product product;
        private readonly UnitOfWork unitOfWork;

        /// <summary>
        /// Stops the CellEditEnding event that a row commit raises again from committing once more.
        /// </summary>
        private bool isManualEditCommit;

        public ProductPricesShippingMethodControl()
        {
            InitializeComponent();
        }

        public ProductPricesShippingMethodControl(UnitOfWork unitOfWork, Product product, ShippingMethod method)
            : this()
        {
            this.unitOfWork = unitOfWork;
            this.product = product;
            this.method = method;

            DescriptionTextBlock.Text = LocManager.GetString("S_Config_ShippingMethods_SingularName") + ": " + method.Name;
            FromQuantityColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FromQuantity");
            PriceColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_Price");
            FixFeeColumn.Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FixFee");
            
            commandRegistry = new CommandRegistry(this);
            commandRegistry.Register("Add", AddPrice);
            commandRegistry.Register("Remove", RemovePrice);
            UpdateData();
        }

        /// <summary>
        /// Queries every ShippingMethodPrice in the unit of work, keeps those for this product and
        /// method, and sorts them by FromQuantity into a list. The grid shows that list, not a live
        /// collection, so the grid changes only when this runs.
        /// </summary>
        public void UpdateData()
        {
            PricesDataGrid.ItemsSource = new XPCollection<ShippingMethodPrice>(unitOfWork)
                .Where(x => x.Product == product && x.ShippingMethod == method)
                .OrderBy(x => x.FromQuantity)
                .ToList();
        }

        private void AddPrice()
        {
            // The new price is added to both the product's and the method's collections, so it
            // matches the filter in UpdateData and appears after the reload.
            var shippingMethodPrice = new ShippingMethodPrice(unitOfWork);
            product.ShippingMethodPrices.Add(shippingMethodPrice);
            method.Prices.Add(shippingMethodPrice);

            unitOfWork.CommitChanges();
            UpdateData();
        }

        private void RemovePrice()
        {
            if (PricesDataGrid.SelectedCells.Count > 0)
            {
                // Only the row of the first selected cell is deleted, and only if that item is a
                // DomainObject.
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
                // This commit raises CellEditEnding again, and the set flag makes that nested call
                // only save.
                grid.CommitEdit(DataGridEditingUnit.Row, true);
                isManualEditCommit = false;
            }
            unitOfWork.CommitChanges();
        }

        private void WhenDataGridGotFocus(object sender, RoutedEventArgs e)
        {
            // Starts editing as soon as a cell itself takes focus.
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
