/*
 * Lets the user pick EasyPrint products, loaded through the given unit of work and sorted by name,
 * and refuses confirmation while nothing is selected. Confirm, from IConfirmable, returns true
 * once any product is selected. On an empty selection it shows a warning and returns false.
 */
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for GenerateEasyPrintTestOrdersControl.xaml
    /// </summary>
    public partial class GenerateEasyPrintTestOrdersControl : UserControl, IConfirmable
    {
        private readonly CommandRegistry commandRegistry;

        public GenerateEasyPrintTestOrdersControl()
        {
            InitializeComponent();
        }

        public GenerateEasyPrintTestOrdersControl(UnitOfWork unitOfWork) : this()
        {
            ProductsListBox.ItemsSource = new XPCollection<EasyPrintProduct>(unitOfWork).OrderBy(x => x.Name);
            ProductsListBox.DisplayMemberPath = "Name";
            // The SelectAll and UnselectAll commands are registered on this control and call the
            // list box's own selection methods, with null passed in the third argument.
            commandRegistry = new CommandRegistry(this);
            commandRegistry.Register("SelectAll", () => ProductsListBox.SelectAll(), null);
            commandRegistry.Register("UnselectAll", () => ProductsListBox.UnselectAll(), null);
        }

        public bool Confirm()
        {
            if (ProductsListBox.SelectedItems.Count > 0)
            {
                return true;
            }

            ViewUtils.DisplayMessage(this, "Selezionare almeno un prodotto!", null);
            return false;
        }
    }
}
