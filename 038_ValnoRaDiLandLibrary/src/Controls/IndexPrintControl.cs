using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// An index print: the thumbnails (its content) between a header with the logo and a footer.
    /// </summary>
    public class IndexPrintControl : UserControl
    {
        private readonly TextBlock header = new TextBlock { FontSize = 24, Margin = new Thickness(10) };
        private readonly TextBlock footer = new TextBlock { FontSize = 18, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
        private readonly Image logo = new Image { Height = 60, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
        private readonly ContentPresenter presenter = new ContentPresenter();

        public IndexPrintControl()
        {
            Background = Brushes.White;
            var top = new DockPanel();
            DockPanel.SetDock(logo, Dock.Right);
            top.Children.Add(logo);
            top.Children.Add(header);
            var panel = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(footer, Dock.Bottom);
            panel.Children.Add(top);
            panel.Children.Add(footer);
            panel.Children.Add(presenter);
            base.Content = panel;
        }

        /// <summary>
        /// The thumbnails shown between header and footer.
        /// </summary>
        public new object Content
        {
            get { return presenter.Content; }
            set { presenter.Content = value; }
        }

        public string Footer
        {
            get { return footer.Text; }
            set { footer.Text = value; }
        }

        public string Header
        {
            get { return header.Text; }
            set { header.Text = value; }
        }

        public ImageSource Logo
        {
            get { return logo.Source; }
            set { logo.Source = value; }
        }
    }
}
