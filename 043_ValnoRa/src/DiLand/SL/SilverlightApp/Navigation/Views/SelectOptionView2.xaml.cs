/*
 * Builds a grid of option buttons the first time the view has a real size, then passes the clicked
 * option's argument to the callback it was given. The constructor stores the options and callback
 * and subscribes to SizeChanged. The first size change with a nonzero grid size lays out a
 * near-square uniform grid, capped at five columns with vertical scrolling. Each button shows the
 * localized title and any icons, loaded from a file when that path exists and otherwise from the
 * Icons images.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.Compatibility;
using System.IO;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base.SL.SilverlightApp.Navigation;

#endregion

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public partial class SelectOptionView2 : UserControl
	{
		/// <summary>
		/// Receives the clicked button's Tag, which holds the item's Argument.
		/// </summary>
		readonly Action<object> onSelect;
		readonly ICollection<SelectOptionItem> options;
		public SelectOptionView2() { InitializeComponent(); }

		public SelectOptionView2(ICollection<SelectOptionItem> options, Action<object> onSelect) : this()
		{
			this.options = options;
			this.onSelect = onSelect;
			Loaded += SelectOptionView_Loaded;
			SizeChanged += new SizeChangedEventHandler(SelectOptionView2_SizeChanged);
		}
		/// <summary>
		/// Set on the first sized layout so later size changes do not rebuild the buttons or
		/// recompute their size limits.
		/// </summary>
		bool loaded;

		void SelectOptionView2_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The height and width shares below need a measured grid, so layout waits for a size
			// change where g is nonzero.
			if (loaded || g.ActualHeight == 0 || g.ActualWidth == 0)
				return;
			loaded = true;
			int count = options.Count;
			//	calc uniform grid
			// default root square
			int rows = (int)Math.Sqrt(count);
			// Rows is the floor of the square root and columns just enough to fit. For example, 7
			// options give 2 rows and 4 columns, and no options give 0 and 0.
			int cols = rows == 0 ? 0 : (int)Math.Ceiling((double)count / (double)rows);
			// At five or more columns, the width is fixed at five and rows grow instead. For
			// example, 27 options give 5 rows and 6 columns, which become 5 columns and 6 rows
			// with vertical scrolling turned on.
			if (cols >= 5)
			{
				cols = 5;
				rows = (int)Math.Ceiling((double)options.Count / (double)5);
				S.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			}
			//	content injection
			g.Children.Clear();
			g.Columns = cols;
			g.Rows = rows;
			foreach (SelectOptionItem item in options)
			{
				string title = LocManager.GetString(item.Title);
				// A single row with one column per icon keeps the icons side by side.
				UniformGrid icupg = new UniformGrid { HorizontalAlignment = HorizontalAlignment.Center, Columns = item.Icons.Count, Rows = 1 };
				foreach (string icon in item.Icons)
				{
					var im = new Image() { Margin = new Thickness(2, 0, 2, 0), HorizontalAlignment = HorizontalAlignment.Center };
					BitmapSource bmp = null;
					if (!String.IsNullOrEmpty(icon))
					{
						// An existing file path is loaded by absolute URI, and any other non-empty
						// name is looked up under Icons. An empty name leaves the image without a
						// source.
						if (File.Exists(icon))
						{
							bmp = new BitmapImage(new Uri(Path.GetFullPath(icon)));
						}
						else
							bmp = GetImageHelper.GetImage("Icons", icon, false);
					}
					im.Source = bmp;
					icupg.Children.Add(im);
				}
				var tb = new TextBlock() { Text = title, HorizontalAlignment = HorizontalAlignment.Center };
				var vi_tb = new Viewbox() { Child = tb, Stretch = Stretch.Uniform };
				var dp = new DockPanel() { LastChildFill = true };
				dp.Children.Add(vi_tb);
				// With icons, the title docks on top at 40 high (0 when blank) and the icons fill
				// the rest. The content height is limited to the grid height divided by at most
				// three.
				if ((item.Icons.Count > 0))
				{
					DockPanel.SetDock(vi_tb, Dock.Top);
					vi_tb.Height = string.IsNullOrWhiteSpace(title) ? 0 : 40;
					dp.Children.Add(new Viewbox() { Child = icupg, Stretch = Stretch.Uniform });
					dp.MaxHeight = g.ActualHeight / Math.Min(3, g.Rows);
				}
				else
				{
					// Text-only buttons keep their title within two thirds of one cell's height
					// and width.
					vi_tb.MaxHeight = g.ActualHeight / g.Rows / 1.5;
					vi_tb.MaxWidth = g.ActualWidth / g.Columns / 1.5;
					vi_tb.Margin = new Thickness(10);
				}
				//	add content
				var btn = new Button { Content = dp, Tag = item.Argument, Style = (Style)this.FindResource("SelectOptionButtonStyle") };
				g.Children.Add(btn);
				// The option is read back from the sender's Tag, not captured from the loop.
				btn.Click += (sender1, e1) =>
				 {
					 var btn1 = (Button)sender1;
					 var option = btn1.Tag;
					 onSelect(option);
				 };
			}
			// The negative margin extends the grid 2 pixels beyond its slot on each side.
			g.Margin = new Thickness(-2);
		}

		void SelectOptionView_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
