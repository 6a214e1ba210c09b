/*
 * Builds a WPF view for editing product prices for each photo source. OnApplyTemplate looks up the
 * template parts, fills the product-group list and the photo-source list, and builds an on-screen
 * keypad, then renders the price rows once; OnLoaded fills the paper media combo box afterwards.
 * The chosen group, paper media type, availability check box and photo source together decide
 * which ProductPricesLineControl rows GetViewByPhotoSource builds. Every row shares the unitOfWork
 * field, which is replaced after imports and copies so that rebuilt rows read fresh data. Rows are
 * queued through a DispatcherViewManager, and each rebuild first aborts the rows still queued by
 * the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Windows;
using WindowsInput;
using WindowsInput.Native;
using ValnoRa.DiLand.WindowsApp.Commands;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class ProductPricesView : OrderViewBase
    {
        #region Declarations
        private readonly DispatcherViewManager dispatcherViewManager;
        /// <summary>
        /// Maps a photoSourceListBox index to its PhotoSource. Items and entries are always added
        /// in pairs, so entry i matches item i. For example, with events photos off and from-home
        /// prices on, index 1 is PhotosFromHome.
        /// </summary>
        private readonly List<PhotoSource> photoSourceIndexes = new List<PhotoSource>();
        /// <summary>
        /// The photo source selected when the template is first applied.
        /// </summary>
        private PhotoSource defaultPhotoSource;
        private CheckBox onlyAvailableProductsCheckBox;
        private ComboBox paperMediaTypesComboBox;
        private ListBox photoSourceListBox;
        private PriceList priceList;
        private Border pricesBorder;
        private ListBox productListBox;
        private TabControl tabControl;
        /// <summary>
        /// Shared by the product queries and every price row, so edits in the rows go through this
        /// session. CopyPrices and ImportPrices replace it.
        /// </summary>
        private UnitOfWork unitOfWork;
        #endregion

        #region Constructor
        /// <summary>
        /// Makes WPF look up the default template by this type rather than by the base type.
        /// </summary>
        static ProductPricesView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProductPricesView),
                                                     new FrameworkPropertyMetadata(typeof(ProductPricesView)));
        }

        /// <summary>
        /// The template parts do not exist yet. They are looked up and wired in OnApplyTemplate.
        /// </summary>
        public ProductPricesView(PhotoSource defaultPhotoSource) : base(null)
        {
            this.defaultPhotoSource = defaultPhotoSource;
            dispatcherViewManager = new DispatcherViewManager(this);
            unitOfWork = new UnitOfWork();
        }


        public ProductPricesView() : this(PhotoSource.EndUserPhotos)
        { }
        #endregion

        #region Properties
        public Visibility SetUpOutputProfileShippingFeesVisibility
        {
            // Queries a new session on every read, and shows the shipping-fee setup only when at
            // least one fixed fee record exists.
            get { return new XPCollection<OutputProfileFixFee>(new Session()).Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }
        #endregion

        #region Message handlers
        /// <summary>
        /// The order of steps matters. Selection handlers are attached only after the initial
        /// selections are set, so those selections cause no rebuild, and the single UpdatePrices
        /// call at the end renders the first view.
        /// </summary>
        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate ();

            tabControl = (TabControl)GetTemplateChild ("PART_TabControl");

            paperMediaTypesComboBox = (ComboBox)GetTemplateChild ("PART_PaperMediaTypeComboBox");
            if (paperMediaTypesComboBox != null)
            {
                paperMediaTypesComboBox.SelectionChanged += WhenPaperMediaTypesComboBoxSelectionChanged;
                paperMediaTypesComboBox.DisplayMemberPath = "Name";
                paperMediaTypesComboBox.SelectedValuePath = "Value";
                paperMediaTypesComboBox.Visibility = Visibility.Collapsed;
                // The combo box starts collapsed and becomes visible only if an output profile of
                // that type exists.
                if (DomainHelper.AnyOutputProfile<IxvonoOutputProfile>())
                {
                    paperMediaTypesComboBox.Visibility = Visibility.Visible;
                }

                // This check comes after the IXVONO check so that a missing feature hides the combo
                // box even when a IXVONO output profile exists.
                if (!DiLandApp.Core.Features.SupportsPaperMediaTypes)
                {
                    paperMediaTypesComboBox.Visibility = Visibility.Collapsed;
                }
            }

            onlyAvailableProductsCheckBox = (CheckBox)GetTemplateChild("PART_OnlyAvailableProductsCheckBox");
            if (onlyAvailableProductsCheckBox != null)
            {
            	// On a IXVONO quick lab the availability filter starts checked, and RefreshProducts
            	// below already applies it.
            	if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            	{
					onlyAvailableProductsCheckBox.IsChecked = true;
            	}

                // Setting IsChecked above does not raise Click, so the handler fires only on user
                // clicks.
                onlyAvailableProductsCheckBox.Click += WhenOnlyAvailableProductsCheckBoxClick;
            }


            productListBox = (ListBox)GetTemplateChild("PART_ProductListBox");
            pricesBorder = (Border)GetTemplateChild("PART_Prices");

            // This button may be absent from the template. It is hidden only when the from-home
            // source is not offered.
            var copyPricesFromEndUserPhotosToPhotosFromHomeButton = (Button)GetTemplateChild("PART_CopyPricesFromEndUserPhotosToPhotosFromHomeButton");

            // The combo box has no items yet, so GetSelectedPaperMediaType returns null and
            // products are filtered by the enum's default paper media type.
            RefreshProducts();
            photoSourceListBox = (ListBox)GetTemplateChild("PART_PhotoSourceListBox");
            // End-user photos are always the first entry, so index 0 always exists.
            photoSourceListBox.Items.Add(LocManager.GetString("S_Config_ProductPriceList_EndUserPhotos"));
            photoSourceIndexes.Add(PhotoSource.EndUserPhotos);
            if (DiLandApp.Core.SystemSettings.SupportsEventsPhotos)
            {
                photoSourceListBox.Items.Add(LocManager.GetString("S_Config_ProductPriceList_EventsPhotos"));
                photoSourceIndexes.Add(PhotoSource.EventsPhotos);
            }

            if (DomainHelper.ShowPhotosFromHomePrices() || DiLandApp.Core.Settings.IsDiLandWebProcessConfirmationEnabled)
            {
                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                {
                    photoSourceListBox.Items.Add("my-Fotoflex");
                }
                else {
                    photoSourceListBox.Items.Add(LocManager.GetString("S_Config_ProductPriceList_PhotosFromHome"));
                }
                photoSourceIndexes.Add(PhotoSource.PhotosFromHome);
            }
            else if (copyPricesFromEndUserPhotosToPhotosFromHomeButton != null)
            {
                copyPricesFromEndUserPhotosToPhotosFromHomeButton.Visibility = Visibility.Collapsed;
            }

            // Finds the entry equal to the constructor's default source, and its index becomes the
            // initial list selection.
            var defaultSource = photoSourceIndexes.FirstOrDefault (x => x == defaultPhotoSource);

            var listBoxIndex = photoSourceIndexes.IndexOf(defaultSource);
            photoSourceListBox.SelectedIndex = listBoxIndex;

            productListBox.SelectionChanged += WhenProductListBoxSelectionChanged;
            photoSourceListBox.SelectionChanged += WhenPhotoSourceListBoxSelectionChanged;

            // With end-user photos as the only source there is nothing to choose, so the list is
            // hidden.
            if (photoSourceListBox.Items.Count == 1)
            {
                photoSourceListBox.Visibility = Visibility.Collapsed;
            }

            var keyboardPanel = (Panel)GetTemplateChild("PART_Keyboard");

            // Below the required feature level, the keypad is shown dimmed and disabled.
            if (!DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate("2021-11"))
            {
                keyboardPanel.IsEnabled = false;
                keyboardPanel.Opacity = 0.6;
            }

            var backspaceBackgroundBrush = (Brush)FindResource("KeyboardBackspaceButtonBackground");  
            // The keypad sends synthetic keystrokes to whatever has keyboard focus. The keys are
            // not focusable, so focus stays in the price field being edited.
            var simulator = new InputSimulator();
            var keyboard = simulator.Keyboard;

            // Each digit, the comma and the period become a key that types that character. The
            // letter 'A' is a marker that the switch turns into a backspace key.
            foreach (var ch in "1234567890,.A".ToCharArray())
            {
                var keyButton = new Button
                {
                    Height = 55,
                    Padding = new Thickness (4),
                    Content = new Viewbox { Child = new TextBlock { Text = ch.ToString() } },
                    Focusable = false,
                    Tag = ch
                };

                if (char.IsLetter (ch))
                {
                    switch (ch)
                    {
                        case 'A':
                            keyButton.Content = new Viewbox { Child = new TextBlock { Text = "⌫" } };
                            keyButton.Background = backspaceBackgroundBrush;
                            keyButton.Click += (sender, e) => { keyboard.KeyPress (VirtualKeyCode.BACK); };
                            break;
                    }
                } else
                {
                    // The Tag holds the key's character, and the keypress enters it as text.
                    keyButton.Click += (sender, e) => { keyboard.TextEntry (keyButton.Tag.ToString ()); };
                }

                keyboardPanel.Children.Add(keyButton);
            }

            UpdatePrices();
        }
        #endregion Message handlers

        /// <summary>
        /// Lists every PaperMediaType value under its localized name. Setting SelectedIndex to 0
        /// raises SelectionChanged, which refreshes the groups and the prices for the first type.
        /// </summary>
        protected override void OnLoaded ()
        {
            base.OnLoaded ();
            
            // Runs before the combo box selection below triggers a refresh that asks for channel
            // availability.
            OutputProfileMonitor.VerifyOutputProfileChannels ();

            DialogControl.ExpandToMax (this);

            if (paperMediaTypesComboBox != null)
            {
                var paperMediaValues = new List<NameValue<string, PaperMediaType>>();

                foreach (var value in Enum.GetValues(typeof(PaperMediaType)).OfType<PaperMediaType>())
                {
                    var name = LocManager.GetString(value.GetStringValue());
                    paperMediaValues.Add(new NameValue<string, PaperMediaType>(name, value));
                }

                paperMediaTypesComboBox.ItemsSource = paperMediaValues;
                paperMediaTypesComboBox.SelectedIndex = 0;
            }
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("ExportPrices", new ExportProductPricesCommand());
            r.Register("ImportPrices", ImportPrices);
            r.Register("SetUpOutputProfileShippingFees", SetUpOutputProfileShippingFees);
            // The copy command is fixed to one direction: from end-user photo prices to
            // photos-from-home prices.
            r.Register("CopyPricesFromEndUserPhotosToPhotosFromHome", () => CopyPrices(PhotoSource.EndUserPhotos, PhotoSource.PhotosFromHome));
        }

        /// <summary>
        /// After confirmation, uses a separate unit of work. For every product in the default price
        /// list it copies Activated, Visible and the prices from the source visibility to the
        /// destination, then commits once. It then replaces the view's unit of work so the rebuilt
        /// rows load the committed values.
        /// </summary>
        private void CopyPrices(PhotoSource source, PhotoSource destination)
        {
            ViewUtils.ShowConfirmation(this, "S_Buttons_CopyPricesFromEndUserPhotosToPhotosFromHome_Confirmation", () =>
            {
                using (var uow = new UnitOfWork())
                {
                    var settings = Settings.GetSettings(uow);
                    var products = DomainHelper.GetAllProducts(uow);
                    foreach (var product in products)
                    {
                        var sourcePrices = product.GetVisibility(settings.DefaultPriceList, source);
                        var destPrices = product.GetVisibility(settings.DefaultPriceList, destination);

                        destPrices.Activated = sourcePrices.Activated;
                        destPrices.Visible = sourcePrices.Visible;

                        sourcePrices.CopyPrices(destPrices);
                    }

                    uow.CommitChanges();
                }
                unitOfWork = new UnitOfWork();
                UpdatePrices();
            });
        }

        private Thickness GetFullMargin()
        {
            return (Thickness)FindResource("FullMargin");
        }

        /// <summary>
        /// Returns null when the combo box is missing or has no selection. Callers then use
        /// GetValueOrDefault, which falls back to the enum's default value.
        /// </summary>
        private PaperMediaType? GetSelectedPaperMediaType()
        {
            return paperMediaTypesComboBox != null && paperMediaTypesComboBox.SelectedItem != null
                       ? ((NameValue<string, PaperMediaType>) paperMediaTypesComboBox.SelectedItem).Value
                       : (PaperMediaType?) null;
        }

        /// <summary>
        /// Re-reads the default price list from the shared unit of work and aborts rows queued by
        /// an earlier build. With no group selected it returns an empty Grid. Products are sorted
        /// alphanumerically for the current language. The method returns the ScrollViewer at once,
        /// while the queued dispatcher operations fill the panel row by row.
        /// </summary>
        private FrameworkElement GetViewByPhotoSource(PhotoSource source)
        {
            priceList = Settings.GetSettings (unitOfWork).DefaultPriceList;
            
        	dispatcherViewManager.AbortPendingOperations();

            if (productListBox.SelectedItem == null)
            {
                return new Grid();
            }

            var productsPanel = new StackPanel();
            var products = DomainHelper.GetAllProducts(unitOfWork).ToList();
            products.Sort(new AlphanumProductComparer(LocManager.CurrentLanguage));

            var selectedValue = productListBox.SelectedItem.ToString();
            var paperMediaType = GetSelectedPaperMediaType();
            foreach (var product in products)
            {
                // A product is listed only if its localized filter group equals the selected group, ignoring
                // case, and its paper media type equals the selected one. With no paper type
                // selected, the enum's default value is used.
                if (LocManager.GetString(product.GetFilterGroupName()).Equals(selectedValue, System.StringComparison.OrdinalIgnoreCase) && product.PaperMediaType == paperMediaType.GetValueOrDefault())
                {
                    if (onlyAvailableProductsCheckBox != null)
                    {
                        var isChecked = onlyAvailableProductsCheckBox.IsChecked;
                        // When the check box is checked, products whose default output profile
                        // channel is unavailable are skipped, matching the filter in
                        // RefreshProducts.
                        if (isChecked.GetValueOrDefault() && isChecked!=null && !OutputProfileMonitor.IsOutputProfileChannelAvailable(product.DefaultOutputProfileChannel.Oid))
                        {
                            continue;
                        }
                    }

                    // The visibility object for this price list and source holds this source's
                    // prices, and the row edits it through the shared unit of work.
                    var visibility = product.GetVisibility (priceList, source);
                    var view = new ProductPricesLineControl (visibility, unitOfWork);

                    dispatcherViewManager.BeginInvoke(() =>
                    {
                        var itemBorder = new Border { Padding = GetFullMargin() };
                        itemBorder.Child = view;
                        productsPanel.Children.Add(itemBorder);

                        // The count is taken after the add, so the first row (count 1) gets
                        // AlternateRowBrush1, the second gets AlternateRowBrush2, and so on.
                        if (productsPanel.Children.Count % 2 == 1)
                        {
                            itemBorder.Background = (Brush)FindResource("AlternateRowBrush1");
                        }
                        else
                        {
                            itemBorder.Background = (Brush)FindResource("AlternateRowBrush2");
                        }
                    });
                }
            }

            return new ScrollViewer { Content = productsPanel };
        }

        /// <summary>
        /// A cancelled file dialog returns null and nothing changes. After the import job runs, the
        /// old unit of work is disposed and replaced so the rebuilt rows read the imported prices.
        /// Any exception, including one from the job, is shown in a dialog instead of propagating.
        /// </summary>
        private void ImportPrices()
        {
            try
            {
                var fileInfo = DialogUtils.SelectFileToOpen("ExportDataDirectory", "*.txt|*.txt", null);
                if (fileInfo != null)
                {
                    var job = new ImportDataJob(fileInfo, null);
                    ExecuteJobWindow.ExecuteJob(this, job, false);
                    if (unitOfWork != null)
                    {
                        unitOfWork.Dispose();
                    }
                    unitOfWork = new UnitOfWork();

                    UpdatePrices();
                }
            }
            catch (System.Exception ex)
            {
                DialogUtils.ShowException(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the group list from the products that pass the availability filter and the
        /// paper media filter, then selects the first group. The list holds localized names, and
        /// GetViewByPhotoSource matches products against these localized names.
        /// </summary>
        private void RefreshProducts()
        {
            productListBox.Items.Clear();

            var products = DomainHelper.GetAllProducts(unitOfWork).ToList();

	        if (onlyAvailableProductsCheckBox != null)
	        {
				var isChecked = onlyAvailableProductsCheckBox.IsChecked;
				if (isChecked.GetValueOrDefault() && isChecked!=null)
				{
					products = products.Where(x => OutputProfileMonitor.IsOutputProfileChannelAvailable(x.DefaultOutputProfileChannel.Oid)).ToList();
				}
	        }

			products = products.Where(x => x.PaperMediaType == GetSelectedPaperMediaType().GetValueOrDefault()).ToList();

            // Raw group names are de-duplicated first and localized only when added, so two raw
            // names keep separate entries even if they localize to the same text.
            var productNamesGroups = products.Select(x => x.GetFilterGroupName()).Distinct();
            foreach (var name in productNamesGroups)
            {
                if (products.Any(x => x.GetFilterGroupName().Equals(name, System.StringComparison.OrdinalIgnoreCase)))
                {
                    var value = LocManager.GetString(name);
                    productListBox.Items.Add(value);
                }
            }

            productListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Lets the user edit every OutputProfileFixFee in a grid bound to its own unit of work.
        /// Code is read-only, and FixFee is editable and shown as currency. Changes are committed
        /// only in the second callback passed to OpenDialog; the first callback does nothing.
        /// </summary>
        private void SetUpOutputProfileShippingFees()
        {
            var uow = new UnitOfWork();
            var grid = new DataGrid
            {
                FontSize = 20,
                CanUserSortColumns = false,
                RowHeaderWidth = 0,
                CanUserReorderColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                Background = Brushes.Gray,
                AutoGenerateColumns = false,
                SelectionMode = DataGridSelectionMode.Single,
                RowHeight = 50
            };
            grid.ItemsSource = new XPCollection<OutputProfileFixFee>(uow);

            grid.Columns.Add(new DataGridTextColumn
            {
                Header = LocManager.GetString("S_Stats_Column_OutputProfile"),
                Binding = new Binding("Code"),
                IsReadOnly = true
            });

            grid.Columns.Add(new DataGridTextColumn
            {
                Header = LocManager.GetString("S_Controls_ProductPricesProductPriceTypeControl_Price"),
                Binding = new Binding("FixFee") { StringFormat = "C" },
            });

            ViewUtils.OpenDialog(this, "S_Buttons_SetUpOutputProfileShippingFees", grid, () =>
                                                                                                 {
                                                                                                 },
                                 () =>
                                          {
                                              uow.CommitChanges();
                                          });
        }

        /// <summary>
        /// Maps the selected list index through photoSourceIndexes and replaces the prices area
        /// with the matching view. It needs a valid selected index, which OnApplyTemplate sets
        /// before its first call.
        /// </summary>
        private void UpdatePrices()
        {
            var photoSource = photoSourceIndexes[photoSourceListBox.SelectedIndex];
            pricesBorder.Child = GetViewByPhotoSource(photoSource);
        }

        #region Events
        private void WhenOnlyAvailableProductsCheckBoxClick (object sender, RoutedEventArgs e)
        {
            // Clearing and reselecting the product list in RefreshProducts also raises the list's
            // SelectionChanged, so the view may be built more than once. Each build aborts the
            // rows queued by the build before it.
            dispatcherViewManager.AbortPendingOperations();

            RefreshProducts();
            UpdatePrices();
        }

        private void WhenPaperMediaTypesComboBoxSelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            dispatcherViewManager.AbortPendingOperations();
            
            RefreshProducts();
            UpdatePrices();
        }

        private void WhenPhotoSourceListBoxSelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            // Changing the source keeps the current group and paper type, and only the rows' price
            // visibility changes.
            UpdatePrices();
        }

        private void WhenProductListBoxSelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            UpdatePrices();
        }
        #endregion
    }
}
