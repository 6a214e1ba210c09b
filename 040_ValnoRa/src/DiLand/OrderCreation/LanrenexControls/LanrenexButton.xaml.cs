/*
 * A WPF user control that acts as a picture button, with dependency properties for its text, help
 * text, sizes, an image name and a command string. The constructor sets the control as its own
 * data context, so its XAML binds straight to these properties. It registers a "Press" action that
 * raises Click and then executes ApplicationCommands.New with ButtonCommand as the parameter.
 * Changing ButtonImage raises PropertyChanged for the computed up and down bitmaps, and changing
 * ButtonHelpText shows or hides the help text block.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using System.Windows.Input;

#endregion

namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    public partial class LanrenexButton: UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the "Press" action registered against this control in the constructor.
        /// </summary>
        private readonly CommandRegistry registry;

        /// <summary>
        /// The string handed as the parameter to ApplicationCommands.New on each press; it defaults
        /// to an empty string.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty =
          DependencyProperty.Register("ButtonCommand", typeof(string), typeof(LanrenexButton), new UIPropertyMetadata(""));

        /// <summary>
        /// Default height of 90 device-independent units; the font size and help text width below
        /// default the same way.
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty =
            DependencyProperty.Register("ButtonHeight", typeof (double), typeof (LanrenexButton),
                                        new UIPropertyMetadata(90.0));

        public static readonly DependencyProperty ButtonHelpTextMaxWidthProperty =
            DependencyProperty.Register("ButtonHelpTextMaxWidth", typeof (double), typeof (LanrenexButton),
                                        new PropertyMetadata(120.0));

        public static readonly DependencyProperty ButtonHelpTextProperty =
            DependencyProperty.Register("ButtonHelpText", typeof(string), typeof(LanrenexButton),
                                        new UIPropertyMetadata(""));

        public static readonly DependencyProperty ButtonImageProperty =
            DependencyProperty.Register("ButtonImage", typeof (string), typeof (LanrenexButton),
                                        new UIPropertyMetadata(""));

        public static readonly DependencyProperty ButtonTextFontSizeProperty =
            DependencyProperty.Register("ButtonTextFontSize", typeof (double), typeof (LanrenexButton),
                                        new UIPropertyMetadata(15.0));

        public static readonly DependencyProperty ButtonTextProperty =
           DependencyProperty.Register("ButtonText", typeof(string), typeof(LanrenexButton),
                                       new UIPropertyMetadata(""));

        public LanrenexButton()
        {
            InitializeComponent();
            // Bindings in this control's XAML resolve against its own properties, not an inherited
            // data context.
            DataContext = this;
            registry = new CommandRegistry(this);
            // Click handlers run before the routed command; with a null target, WPF routes the
            // command from the element that has keyboard focus.
            registry.Register("Press", () => { OnClick(); ApplicationCommands.New.Execute(ButtonCommand, null); }, null);
        }

        public string ButtonCommand
        {
            get { return (string)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        public double ButtonHeight
        {
            get { return (double) GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }

        public string ButtonHelpText
        {
            get { return (string) GetValue(ButtonHelpTextProperty); }
            set { SetValue(ButtonHelpTextProperty, value); }
        }

        public double ButtonHelpTextMaxWidth
        {
            get { return (double) GetValue(ButtonHelpTextMaxWidthProperty); }
            set { SetValue(ButtonHelpTextMaxWidthProperty, value); }
        }

        public string ButtonImage
        {
            get { return (string) GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        } 

        /// <summary>
        /// Computed from ButtonImage rather than stored, so bindings learn of changes only through
        /// the PropertyChanged raised in OnPropertyChanged.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource ButtonImageDown
        {
            get
            {
                // For example, ButtonImage "Ok" loads "btnOk_down.png" from the "Lanrenex" images. A
                // null or empty name yields no artwork.
                return string.IsNullOrEmpty(ButtonImage) ? null : GetImageHelper.GetImage("Lanrenex", "btn" + ButtonImage + "_down.png", false);
            }
        } 
        
        public System.Windows.Media.Imaging.BitmapSource ButtonImageUp
        {
            get
            {
                return string.IsNullOrEmpty(ButtonImage) ? null : GetImageHelper.GetImage("Lanrenex", "btn" + ButtonImage + "_up.png", false);
            }
        }

        public string ButtonText
        {
            get { return (string) GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public double ButtonTextFontSize
        {
            get { return (double)GetValue(ButtonTextFontSizeProperty); }
            set { SetValue(ButtonTextFontSizeProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ButtonHelpTextProperty)
            {
                // Runs only when the value actually changes, so the block's starting visibility,
                // with the default empty text, comes from the XAML and not from here.
                ButtonHelpTextTextBlock.Visibility = string.IsNullOrEmpty(e.NewValue as string) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (e.Property == ButtonImageProperty)
            {
                // Both bitmap properties depend on ButtonImage, so both are announced; without
                // this, bound images would keep showing the old artwork.
                OnPropertyChanged("ButtonImageDown");
                OnPropertyChanged("ButtonImageUp");
            }
        }

        /// <summary>
        /// Private backing field behind the public Click accessors; it stays null while no handler
        /// is attached.
        /// </summary>
        private event EventHandler click;
        public event EventHandler Click
        {
            add { click += value; }
            remove { click -= value; }
        }

        /// <summary>
        /// Private backing field behind the public PropertyChanged accessors, so handlers are
        /// stored and raised here.
        /// </summary>
        private event PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        private void OnClick()
        {
            // Raising is skipped when no handler is attached.
            if (click != null)
                DelegateUtils.Invoke(click, new object[] { this, EventArgs.Empty });
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the notification is dropped, which is harmless because nothing
            // is bound yet.
            if (propertyChanged != null)
                DelegateUtils.Invoke(propertyChanged, new object[] { this, new PropertyChangedEventArgs(propertyName) });
        }
    }
}
