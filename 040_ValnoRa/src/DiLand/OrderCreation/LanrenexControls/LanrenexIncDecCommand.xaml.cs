/*
 * Defines a user control whose four string dependency properties hold help text, an image value
 * and two command strings for its XAML to bind to. It also exposes a visibility derived from the
 * image value. Each registered property defaults to the empty string. The visibility is recomputed
 * from ButtonImage on each read and is never stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    /// <summary>
    /// Interaction logic for LanrenexIncDecCommand.xaml
    /// </summary>
    public partial class LanrenexIncDecCommand : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the control's XAML and creates its named elements, so it must
        /// run before anything in the markup is used.
        /// </summary>
        public LanrenexIncDecCommand()
        {
            this.InitializeComponent();
        }

        public string ButtonHelpText
        {
            get
            {
                return (string)GetValue(ButtonHelpTextProperty);
            }
            set
            {
                SetValue(ButtonHelpTextProperty, value);
            }
        }

        /// <summary>
        /// Registering with this owner type and an empty-string default means an unset property
        /// reads as "" rather than null.
        /// </summary>
        public static readonly DependencyProperty ButtonHelpTextProperty =
            DependencyProperty.Register("ButtonHelpText", typeof(string),
            typeof(LanrenexIncDecCommand), new UIPropertyMetadata(""));

        public string ButtonImage
        {
            get
            {
                return (string)GetValue(ButtonImageProperty);
            }
            set
            {
                SetValue(ButtonImageProperty, value);
            }
        }

        public static readonly DependencyProperty ButtonImageProperty =
            DependencyProperty.Register("ButtonImage", typeof(string),
            typeof(LanrenexIncDecCommand), new UIPropertyMetadata(""));

        /// <summary>
        /// Computed on every read: null or "" gives Collapsed, and any other string, such as "a",
        /// gives Visible. It is a plain property rather than a dependency property, so a change to
        /// ButtonImage raises no change notification for it.
        /// </summary>
        public Visibility ButtonImageVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(ButtonImage))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public string DecCommand
        {
            get
            {
                return (string)GetValue(DecCommandProperty);
            }
            set
            {
                SetValue(DecCommandProperty, value);
            }
        }

        public static readonly DependencyProperty DecCommandProperty =
            DependencyProperty.Register("DecCommand", typeof(string),
            typeof(LanrenexIncDecCommand), new UIPropertyMetadata(""));

        /// <summary>
        /// Like DecCommand, this is a plain string rather than an ICommand, and the code here only
        /// stores it for the markup.
        /// </summary>
        public string IncCommand
        {
            get
            {
                return (string)GetValue(IncCommandProperty);
            }
            set
            {
                SetValue(IncCommandProperty, value);
            }
        }

        public static readonly DependencyProperty IncCommandProperty =
            DependencyProperty.Register("IncCommand", typeof(string),
            typeof(LanrenexIncDecCommand), new UIPropertyMetadata(""));
    }
}
