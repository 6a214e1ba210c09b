/*
 * Turns mouse wheel movement into command requests. Wheel up sends the IncrementCommand string and
 * wheel down the DecrementCommand string as the parameter of ApplicationCommands.New. The four
 * settings are dependency properties, so markup can bind or style them. The command names and
 * Property default to an empty string, and Distance defaults to 5.
 */
using System.Windows;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class PropertyModifierControl
    {
        public static readonly DependencyProperty DecrementCommandProperty =
            DependencyProperty.Register("DecrementCommand", typeof (string), typeof (PropertyModifierControl), new UIPropertyMetadata(""));

        public static readonly DependencyProperty DistanceProperty =
            DependencyProperty.Register("Distance", typeof (double), typeof (PropertyModifierControl), new UIPropertyMetadata(5d));

        public static readonly DependencyProperty IncrementCommandProperty =
            DependencyProperty.Register("IncrementCommand", typeof (string), typeof (PropertyModifierControl), new UIPropertyMetadata(""));

        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register("Property", typeof (string), typeof (PropertyModifierControl), new UIPropertyMetadata(""));

        public PropertyModifierControl()
        {
            InitializeComponent();
        }

        public string DecrementCommand
        {
            get { return (string) GetValue(DecrementCommandProperty); }
            set { SetValue(DecrementCommandProperty, value); }
        }

        public double Distance
        {
            get { return (double) GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public string IncrementCommand
        {
            get { return (string) GetValue(IncrementCommandProperty); }
            set { SetValue(IncrementCommandProperty, value); }
        }

        public string Property
        {
            get { return (string) GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        /// <summary>
        /// A positive Delta counts as wheel up, and zero or a negative Delta takes the decrement
        /// branch. With a null target, the routed command runs against the element that has
        /// keyboard focus, so the handler there gets the command name as its parameter.
        /// </summary>
        private void WhenMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                ApplicationCommands.New.Execute(IncrementCommand, null);
            }
            else
            {
                ApplicationCommands.New.Execute(DecrementCommand, null);
            }
        }
    }
}
