/*
 * Code-behind for the default photo-editing panel of order creation, which keeps the panel's
 * checkboxes and export-profile list in step with the order held in the `OrderViewState` found
 * through the view navigator. The constructor wires the checkbox and list handlers, and each
 * handler writes the control's new state straight onto that order, or into the view state's
 * export-profile list. `WhenLoaded` goes the other way: it fills the controls from the order,
 * collapses sections that the enclosing `IEditPhotosContainer` turns off, and fills the
 * export-profile list. When no navigator is found, every handler and the load step do nothing.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.WindowsApp;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.WindowsApp;

    /// <summary>
    /// Interaction logic for EditPhotosDefaultControl.xaml
    /// </summary>
    public partial class EditPhotosDefaultControl
    {
        /// <summary>
        /// Each of these four visibility properties defaults to Visible. `WhenLoaded` only ever
        /// sets them to Collapsed and never back, so once collapsed a section stays collapsed for
        /// this instance unless something outside sets the property again.
        /// </summary>
        public static readonly DependencyProperty DisplayAddPhotosVisibilityProperty =
            DependencyProperty.Register("DisplayAddPhotosVisibility", typeof(Visibility), typeof(EditPhotosDefaultControl), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty DisplayConfirmCommandsVisibilityProperty =
            DependencyProperty.Register("DisplayConfirmCommandsVisibility", typeof(Visibility), typeof(EditPhotosDefaultControl), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty EditEventPhotosVisibilityProperty =
            DependencyProperty.Register("EditEventPhotosVisibility", typeof(Visibility), typeof(EditPhotosDefaultControl), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsInOrderModeVisibilityProperty =
            DependencyProperty.Register("IsInOrderModeVisibility", typeof(Visibility), typeof(EditPhotosDefaultControl), new UIPropertyMetadata(Visibility.Visible));

        public EditPhotosDefaultControl()
        {
            this.InitializeComponent();
            // Checked and Unchecked share one handler per checkbox, so the order is updated in
            // both directions. Because `WhenLoaded` assigns `IsChecked`, these handlers also run
            // during loading and write the same value back to the order.
            this.IndexPrintCheckBox.Checked += this.WhenIndexPrintCheckBoxChecked;
            this.IndexPrintCheckBox.Unchecked += this.WhenIndexPrintCheckBoxChecked;
            this.PriorityCheckBox.Checked += this.WhenPriorityCheckBoxChecked;
            this.PriorityCheckBox.Unchecked += this.WhenPriorityCheckBoxChecked;
            this.SplitBetweenPrintersCheckBox.Checked += this.WhenSplitBetweenPrintersCheckBoxChecked;
            this.SplitBetweenPrintersCheckBox.Unchecked += this.WhenSplitBetweenPrintersCheckBoxChecked;
            this.ExportProfilesListBox.SelectionChanged += this.WhenExportProfilesListBoxSelectionChanged;

            // Show Default Crop panel when Fun
            try
            {
                // The check is an ordinal, case-sensitive substring match on the application name
                // and version. Any exception is swallowed, so the crop panel then keeps whatever
                // visibility the markup gives it.
                if (DiLandApp.Core.ApplicationNameAndVersion.Contains("Fun"))
                {
                    this.DefaultCropPanel.Visibility = Visibility.Visible;
                }
            }
            catch
            {
            }


            // Order state is read in `WhenLoaded` rather than here, because the view navigator is
            // looked up from this control and may not be reachable before the control is loaded.
            this.Loaded += this.WhenLoaded;
        }

        public Visibility DisplayAddPhotosVisibility
        {
            get { return (Visibility)GetValue(EditPhotosDefaultControl.DisplayAddPhotosVisibilityProperty); }
            set { SetValue(EditPhotosDefaultControl.DisplayAddPhotosVisibilityProperty, value); }
        }

        public Visibility DisplayConfirmCommandsVisibility
        {
            get { return (Visibility)GetValue(EditPhotosDefaultControl.DisplayConfirmCommandsVisibilityProperty); }
            set { SetValue(EditPhotosDefaultControl.DisplayConfirmCommandsVisibilityProperty, value); }
        }

        public Visibility EditEventPhotosVisibility
        {
            get { return (Visibility)GetValue(EditPhotosDefaultControl.EditEventPhotosVisibilityProperty); }
            set { SetValue(EditPhotosDefaultControl.EditEventPhotosVisibilityProperty, value); }
        }

        public Visibility IsInOrderModeVisibility
        {
            get { return (Visibility)GetValue(EditPhotosDefaultControl.IsInOrderModeVisibilityProperty); }
            set { SetValue(EditPhotosDefaultControl.IsInOrderModeVisibilityProperty, value); }
        }

        private void WhenExportProfilesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing and then adding makes the view state's list an exact copy of the current
            // selection in selection order, so deselecting every row leaves it empty. The cast
            // relies on the list being bound only to an `XPCollection<EventPhotoExportProfile>` in
            // `WhenLoaded`.
            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav != null)
            {
                nav.ViewState.EventPhotoExportProfiles.Clear();
                nav.ViewState.EventPhotoExportProfiles.AddRange(this.ExportProfilesListBox.SelectedItems.Cast<EventPhotoExportProfile>());
            }
        }

        private void WhenIndexPrintCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;

            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav != null)
            {
                // A null `IsChecked` (indeterminate state) is stored as false.
                nav.ViewState.Order.IncludeIndexPrints = checkBox.IsChecked ?? false;
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav != null)
            {
                // Refresh the "Can split between printers" option according to current output profiles
                if (!nav.ViewState.Order.CanSplitBetweenPrinters.HasValue)
                {
                    // Only the first IXVONO output profile is consulted. If there is none, the value
                    // stays null and the checkbox is hidden below.
                    var outputProfiles = DomainHelper.GetOutputProfiles(nav.ViewState.UnitOfWork).OfType<IxvonoOutputProfile>();
                    // An existing value on the order takes precedence, so this lookup only happens
                    // while `CanSplitBetweenPrinters` is still null.
                    var ixvonoOutputProfile = outputProfiles.FirstOrDefault();
                    if (ixvonoOutputProfile != null)
                    {
                        nav.ViewState.Order.CanSplitBetweenPrinters = ixvonoOutputProfile.CanSplitBetweenPrinters;
                    }
                }

                if (!nav.ViewState.Order.CanSplitBetweenPrinters.HasValue)
                {
                    this.SplitBetweenPrintersCheckBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.SplitBetweenPrintersCheckBox.Visibility = Visibility.Visible;
                    // Assigning the nullable value here raises Checked or Unchecked, and
                    // `WhenSplitBetweenPrintersCheckBoxChecked` writes the same value back onto
                    // the order.
                    this.SplitBetweenPrintersCheckBox.IsChecked = nav.ViewState.Order.CanSplitBetweenPrinters;
                }

                this.IndexPrintCheckBox.IsChecked = nav.ViewState.Order.IncludeIndexPrints;
                this.PriorityCheckBox.IsChecked = nav.ViewState.Order.PriorityOrder;

                // Each false flag on the enclosing container collapses the matching section
                // through the visibility properties above; a true flag leaves the current value,
                // Visible by default.
                var container = this.FindAncestor<IEditPhotosContainer>();
                if (!container.IsInOrderMode)
                {
                    this.IsInOrderModeVisibility = Visibility.Collapsed;
                }

                if (!container.DisplayAddPhotos)
                {
                    this.DisplayAddPhotosVisibility = Visibility.Collapsed;
                }

                if (!container.EditEventPhotos)
                {
                    this.EditEventPhotosVisibility = Visibility.Collapsed;
                }

                if (!container.DisplayConfirmCommands)
                {
                    this.DisplayConfirmCommandsVisibility = Visibility.Collapsed;
                }

                // Export profiles
                this.ExportProfilesListBox.Visibility = Visibility.Collapsed;
                // The collection reads the profiles through the order's unit of work, and
                // evaluating `Count` loads them. The list was collapsed just before this, so with
                // zero profiles it stays hidden and its previous items source is left untouched.
                var exportProfilesColl = new XPCollection<EventPhotoExportProfile>(nav.ViewState.UnitOfWork);
                if (exportProfilesColl.Count > 0)
                {
                    this.ExportProfilesListBox.ItemsSource = exportProfilesColl;
                    this.ExportProfilesListBox.Visibility = Visibility.Visible;
                }
            }
        }

        private void WhenPriorityCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav != null)
            {
                // As with index prints, an indeterminate checkbox is stored as a non-priority
                // order.
                nav.ViewState.Order.PriorityOrder = checkBox.IsChecked ?? false;
            }
        }

        private void WhenSplitBetweenPrintersCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav != null)
            {
                // Once the user toggles the box, the order holds a non-null value. A later
                // `WhenLoaded` then skips the output-profile lookup and keeps the box visible.
                nav.ViewState.Order.CanSplitBetweenPrinters = checkBox.IsChecked ?? false;
            }
        }
    }
}
