/*
 * Defines a user control whose six string dependency properties hold help text, a value, two image
 * values and two command strings for its XAML. The two image properties have non-empty defaults,
 * and the rest default to "". An override of OnPropertyChanged watches the help text and sets the
 * visibility of the named ButtonHelpTextTextBlock from it. The block is therefore hidden whenever
 * the text is null or empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    /// <summary>
    /// Interaction logic for LanrenexValueIncDecCommand.xaml
    /// </summary>
    public partial class LanrenexValueIncDecCommand : UserControl
    {
        /// <summary>
        /// InitializeComponent has to run first, because it creates ButtonHelpTextTextBlock, which
        /// OnPropertyChanged writes to.
        /// </summary>
        public LanrenexValueIncDecCommand()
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

        public static readonly DependencyProperty ButtonHelpTextProperty =
            DependencyProperty.Register("ButtonHelpText", typeof(string),
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata(""));

        public string ButtonValue
        {
            get
            {
                return (string)GetValue(ButtonValueProperty);
            }
            set
            {
                SetValue(ButtonValueProperty, value);
            }
        }

        public static readonly DependencyProperty ButtonValueProperty =
            DependencyProperty.Register("ButtonValue", typeof(string),
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata(""));

        public string DecButtonImage
        {
            get
            {
                return (string)GetValue(DecButtonImageProperty);
            }
            set
            {
                SetValue(DecButtonImageProperty, value);
            }
        }

        /// <summary>
        /// Unlike the other properties, the two image properties default to non-empty strings:
        /// "Meno" here and "Piu" for IncButtonImage. They therefore hold a value even when a caller
        /// never sets them.
        /// </summary>
        public static readonly DependencyProperty DecButtonImageProperty =
            DependencyProperty.Register("DecButtonImage", typeof(string),
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata("Meno"));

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
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata(""));

        public string IncButtonImage
        {
            get
            {
                return (string)GetValue(IncButtonImageProperty);
            }
            set
            {
                SetValue(IncButtonImageProperty, value);
            }
        }

        public static readonly DependencyProperty IncButtonImageProperty =
            DependencyProperty.Register("IncButtonImage", typeof(string),
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata("Piu"));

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
            typeof(LanrenexValueIncDecCommand), new UIPropertyMetadata(""));

        /// <summary>
        /// WPF calls this for every dependency property change on the control. The base call runs
        /// for all of them, but only a ButtonHelpText change gets extra handling here.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // e.NewValue as string yields null for a null value, so null and "" both collapse the
            // text block, while setting "Help" makes it visible. The registered default "" is not
            // a change, so this code does not run for it. Until the property is first set, the
            // block keeps whatever visibility its markup gives it.
            if (e.Property == LanrenexValueIncDecCommand.ButtonHelpTextProperty)
            {
                this.ButtonHelpTextTextBlock.Visibility = string.IsNullOrEmpty(e.NewValue as string) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
