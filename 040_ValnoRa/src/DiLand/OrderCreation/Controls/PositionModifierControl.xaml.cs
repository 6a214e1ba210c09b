/*
 * Holds four string dependency properties that name the commands for moving down, left, right and
 * up. Each property defaults to an empty string. The plain properties wrap GetValue and SetValue,
 * so XAML can set or bind any of them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for PositionModifierControl.xaml
    /// </summary>
    public partial class PositionModifierControl : UserControl
    {
        public PositionModifierControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter casts the stored value to string, which holds because the property is
        /// registered with type string.
        /// </summary>
        public string MoveToDownCommand {
            get { return (string)GetValue(MoveToDownCommandProperty); }
            set { SetValue(MoveToDownCommandProperty, value); }
        }

        public string MoveToLeftCommand {
            get { return (string)GetValue(MoveToLeftCommandProperty); }
            set { SetValue(MoveToLeftCommandProperty, value); }
        }

        public string MoveToRightCommand {
            get { return (string)GetValue(MoveToRightCommandProperty); }
            set { SetValue(MoveToRightCommandProperty, value); }
        }

        public string MoveToUpCommand {
            get { return (string)GetValue(MoveToUpCommandProperty); }
            set { SetValue(MoveToUpCommandProperty, value); }
        }

        /// <summary>
        /// Each registered name matches its wrapper property. Static initializers run in textual
        /// order, before any instance exists. Each control gets "" until one of the four is set.
        /// </summary>
        public static readonly DependencyProperty MoveToDownCommandProperty = DependencyProperty.Register("MoveToDownCommand", typeof(string), typeof(PositionModifierControl), new UIPropertyMetadata(""));
        public static readonly DependencyProperty MoveToLeftCommandProperty = DependencyProperty.Register("MoveToLeftCommand", typeof(string), typeof(PositionModifierControl), new UIPropertyMetadata(""));
        public static readonly DependencyProperty MoveToRightCommandProperty = DependencyProperty.Register("MoveToRightCommand", typeof(string), typeof(PositionModifierControl), new UIPropertyMetadata(""));
        public static readonly DependencyProperty MoveToUpCommandProperty = DependencyProperty.Register("MoveToUpCommand", typeof(string), typeof(PositionModifierControl), new UIPropertyMetadata(""));
    }
}
