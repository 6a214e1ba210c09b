using ValnoRa.Base.Commanding;
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;

    using Common;

    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.WindowsApp;

    /// <summary>
    /// Kiosk order screen that hands confirm and cancel to its Content and picks its header, button
    /// bars and summary areas from settings and screen shape.
    /// </summary>
    public class LanrenexOrderView : OrderViewBase, IConfirmable, ICancellable
    {
        #region Fields

        private Visibility cancelButtonVisibility;
        private bool? showPriceList;
        private bool displayButtonBar = true;
        private bool displayHeaderBar = true;

        #endregion

        #region Constructors and Destructors

        static LanrenexOrderView()
        {
            // Makes the control look up the theme style keyed by this type, not the one for
            // OrderViewBase.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(LanrenexOrderView), new FrameworkPropertyMetadata(typeof(LanrenexOrderView)));
        }

        public LanrenexOrderView(string title, string description, bool displayHeaderBar, bool displayButtonBar, Visibility confirmButtonVisibility, Visibility cancelButtonVisibility, Visibility cancelOrderButtonVisibility, int stepNumber, string stepDescription)
            : base(null)
        {
            this.Title = title;
            this.Description = description;

            this.displayHeaderBar = displayHeaderBar;
            this.displayButtonBar = displayButtonBar;

            ConfirmButtonVisibility = confirmButtonVisibility;
            CancelButtonVisibility = cancelButtonVisibility;
            CancelOrderButtonVisibility = cancelOrderButtonVisibility;
            // Starts hidden; the real value needs ActualWidth, ActualHeight and ViewState, so it
            // is worked out in OnLoaded.
            DisabilityOrderButtonVisibility = Visibility.Hidden;

            this.StepNumber = stepNumber;
            this.StepDescription = Base.Lang.LocManager.GetString(stepDescription);

            // Without a header the container gets no border style. FindResource throws if
            // "LanrenexBorderStyle" is missing, so the resource must be reachable from this
            // control.
            if (!displayHeaderBar)
            {
                ContainerBorderStyle = null;
            }
            else
            {
                this.ContainerBorderStyle = (Style)this.FindResource("LanrenexBorderStyle");
            }
        }

        #endregion

        #region Public

        public Visibility BottomButtonBarVisibility
        {
            get
            {
                // FindResource throws when the key is missing and the cast fails unless the
                // resource is a bool.
                bool isAspectRatioVertical = (bool)FindResource("IsAspectRatioVertical");
                // The bottom bar is the opposite of RightButtonBarVisibility: it shows only on a
                // vertical screen, and both collapse when the button bar is off.
                if (!displayButtonBar || !isAspectRatioVertical)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility ButtonBarVisibility
        {
            get
            {
                if (!displayButtonBar)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility CancelButtonVisibility
        {
            get
            {
                return this.cancelButtonVisibility;
            }
            set
            {
                if (this.cancelButtonVisibility != value)
                {
                    this.cancelButtonVisibility = value;

                    this.OnPropertyChanged("CancelButtonVisibility");
                }
            }
        }

        public Visibility CancelOrderButtonVisibility { get; private set; }

        public Visibility ConfirmButtonVisibility { get; private set; }

        public Style ContainerBorderStyle { get; private set; }

        public Brush CurrentProductBackground { get; set; }

        public string CurrentProductName { get; set; }

        public string Description { get; private set; }

        public Visibility DisabilityOrderButtonVisibility { get; private set; }

        public Visibility HeaderBarVisibility
        {
            get
            {
                if (!displayHeaderBar)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public ImageSource LanrenexShopLogo
        {
            get
            {
                // The core logo wins. The settings path is used only when there is none, and an
                // empty path yields no image. This runs again on every read.
                var bitmap = DiLandApp.Core.GetLogo();
                if (bitmap != null)
                {
                    return bitmap;
                }

                var path = DiLandApp.Core.SystemSettings.LanrenexShopLogo;
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                return GetImageHelper.GetImage("Lanrenex", path, false);
            }
        }

        public Visibility RightButtonBarVisibility
        {
            get
            {
                bool isAspectRatioVertical = (bool)FindResource("IsAspectRatioVertical");
                if (!displayButtonBar || isAspectRatioVertical)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public bool ShowKisOrderSummary { get; set; }

        public Visibility ShowKisOrderSummaryVisibility
        {
            get
            {
                if (ShowKisOrderSummary)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Bindings use ShowPriceListVisibility, so the change is raised for that derived property.
        /// </summary>
        public bool? ShowPriceList
        {
            get
            {
                return this.showPriceList;
            }
            set
            {
                if (this.showPriceList != value)
                {
                    this.showPriceList = value;

                    this.OnPropertyChanged("ShowPriceListVisibility");
                }
            }
        }

        public Visibility ShowPriceListVisibility
        {
            get
            {
                // With the Lanledor only an explicit true shows the list; null and false both
                // collapse it. Otherwise the app setting decides and this property is ignored.
                if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
                {
                    if (this.ShowPriceList == true)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else if (DiLandApp.Core.Settings.ShowPriceList)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public string StepDescription { get; private set; }

        public int StepNumber { get; private set; }

        public string Title { get; private set; }

        #region Interface ICancellable and IConfirmable

        /// <summary>
        /// Content that does not take part lets the cancel go ahead.
        /// </summary>
        public bool Cancel()
        {
            var cancellable = this.Content as ICancellable;
            if (cancellable == null)
            {
                return true;
            }

            return cancellable.Cancel();
        }

        /// <summary>
        /// Content that does not take part lets the confirm go ahead.
        /// </summary>
        public bool Confirm()
        {
            var confirmable = this.Content as IConfirmable;
            if (confirmable == null)
            {
                return true;
            }

            return confirmable.Confirm();
        }

        #endregion

        /// <summary>
        /// These auto-properties raise no change themselves, so both are announced after both are
        /// set.
        /// </summary>
        public void SetCurrentProduct(string name, Brush background)
        {
            this.CurrentProductName = name;
            this.CurrentProductBackground = background;
            this.OnPropertyChanged("CurrentProductName");
            this.OnPropertyChanged("CurrentProductBackground");
        }

        #endregion

        #region Methods

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The private setter raises nothing, so the change is raised here for the binding.
            DisabilityOrderButtonVisibility = GetDisabilityOrderButtonVisibility();
            OnPropertyChanged("DisabilityOrderButtonVisibility");
        }

        #region Interface ICommandProvider

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("Disability", Disability);
            // The command always uses the default, so CurrentFilter is kept.
            r.Register("AddToCart", () => AddToCart());
            // The button bar's Next, Back and Cancel order: a Lanrenex step sits in this view, not in OrderView.
            r.Register("ActivateNextView", () => { if (Confirm()) ViewNavigator.ActivateNextView(); });
            r.Register("ActivatePreviousView", () => { if (Cancel()) ViewNavigator.ActivatePreviousView(); });
            r.Register("CancelOrder", () => ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled)));
        }

        #endregion

        /// <summary>
        /// The view state is reset and history cleared before the task starts, so the new task
        /// begins from a fresh selection with no way back to old steps.
        /// </summary>
        private void AddToCart(bool fromNewSource = false)
        {
            ViewNavigator<OrderViewState> navigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            OrderViewState state = navigator.ViewState;

            state.Category = null;
            state.SelectPhotosState.HorizontalOffset = 0;
            state.SelectPhotosState.CurrentItem = null;
            state.IsAddingProducts = true;
            state.ShowEventsPhotoSourceInThisOrder = false;

            state.FilterByProduct = null;
            state.FilterByPaperType = null;
            state.ShowPromotionalCodes = true;

            state.SelectedPhotos.Clear();
            navigator.ClearHistory();

            if (fromNewSource)
            {
                state.CurrentFilter = null;
            }

            navigator.StartTask(new AddToCartViewTask(fromNewSource, SelectProductMode.SkipPrintsProduct));
        }

        private void Disability()
        {
            // The flag must be set before the restart so the restarted task runs in disability
            // mode.
            ViewState.Disability = true;
            ViewNavigator.RestartTask();
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space. ViewState is checked for
        /// null before it is read. Only width greater than height counts as landscape, so a square
        /// screen still shows the button.
        /// </summary>
        private Visibility GetDisabilityOrderButtonVisibility()
        {
            if (!DiLandApp.Core.SystemSettings.SupportsDisability)
            {
                return Visibility.Hidden;
            }

            if (ViewState == null)
            {
                return Visibility.Hidden;
            }

            if (ViewState.Disability)
            {
                return Visibility.Hidden;
            }

            if (!ViewState.CanEnterDisabilityMode)
            {
                return Visibility.Hidden;
            }

            if (this.ActualWidth > this.ActualHeight)
            {
                return Visibility.Hidden;
            }

            if (ViewState.IsControlPanelOpened)
            {
                return Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        #endregion
    }
}
