/*
 * Builds the product-selection panel shown while editing photos: product buttons grouped by output
 * profile, plus a paper-type row when any paper type other than Undefined is found. Each button
 * click becomes a parameterized command: ApplyProductKey with the product Oid, ApplyPaperType or
 * ApplyPaperTypeWithoutChecking with the paper type, or ApplyAutoProductByWidth with a width key.
 * WhenLoaded fills the panel once the control sits inside an edit-photos container that shows its
 * command border, and the hide-unavailable check box triggers a full reload. LoadProducts clears
 * both panels and reads all products within a single Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation;


namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for EditPhotosProductsControl.xaml
    /// </summary>
    public partial class EditPhotosProductsControl : UserControl
    {
        /// <summary>
        /// Defaults to Visible; WhenLoaded sets it to Collapsed when the enclosing container is not
        /// in order mode.
        /// </summary>
        public static readonly DependencyProperty IsInOrderModeVisibilityProperty = DependencyProperty.Register("IsInOrderModeVisibility", typeof(Visibility), typeof(EditPhotosProductsControl),
    new UIPropertyMetadata(Visibility.Visible));
        public EditPhotosProductsControl()
        {
            InitializeComponent();
            // Loading waits for Loaded because WhenLoaded searches the visual tree for the
            // navigator and the container.
            Loaded += WhenLoaded;
        }

        public Visibility IsInOrderModeVisibility
        {
            get { return (Visibility) GetValue(IsInOrderModeVisibilityProperty); }
            set { SetValue(IsInOrderModeVisibilityProperty, value); }
        }

        /// <summary>
        /// The tag is the key later passed to ApplyAutoProductByWidth.
        /// </summary>
        private void AddAutoProductButton(string content, string tag)
        {
            var button = new Button
                             {
                                 Content = content,
                                 Tag = tag
                             };
            button.Click += WhenApplyAutoProductButtonClick;
            ProductsStackPanel.Children.Add(button);
        }

        /// <summary>
        /// Adds two buttons per distinct paper width, and only when at least one output profile is
        /// an EpsonSureLabOutputProfile. A width of zero is left out.
        /// </summary>
        private void AddAutoProductButtons()
        {
            //Si no hay al menos un Epson SureLab no agregar los botones de auto product
            bool hayAlMenosUnEpsonSureLab = false;
            using (var uow = new Session())
            {
                foreach (var outProf in DomainHelper.GetOutputProfiles(uow))
                {
                    if (outProf is EpsonSureLabOutputProfile)
                    hayAlMenosUnEpsonSureLab = true;
                }
            }
            if (!hayAlMenosUnEpsonSureLab) return;
            
            var anchoPapeles = new List<int>();
            // Both magazine widths are read while holding the shared SyncObject, so the two reads
            // are not interleaved with other code that locks it.
            lock (EpsonSureLabPrinterStatus.Instance.SyncObject)
            {
                if (EpsonSureLabPrinterStatus.Instance.BackMagazine.PaperWidth > 0)
                    anchoPapeles.Add(EpsonSureLabPrinterStatus.Instance.BackMagazine.PaperWidth);
                if (EpsonSureLabPrinterStatus.Instance.FrontMagazine.PaperWidth > 0)
                    anchoPapeles.Add(EpsonSureLabPrinterStatus.Instance.FrontMagazine.PaperWidth);
            }
            if (anchoPapeles.Count > 0)
            {
                anchoPapeles.Sort();
                // Sorting puts the narrowest width first, and Distinct makes one pair when both
                // magazines report the same width. For example, width 152 gives paso 15 (integer
                // division), so the buttons are "auto x 15" and "15 x auto" with tags "152_LL" and
                // "152_LC".
                foreach (var ancho in anchoPapeles.Distinct())
                {
                    var paso = ancho/10;
                    AddAutoProductButton(string.Concat("auto x ", paso), string.Concat(ancho, "_LL"));
                    AddAutoProductButton(string.Concat(paso," x auto"), string.Concat(ancho, "_LC"));
                }                        
            }
        }

        /// <summary>
        /// Builds one section: the profile name label above a UniformGrid of buttons, each tagged
        /// with its product's Oid.
        /// </summary>
        private FrameworkElement GetOutputProfileControl(OutputProfile outputProfile, ICollection<Product> products, bool onlyAvailableProducts)
        {
            var panel = new StackPanel();
            panel.Children.Add(new Label
            {
                Content = outputProfile.Name,
                Style = (Style)FindResource("OutputProfileNameLabelStyle")
            });

            var grid = new UniformGrid
                           {
                               Columns = 1
                           };
            // Two columns only when every product name is shorter than 8 characters; a single long
            // name keeps the whole grid at one column.
            if(products.All(x => x.Name.Length < 8))
                grid.Columns = 2;

            panel.Children.Add(grid);

            var localPrinterProductViewButtonStyle = (Style)FindResource("ApplyLocalPrinterProductViewButtonStyle");
            var productViewButtonStyle = (Style)FindResource("ApplyProductViewButtonStyle");

            foreach (var product in products)
            {
                var button = new Button
                {
                    Content = product.NameInCentimetersOrInches,
                    Tag = product.Oid
                };
                // When unavailable products are not being hidden and availability checking is
                // enabled, products on an unavailable channel are still shown, but dimmed to 0.7
                // opacity.
                if (!onlyAvailableProducts && DiLandApp.Core.HasToVerifyOutputProfileAvailability() &&
                    !OutputProfileMonitor.IsOutputProfileChannelAvailable(product.DefaultOutputProfileChannel.Oid))
                    button.Opacity = 0.7;
                button.Click += WhenApplyProductButtonClick;
                grid.Children.Add(button);
                // The button style depends on whether the product's default channel belongs to a
                // local printer profile.
                if (product.DefaultOutputProfileChannel.OutputProfile.IsLocalPrinter)
                {
                    button.Style = localPrinterProductViewButtonStyle;
                }
                else
                {
                    button.Style = productViewButtonStyle;
                }
            }
            
            return panel;
        }

        /// <summary>
        /// Rebuilds both the product sections and the paper-type row from the current check box
        /// state.
        /// </summary>
        private void LoadProducts()
        {
            ProductsStackPanel.Children.Clear();
            bool onlyAvailableProducts = HideNonAvailaleProductsCheckBox.IsChecked ?? false;

            using (var uow = new Session())
            {
                //Quita Productos de con Frame
                List<Product> products = new List<Product>();
                // Takes the default price list's print products, leaving out
                // PrintWithFrameProduct.
                foreach (var p in DomainHelper.GetPrintProducts(uow, Settings.GetSettings(uow).DefaultPriceList))
                {
                    if (!(p is PrintWithFrameProduct))
                        products.Add(p);
                }

                //Incluye los productos PassportPhotos
                var printPhotoProducts = DomainHelper.GetProducts(uow, Settings.GetSettings(uow).DefaultPriceList, PhotoSource.EndUserPhotos);
                // Only PassportPhotoProduct is taken from the end-user-photo products.
                foreach (var product in printPhotoProducts)
                {
                    if (product is PassportPhotoProduct)
                        products.Add(product);
                }
                
                if (onlyAvailableProducts && DiLandApp.Core.HasToVerifyOutputProfileAvailability())
                    products = products.Where(p => OutputProfileMonitor.IsOutputProfileChannelAvailable(p.DefaultOutputProfileChannel.Oid)).ToList();

                // Removes a product that came from both queries, so it gets only one button.
                products = products.Distinct().ToList();

                // The profiles' name order sets the order of the sections.
                List<OutputProfile> outputProfiles = products.Select(x => x.DefaultOutputProfileChannel.OutputProfile)
                                                        .Distinct()
                                                        .OrderBy(x => x.Name)
                                                        .ToList();
                if (outputProfiles.Count > 0)
                {
                    foreach (var outProf in outputProfiles)
                    {
                        // The final order within a section is whatever AlphanumProductComparer
                        // gives for the "en" culture.
                        List<Product> prod = products.Where(x => x.DefaultOutputProfileChannel.OutputProfile == outProf).OrderBy(x => x.Name).ToList();
                        prod.Sort(new Library.Utils.AlphanumProductComparer("en"));
                        if (prod.Count > 0)
                        {
                            ProductsStackPanel.Children.Add(GetOutputProfileControl(outProf, prod, onlyAvailableProducts));
                        }
                    }
                }

                PaperTypesPanel.Children.Clear();
                var paperTypes = new List<PaperType>();
                // Each profile's printer cache is created before GetPaperTypes runs and deleted in
                // finally, so the caches are removed even if reading a paper type throws.
                outputProfiles.ForEach(x => x.CreateCacheOfPrinters());
                try
                {
                    foreach (var product in products)
                    {
                        paperTypes.AddRange(product.GetPaperTypes());
                    }
                }
                finally
                {
                    outputProfiles.ForEach(x => x.DeleteCacheOfPrinters());
                }

                // PaperType.Undefined is not offered as a button; if it is the only type found, the
                // paper-type row stays collapsed.
                paperTypes.RemoveAll(x => x == PaperType.Undefined);
                
                if (paperTypes.Count > 0)
                {
                    PaperTypesContainer.Visibility = Visibility.Visible;
                    // Distinct gives one button per paper type, even when several products share
                    // it.
                    foreach (var paperType in paperTypes.Distinct())
                    {
                        // Each handler captures its own paper type.
                        var paperTypeToSetup = paperType;
                        var button = new Button
                        {
                            Content = LocManager.GetString(EnumUtils.GetStringValue(paperType)),
                            Style = (Style) FindResource("ApplyProductViewButtonStyle")
                        };
                        button.Click += (sender, e) =>
                                            {
                                                // The command is chosen from the check box state at
                                                // load time; clicking the box reloads the panel, so
                                                // the buttons always match its current state.
                                                if (onlyAvailableProducts)
                                                    this.ExecuteParameterizedCommand("ApplyPaperType", paperTypeToSetup);
                                                else
                                                    this.ExecuteParameterizedCommand("ApplyPaperTypeWithoutChecking", paperTypeToSetup);
                                            };
                        PaperTypesPanel.Children.Add(button);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the string tag built by AddAutoProductButton, such as "152_LL".
        /// </summary>
        private void WhenApplyAutoProductButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var key = button.Tag.ToString();
                this.ExecuteParameterizedCommand("ApplyAutoProductByWidth", key);
            }
        }

        /// <summary>
        /// Sends the product Oid unchanged as the command parameter.
        /// </summary>
        private void WhenApplyProductButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                object key = button.Tag;
                this.ExecuteParameterizedCommand("ApplyProductKey", key);
            }
        }

        private void WhenHideNonAvailaleProductsCheckBoxClick(object sender, RoutedEventArgs e)
        {
            LoadProducts();
        }

        /// <summary>
        /// Does nothing unless a view navigator for OrderViewState is found.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var viewNavigator = this.GetViewNavigator<OrderViewState>();
            if (viewNavigator != null)
            {
                var editPhotosContainer = this.FindAncestor<IEditPhotosContainer>();

               if (!editPhotosContainer.IsInOrderMode)
                {
                    IsInOrderModeVisibility = Visibility.Collapsed;
                }

                // The empty-panel check keeps a repeated Loaded event from rebuilding products
                // that are already shown.
                if (editPhotosContainer.ShowCommandsBorder && ProductsStackPanel.Children.Count == 0)
                {
                    LoadProducts();
                }
            }
        }
    }
}
