namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The button of one property in the property editor: it shows the property's header and, as
    /// its content, the property's value through a converter. Value is bound to the property;
    /// SelectedValue is the same value under the name the pick dialogs use.
    /// </summary>
    public class PropertyButton : Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(PropertyButton));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyButton));

        public PropertyButton()
        {
        }

        /// <summary>
        /// A button whose click runs the given handler.
        /// </summary>
        public PropertyButton(RoutedEventHandler click)
        {
            this.Click += click;
        }

        public string Header
        {
            get { return (string)this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public object SelectedValue
        {
            get { return this.Value; }
            set { this.Value = value; }
        }

        public object Value
        {
            get { return this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
    }
}
