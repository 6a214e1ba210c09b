/*
 * Exposes an OrderPage dependency property and a lazily built Element derived from it. Each change
 * of OrderPage discards the cached element and raises PropertyChanged for Element, so bindings
 * re-read it and the element is rebuilt from the new page on the next read.
 */
using System.ComponentModel;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.Windows.Controls;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.WindowsApp.Controls
{
    /// <summary>
    /// Interaction logic for EditOrderPageControl.xaml
    /// </summary>
    public partial class EditOrderPageControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty OrderPageProperty = DependencyProperty.Register("OrderPage", typeof(OrderPage), typeof(EditOrderPageControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Element built for the current OrderPage; null means it has not been built yet or was
        /// cleared by an OrderPage change.
        /// </summary>
        private FrameworkElement cachedElement;

        public EditOrderPageControl()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FrameworkElement Element
        {
            get
            {
                // The element is built only when nothing is cached and a page is set, so with no
                // OrderPage the getter returns null. Once built, later reads reuse the same
                // element until OrderPage changes, and each build uses these fixed arguments.
                if (this.cachedElement == null && this.OrderPage != null)
                {
                    this.cachedElement = this.OrderPage.GetElement(true, new Size(1000, 1000), 96, 96, null);
                }

                return this.cachedElement;
            }
        }

        public OrderPage OrderPage
        {
            get
            {
                return (OrderPage)GetValue(OrderPageProperty);
            }
            set
            {
                this.SetValue(OrderPageProperty, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == OrderPageProperty)
            {
                // The cache is cleared before the notification so that a binding re-reading
                // Element builds from the new page instead of getting the old element.
                this.cachedElement = null;
                this.OnPropertyChanged("Element");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                DelegateUtils.Invoke(this.PropertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
            }
        }
    }
}
