/*
 * Shows, for one product and one price list, a tab per photo source, and each tab holds a
 * ProductVisibilityControl built from the product's visibility for that price list and source. The
 * full constructor stores the product and price list first, then picks which sources get a tab
 * from the system settings. Each AddPage call reads those two fields to build its tab's content.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for ProductPriceListProcessView.xaml
    /// </summary>
    public partial class ProductPriceListProcessView : UserControl
    {
        private readonly PriceList priceList;
        private readonly Product product;

        /// <summary>
        /// Only loads the XAML, so product and priceList stay null and no tabs are added.
        /// </summary>
        public ProductPriceListProcessView()
        {
            this.InitializeComponent();

        }

        public ProductPriceListProcessView(Product product, PriceList priceList, ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager locManager)
            : this()
        {
            this.product = product;
            this.priceList = priceList;
            // AlviVik systems show only the end-user photo source. Other systems also show event
            // photos, plus photos from home when SelvaLor is enabled.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                this.AddPage(locManager.GetString("S_Config_ProductPriceList_EndUserPhotos"), PhotoSource.EndUserPhotos);
            }
            else
            {
                this.AddPage(locManager.GetString("S_Config_ProductPriceList_EndUserPhotos"), PhotoSource.EndUserPhotos);
                this.AddPage(locManager.GetString("S_Config_ProductPriceList_EventsPhotos"), PhotoSource.EventsPhotos);
                if (DomainHelper.IsSelvaLorEnabled())
                {
                    // Both branches add the same PhotosFromHome source and differ only in the
                    // localization key used for the tab header.
                    if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                        this.AddPage(locManager.GetString("my-Fotoflex"), PhotoSource.PhotosFromHome);

                    else this.AddPage(locManager.GetString("S_Config_ProductPriceList_PhotosFromHome"), PhotoSource.PhotosFromHome);
                }
            }
        }

        /// <summary>
        /// Appends one tab at the end of PhotoSourcesTabControl, so tabs appear in the order the
        /// constructor adds them.
        /// </summary>
        private void AddPage(string header, PhotoSource photoSource)
        {
            this.PhotoSourcesTabControl.Items.Add(new TabItem
                                                      {
                                                          Header = header,
                                                          Content = new ProductVisibilityControl(this.product.GetVisibility(this.priceList, photoSource))
                                                      }
                );
        }
    }
}
