namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.WindowsApp.Navigation;

    /// <summary>
    /// Base of the order views: a templated content control that registers its commands, finds its
    /// navigator in the visual tree when none was given, and tells subclasses when it is loaded
    /// and unloaded.
    /// </summary>
    public class OrderViewBase : ContentControl, INotifyPropertyChanged, IFocusable
    {
        private ViewNavigator<OrderViewState> viewNavigator;

        public OrderViewBase(ViewNavigator<OrderViewState> viewNavigator = null)
        {
            this.viewNavigator = viewNavigator;
            this.RegisterCommands(new CommandRegistry(this));
            this.Loaded += (sender, e) =>
                {
                    this.OnLoaded();
                    // Runs once everything queued by the loading (layout, bindings) is done.
                    this.Dispatcher.BeginInvoke(new System.Action(this.OnAfterLoaded), System.Windows.Threading.DispatcherPriority.Loaded);
                };
            this.Unloaded += (sender, e) => this.OnUnloaded();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Logger Logger
        {
            get { return LogManager.GetLogger(this); }
        }

        public ViewNavigator<OrderViewState> ViewNavigator
        {
            get { return this.viewNavigator ?? (this.viewNavigator = this.GetViewNavigator<OrderViewState>()); }
        }

        /// <summary>
        /// Null while the view has no navigator.
        /// </summary>
        public OrderViewState ViewState
        {
            get
            {
                var navigator = this.ViewNavigator;
                return navigator == null ? null : navigator.ViewState;
            }
        }

        public T FindAncestor<T>() where T : class
        {
            return ValnoRa.Base.WindowsUtils.FindAncestor<T>(this);
        }

        public virtual void CloseAdornersOrPopups()
        {
        }

        public virtual void OnFocused()
        {
        }

        /// <summary>
        /// Visible for true, collapsed for false.
        /// </summary>
        protected static Visibility GetVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected bool CheckForBramerenLabDemo()
        {
            return ViewUtils.CheckForBramerenLabDemo(this);
        }

        protected virtual void OnAfterLoaded()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnUnloaded()
        {
        }

        protected virtual void RegisterCommands(CommandRegistry registry)
        {
        }
    }
}
