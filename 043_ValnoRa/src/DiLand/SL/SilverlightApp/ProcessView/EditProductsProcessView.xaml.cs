/*
 * A Silverlight control for choosing a product category, then a product in it, and editing that
 * product's fields in a dialog. Categories are loaded in the constructor. Picking a category fills
 * the product list and reselects the last edited product by its remembered id, or else the first
 * product. Editing opens a dialog: its first callback saves the products of every category, and
 * its second reloads the categories and reselects the one that holds the edited product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;


namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class EditProductsProcessView : UserControl
    {
        List<ProductCategory> categories;
        /// <summary>
        /// Id of the last product opened for editing; while empty, picking a category selects its
        /// first product.
        /// </summary>
        string currentProductId="";

        public EditProductsProcessView()
        {
            InitializeComponent();

            categories = DiLandApp.Core.GetProducts();
            CategoriesListBox.ItemsSource = categories;
            CategoriesListBox.DisplayMemberPath = "Name";
            ProductsListBox.DisplayMemberPath = "Name";
            Loaded += WhenLoaded;
        }


        /// <summary>
        /// Always returns true, with no check.
        /// </summary>
        public bool Confirm()
        {

            return true;
        }



        private void CategoriesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var category=(ProductCategory)CategoriesListBox.SelectedItem;
            if (category != null)
            {
                ProductsListBox.ItemsSource = category.Products;
                // When the remembered id matches no product here, the first product is selected;
                // an empty category gives index -1, meaning no selection.
                if (string.IsNullOrEmpty(currentProductId))
                    ProductsListBox.SelectedIndex = ProductsListBox.Items.Count > 0 ? 0 : -1;
                else
                {
                    var product= category.Products.FirstOrDefault(x => x.Id.Equals(currentProductId));
                    if (product != null)
                        ProductsListBox.SelectedItem = product;
                    else
                        ProductsListBox.SelectedIndex = ProductsListBox.Items.Count > 0 ? 0 : -1;
                }
            }
        }

        private void EditItem(object sender, RoutedEventArgs e)
        {
             var item=(Product)ProductsListBox.SelectedItem;

             if (item != null)
             {
                 currentProductId = item.Id;

                 var process = new EditObjectPropertiesProcessView(item, item.GetFields());

                 ViewUtils.OpenDialog(this, "", process, () =>
                     {
                         // SelectMany flattens all categories into one sequence, so every product
                         // is saved, not only the edited one.
                         DiLandApp.Core.SaveProducts(categories.SelectMany(x => x.Products));
                     },
                     () =>
                     {
                         categories = DiLandApp.Core.GetProducts();
                         CategoriesListBox.ItemsSource = categories;
                         // Selecting the matching category raises
                         // CategoriesListBox_SelectionChanged, which then reselects the edited
                         // product by currentProductId.
                         foreach (var c in categories)
                         {
                             if (c.Products.Any(x => x.Id.Equals(currentProductId)))
                             {
                                 CategoriesListBox.SelectedItem = c;
                                 break;
                             }
                         }
                     });
             }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Raises the category selection handler, which fills the product list.
            CategoriesListBox.SelectedIndex = 0;
            // Each minimum is half the main window's size; for example, a 1200 by 800 window gives
            // at least 600 by 400.
            MinWidth = Application.Current.MainWindow.Width / 2;
            MinHeight = Application.Current.MainWindow.Height / 2;
        }

        
    }
}
