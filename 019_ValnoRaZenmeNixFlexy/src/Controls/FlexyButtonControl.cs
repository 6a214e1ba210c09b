/*
 * A button whose default style can bind to its own CircleVisibility, IconName and Icon properties,
 * because the constructor makes the control its own DataContext. Icon builds a bitmap from a pack
 * URI into the assembly's Images folder, using IconName as the file name. A click runs the normal
 * button behaviour and then, when CommandParameter is set, sends its string form through
 * ApplicationCommands.New.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows
    ;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyButtonControl : Button
    {
        /// <summary>
        /// Defaults to Visible, so the circle shows unless a style or caller hides it.
        /// </summary>
        public static readonly DependencyProperty CircleVisibilityProperty = DependencyProperty.Register("CircleVisibility", typeof (Visibility), typeof (FlexyButtonControl), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(FlexyButtonControl), new PropertyMetadata(""));

        static FlexyButtonControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyButtonControl), new FrameworkPropertyMetadata(typeof(FlexyButtonControl)));
        }

        public FlexyButtonControl()
        {
            DataContext = this;
        }

        public Visibility CircleVisibility
        {
            get { return (Visibility)GetValue(CircleVisibilityProperty); }
            set { SetValue(CircleVisibilityProperty, value); }
        }

        public ImageSource Icon
        {
            get
            {
                // Icon is a plain property without change notification, and each read builds a new
                // BitmapImage from the current IconName.
                var uri = new Uri(string.Format("pack://application:,,,/ValnoRa.ZenmeNix.Flexy;component/Images/{0}", IconName));
                return new BitmapImage(uri);
            }
        }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        protected override void OnClick()
        {
            // The base call runs first so Click handlers and any bound Command fire before the New
            // command is raised.
            base.OnClick();

            // A null CommandParameter skips the New command entirely.
            if (CommandParameter != null)
                ApplicationCommands.New.Execute(CommandParameter.ToString(), this);
        }
    }
}
