/*
 * Builds one editable row for a product's visibility record and writes each change straight to the
 * database. The constructor fills in the visible flag, shows or hides the override option based on
 * where the product's default channel takes prices from, and adds one child price control per
 * supported price type and per shipping method. Copy and paste commands share one static copied
 * record across all rows. A paste copies prices and shipping-method prices into this row, commits,
 * and refreshes every child control.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public partial class ProductPricesLineControl : UserControl
	{
		private readonly CommandRegistry commandRegistry;
		private readonly UnitOfWork unitOfWork;
		private readonly ProductVisibility visibility;
		/// <summary>
		/// Static, so a copy made in one row can be pasted into any other row.
		/// </summary>
		private static ProductVisibility copiedVisibility;

		public ProductPricesLineControl()
		{
			InitializeComponent();
		}

		public ProductPricesLineControl(ProductVisibility visibility, UnitOfWork unitOfWork):
			this()
		{
			this.visibility = visibility;
			this.unitOfWork = unitOfWork;
			this.VisibleCheckBox.IsChecked = this.visibility.Visible;

			var outputChannel = visibility.Product.DefaultOutputProfileChannel;
			if (outputChannel != null)
			{
				// With server-only prices the override option is removed. A missing channel or any
				// other source leaves the XAML defaults in place.
				if (outputChannel.ProductPriceSource == ProductPriceSource.Server)
				{
					this.OverrideServerPricesCheckBox.Visibility = Visibility.Collapsed;
				}
				else if (outputChannel.ProductPriceSource == ProductPriceSource.ServerAndLocal)
				{
					this.OverrideServerPricesCheckBox.Visibility = Visibility.Visible;
					if (this.visibility.OverrideServerProductPrices)
					{
						this.OverrideServerPricesCheckBox.IsChecked = true;
						this.OverriddenPricesPanel.Visibility = Visibility.Visible;
					}
					else
					{
						// Hidden keeps the panel's layout space, unlike Collapsed.
						this.OverriddenPricesPanel.Visibility = Visibility.Hidden;
					}
				}
			}

			this.commandRegistry = new CommandRegistry(this);
			this.commandRegistry.Register("CopyPrices", this.CopyPrices);
			this.commandRegistry.Register("PastePrices", this.PastePrices);

			var prod = visibility.Product;
			this.ProductNameTextBlock.Text = prod.NameInCentimetersOrInches;
			this.ProductSourceNameTextBlock.Text = prod.OutputProfileChannelName;

			if (prod.SupportsPricesPerOrderLine)
			{
				var control = new ProductPricesProductPriceTypeControl(visibility, ProductPriceType.PerOrderLineQuantity, unitOfWork);
				this.PricesPanel.Children.Add(control);
			}

			if (prod.SupportsPricesPerPage)
			{
				ProductPricesProductPriceTypeControl control = new ProductPricesProductPriceTypeControl(visibility, ProductPriceType.PerPageQuantity, unitOfWork);
				this.PricesPanel.Children.Add(control);
			}

			// Per-image prices need both the global system setting and product support.
			if (DiLandApp.Core.SystemSettings.SupportsPricesPerImage && prod.SupportsPricesPerImage)
			{
				ProductPricesProductPriceTypeControl control = new ProductPricesProductPriceTypeControl(visibility, ProductPriceType.PerImageQuantity, unitOfWork);
				this.PricesPanel.Children.Add(control);
			}

			var shippingMethods = prod.GetAllShippingMethods();
			foreach (var shippingMethod in shippingMethods)
			{
				var control = new ProductPricesShippingMethodControl(this.unitOfWork, prod, shippingMethod);
				this.PricesPanel.Children.Add(control);
			}
		}

		private void CopyPrices()
		{
			copiedVisibility = this.visibility;
		}

		private void PastePrices()
		{
			// A paste is skipped if nothing has been copied, if the copy is this same record, or
			// if the two records belong to different sessions.
			if (copiedVisibility != null && !object.ReferenceEquals(copiedVisibility, this.visibility) && 
				object.ReferenceEquals(((PersistentBase)copiedVisibility).Session, ((PersistentBase)this.visibility).Session))
			{
				copiedVisibility.CopyPrices(this.visibility);
				this.visibility.Product.CopyShippingMethodPricesFrom(copiedVisibility.Product);
				this.unitOfWork.CommitChanges();

				foreach (var control in this.PricesPanel.Children.OfType<ProductPricesProductPriceTypeControl>())
				{
					control.UpdateData();
				}

				foreach (var control in this.PricesPanel.Children.OfType<ProductPricesShippingMethodControl>())
				{
					control.UpdateData();
				}
			}
		}

		private void WhenOverrideServerPricesCheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			// An indeterminate (null) checkbox state counts as false.
			this.visibility.OverrideServerProductPrices = this.OverrideServerPricesCheckBox.IsChecked.GetValueOrDefault() && this.OverrideServerPricesCheckBox.IsChecked.HasValue;
			this.unitOfWork.CommitChanges();
			if (this.visibility.OverrideServerProductPrices)
			{
				this.OverriddenPricesPanel.Visibility = Visibility.Visible;
			}
			else
			{
				this.OverriddenPricesPanel.Visibility = Visibility.Hidden;
			}
		}

		private void WhenVisibleCheckBoxClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// A null checkbox state always writes false, even when it matches nothing stored.
			if (this.visibility.Visible != this.VisibleCheckBox.IsChecked || this.VisibleCheckBox.IsChecked == null)
			{
				this.visibility.Visible = this.VisibleCheckBox.IsChecked.GetValueOrDefault() && this.VisibleCheckBox.IsChecked.HasValue;
				this.unitOfWork.CommitChanges();
			}
		}
	}
}
