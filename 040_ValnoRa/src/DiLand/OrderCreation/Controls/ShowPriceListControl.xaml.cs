/*
 * Shows the default price list read-only: a tree of presentation categories on one side and, for
 * the selected category, each visible product's price tables in the panel sp. The constructor
 * fixes the session, settings, price list and photo source once, builds the tree and selects its
 * first node, which fills the panel through the selection handler. Every product lookup goes
 * through GetVisibility with the same price list and photo source, and IsProductVisible decides
 * both which tree nodes appear and which products are listed. Each product gets up to three tables
 * (per order line, per page, per image), with fee columns shown only when some product in the
 * category has a non-zero fee.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Xpo;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using UserControl = System.Windows.Controls.UserControl;
using Binding = System.Windows.Data.Binding;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	/// <summary>
	/// Interaction logic for ShowPriceListControl.xaml
	/// </summary>
	public partial class ShowPriceListControl :
		UserControl {
		/// <summary>
		/// The four column headers are localized once in the constructor and reused for every
		/// table.
		/// </summary>
		private readonly String fixFeeHeader;
		private readonly String fromQuantityHeader;
		/// <summary>
		/// Switched to PhotosFromHome for that client type; the value is passed to every
		/// GetVisibility call.
		/// </summary>
		private readonly PhotoSource photoSource = PhotoSource.EndUserPhotos;
		private readonly String priceHeader;
		private readonly PriceList priceList;
		private readonly String serviceFeeHeader;
		/// <summary>
		/// Created in the constructor and used to load the settings and, through them, the default
		/// price list.
		/// </summary>
		private readonly Session session;
		private readonly Settings settings;
		
		public ShowPriceListControl() {
			InitializeComponent();
			fromQuantityHeader = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FromQuantity");
			priceHeader = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_Price");
			fixFeeHeader = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_FixFee");
			serviceFeeHeader = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_ServiceFee");
			session = new Session();
			settings = Settings.GetSettings(session);
			priceList = settings.DefaultPriceList;
			if (DiLandApp.Core.SystemSettings.IsVeryHomeClient)
				photoSource = PhotoSource.PhotosFromHome;
			// Must be subscribed before UpdateData selects the first node, otherwise the panel
			// would stay empty on open.
			tv.SelectedItemChanged += WhenSelectedItemChanged;
			Loaded += WhenLoaded;
			UpdateData();
		}

		/// <summary>
		/// Adds the ordered child categories of the given category, not the category itself, and
		/// recurses into each added node. A subcategory is added only if GetAllChildrenByType
		/// yields at least one link to a visible product; otherwise it is skipped together with its
		/// whole subtree.
		/// </summary>
		private void BuildTreeView(ItemsControl parent, PresentationCategory category) {
			foreach (var subCategory in category.Children.OfType<PresentationCategory>().OrderBy(x => x.Position)) {
				var productPresentationLinks =
					subCategory.GetAllChildrenByType<ProductPresentationLink>(false).OrderBy(x => x.Position).Where(
						x => IsProductVisible(x.Product)).ToList();
				if (productPresentationLinks.Count > 0) {
					var text = subCategory.GetTranslatedString(LocManager.CurrentLanguage, "Name", subCategory.Header);
					var subTreeViewItem = new TreeViewItem {
						Header = text,
						IsExpanded = true,
						Tag = subCategory
					};
					parent.Items.Add(subTreeViewItem);
					BuildTreeView(subTreeViewItem, subCategory);
				}
			}
		}

		

		/// <summary>
		/// Builds one table for one price type: quantity and price columns always, fee columns on
		/// request, money formatted as currency in the current thread culture. Prices are sorted by
		/// FromQuantity ascending. An empty Grid stands in when the product has no price of this
		/// type, so the panel still gets a cell. An empty header yields the bare list with a full
		/// margin; otherwise it is wrapped in a headed control with a half margin.
		/// </summary>
		private FrameworkElement GetPricesControl(Product p, String header, PriceList priceList, PhotoSource source,
			ProductPriceType type, Boolean showFixFee, Boolean showServiceFee) {
			var culture = Thread.CurrentThread.CurrentCulture;
			var gv = new GridView();
			var fullMargin = (Thickness) FindResource("FullMargin");
			var halfMargin = (Thickness) FindResource("HalfMargin");
			var negatedHalfMargin = (Thickness) FindResource("NegativeHalfMargin");
			gv.Columns.Add(new GridViewColumn {Header = fromQuantityHeader, DisplayMemberBinding = new Binding("FromQuantity")});
			gv.Columns.Add(new GridViewColumn
			               	{Header = priceHeader, DisplayMemberBinding = new Binding("Price") {StringFormat = "C", ConverterCulture = culture}});
			if (showFixFee)
				gv.Columns.Add(new GridViewColumn
				               	{
				               		Header = fixFeeHeader,
				               		DisplayMemberBinding = new Binding("FixFee") {StringFormat = "C", ConverterCulture = culture}
				               	});
			if (showServiceFee)
				gv.Columns.Add(new GridViewColumn
				               	{
				               		Header = serviceFeeHeader,
				               		DisplayMemberBinding = new Binding("ServiceFee") {StringFormat = "C", ConverterCulture = culture}
				               	});
			var productVisibility = p.GetVisibility(priceList, source);
			var productPrices =
				productVisibility.Prices.Where(x => x.ProductPriceType == type).OrderBy(x => x.FromQuantity).ToList();
			if (productPrices.Count == 0)
				return new Grid();
			var lv = new ListView {View = gv, ItemsSource = productPrices, FontSize = 16};
			if (String.IsNullOrEmpty(header)) {
				lv.Margin = fullMargin;
				return lv;
			}
			return new HeaderedContentControl{Header = header, Content = lv, Margin = halfMargin};
		}

		/// <summary>
		/// Fills a one-row, three-column panel with up to three tables, one per supported price
		/// type. A header is blanked when its type is the only one the product supports; for
		/// example a product with per-page prices only gets a single table without heading. The
		/// panel's negative half margin sits against the half margin each headed table carries.
		/// </summary>
		private FrameworkElement GetProductPricesControl(Product p, Boolean showFixFee, Boolean showServiceFee) {
			var fullMargin = (Thickness) FindResource("FullMargin");
			var halfMargin = (Thickness) FindResource("HalfMargin");
			var negatedHalfMargin = (Thickness) FindResource("NegativeHalfMargin");
			var pricesPanel = new UniformGrid()
			                  	{Rows = 1, Columns = 3, Margin = negatedHalfMargin};
			if (p.SupportsPricesPerOrderLine) {
				var text = LocManager.GetString("S_Product_PricesPerOrderLine");
				if (!p.SupportsPricesPerPage && !p.SupportsPricesPerImage)
					text = String.Empty;
				pricesPanel.Children.Add(GetPricesControl(p, text, priceList, photoSource, ProductPriceType.PerOrderLineQuantity, showFixFee, showServiceFee));
			}
			if (p.SupportsPricesPerPage) {
				var text = LocManager.GetString("S_Product_PricesPerPage");
				if (!p.SupportsPricesPerOrderLine && !p.SupportsPricesPerImage)
					text = String.Empty;
				pricesPanel.Children.Add(GetPricesControl(p, text, priceList, photoSource, ProductPriceType.PerPageQuantity, showFixFee, showServiceFee));
			}
			// Per-image prices need both the system-wide setting and the product flag.
			if (DiLandApp.Core.SystemSettings.SupportsPricesPerImage && p.SupportsPricesPerImage) {
				var text = LocManager.GetString("S_Product_PricesPerImage");
				if (!p.SupportsPricesPerOrderLine && !p.SupportsPricesPerPage)
					text = String.Empty;
				pricesPanel.Children.Add(GetPricesControl(p, text, priceList, photoSource, ProductPriceType.PerImageQuantity, showFixFee, showServiceFee));
			}
			return pricesPanel;
		}

		/// <summary>
		/// Any failed check hides the product: not computed visible, not activated or visible under
		/// this price list and photo source, no prices, or an output channel that is unavailable
		/// while availability must be checked.
		/// </summary>
		private Boolean IsProductVisible(Product p) {
			if (!p.ComputedVisible)
				return false;
			var productVisibility = p.GetVisibility(priceList, photoSource);
			if (!productVisibility.Activated)
				return false;
			if (!productVisibility.Visible)
				return false;
			if (productVisibility.Prices.Count == 0)
				return false;
			//If all prices are ZERO it is not shown
			if (productVisibility.Prices.All(x => x.Price == 0 && x.FixFee == 0 && x.ServiceFee == 0))
				return false;
			if (DiLandApp.Core.HasToVerifyOutputProfileAvailability() &&
			    !OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid))
				return false;
			return true;
		}

		private void UpdateData() {
			BuildTreeView(tv, settings.DefaultProductPresentationCategory);
			// Selecting the first top-level node raises SelectedItemChanged, which fills the price
			// panel.
			if (tv.Items.Count > 0) {
				var first = tv.Items[0] as TreeViewItem;
				if (first != null) first.IsSelected = true;
			}
		}

		/// <summary>
		/// Once the control is loaded, its dialog is expanded to maximum size.
		/// </summary>
		private void WhenLoaded(Object sender, RoutedEventArgs e) {
			DialogControl.ExpandToMax(this);
		}

		/// <summary>
		/// Clears the panel and rebuilds it for the newly selected category.
		/// </summary>
		private void WhenSelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e) {
			var fullMargin = (Thickness) FindResource("FullMargin");
			var halfMargin = (Thickness) FindResource("HalfMargin");
			var negatedHalfMargin = (Thickness) FindResource("NegativeHalfMargin");
			sp.Children.Clear();
			var treeViewItem = e.NewValue as TreeViewItem;
			var category = treeViewItem.Tag as PresentationCategory;
			if (category != null) {
				var categoryProducts =
					category.GetSortedChildren().OfType<ProductPresentationLink>().Select(x => x.Product).ToList();
				// Products come from the direct sorted links first; only when there are none does
				// it fall back to the links from GetAllChildrenByType ordered by Position.
				if (categoryProducts.Count == 0) {
					categoryProducts = category.GetAllChildrenByType<ProductPresentationLink>(false).OrderBy(x => x.Position).Select(
						x => x.Product).ToList();
				}
				var visibilities = categoryProducts.Select(x => x.GetVisibility(priceList, photoSource));
				// The fee flags are taken over all products in the category, hidden ones included,
				// so every table shares the same columns; one product with ServiceFee 1 gives
				// every table a service-fee column.
				var hasFixFee = visibilities.Any(x => x.Prices.Any(y => y.FixFee > 0));
				var hasServiceFee = visibilities.Any(x => x.Prices.Any(y => y.ServiceFee > 0));
				// Each visible product gets an orange 24-point title with its size name, followed
				// by its price panel.
				foreach (var product in categoryProducts.Where(x => IsProductVisible(x))) {
					sp.Children.Add(new TextBlock {
						Text = product.NameInCentimetersOrInches,
						Margin = halfMargin,
						Foreground = Brushes.Orange,
						FontSize = 24
					});
					sp.Children.Add(GetProductPricesControl(product, hasFixFee, hasServiceFee));
				}
			}
		}
	}
}
