/*
 * Lists what an order contains: one grid row per composition and one per product and paper type
 * among the selected photos, each with edit and delete buttons. UpdateData rebuilds the grid from
 * the navigator's view state, and each row's buttons carry a Key naming the item. Editing starts a
 * composition or photo editing task; deleting changes the view state and rebuilds the grid. Save
 * and process first ask for a project name in a dialog.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.SL.SilverlightApp.Navigation.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public class OrderSummaryView : UserControl
	{
		/// <summary>
		/// Swapped into the row text in place of any Glossy or Matte in Key.ToString's output.
		/// </summary>
		private readonly string glossyString = LocManager.GetString("S_Texts_Glossy");

		private readonly string matteString = LocManager.GetString("S_Texts_Matte");

		internal Button
			btSave,
			btProcess;

		internal Grid
			ProductsGrid;

		private bool _contentLoaded;

		public OrderSummaryView()
		{
			this.InitializeComponent();
			this.Loaded += this.WhenLoaded;
		}

		public void AddProducts()
		{
			var navigator = ViewUtils.GetNavigator(this);
			// A new session id and cleared selection state let the add-product task start from
			// scratch.
			navigator.ViewState.SessionId = System.Guid.NewGuid().ToString();
			navigator.ViewState.SelectedProduct = null;
			navigator.ViewState.CurrentProductToFilter = null;
			navigator.ViewState.CurrentCompositionOrderItem = null;
			navigator.ViewState.SelectedPhotos.Clear();
			navigator.StartTask(new AddProductViewTask());
		}

		public void ProcessOrder()
		{
			var navigator = ViewUtils.GetNavigator(this);
			var initialText = navigator.ViewState.Order.Name ?? string.Empty;
			var content = new ProcessView.InputTextProcessView(initialText);
			// IsSaved is set before the dialog opens, so it holds even if the confirm callback
			// never runs; the callback stores the typed name and moves on.
			navigator.ViewState.Order.IsSaved = true;
			ViewUtils.OpenDialog(this, "S_Views_OrderSummary_ProjectName", content, () => {
				navigator.ViewState.Order.Name = content.TypedText;
				navigator.ActivateNextView();
			}, null, null);
		}

		public void SaveOrder()
		{
			var navigator = ViewUtils.GetNavigator(this);
			var initialText = navigator.ViewState.Order.Name ?? string.Empty;
			var content =
				new ProcessView.InputTextProcessView(initialText);
			navigator.ViewState.Order.IsSaved = true;
			ViewUtils.OpenDialog(this, "S_Views_OrderSummary_ProjectName", content, () =>
			{
				navigator.ViewState.Order.Name = content.TypedText;
				navigator.StartTask(new SaveOrderViewTask());
			}, null, null);

		}

		private void AddSeparator()
		{
			var grid = this.ProductsGrid;
			grid.RowDefinitions.Add(new RowDefinition());
			var line = new Border()
			{
				BorderBrush =
				   new SolidColorBrush(Colors.White),
				BorderThickness = new Thickness(0, 1, 0, 0),
				Margin = new Thickness(0, 2, 0, 2),
				VerticalAlignment = VerticalAlignment.Center
			};
			grid.Children.Add(line);

			// The separator takes its own new row, spanning every column defined on the grid.
			Grid.SetRow(line, grid.RowDefinitions.Count - 1);
			Grid.SetColumnSpan(line, grid.ColumnDefinitions.Count);
		}

		private void AddToGrid(Key k)
		{
			// HalfMargin must resolve to a Thickness: .Value on a missing resource throws
			// InvalidOperationException.
			var halfMargin = this.TryFindResource(
				"HalfMargin") as Thickness?;

			var grid = this.ProductsGrid;
			// Each item uses two rows, its own and the separator's, so the second item lands on
			// row 2 and its separator on row 3.
			grid.RowDefinitions.Add(new RowDefinition());
			int row = grid.RowDefinitions.Count - 1;

			var name = new TextBlock
			{
				Text =
					k.ToString().Replace("Glossy", glossyString)
					.Replace("Matte", matteString),
				VerticalAlignment = VerticalAlignment.Center,
				Margin = halfMargin.Value,
				MinWidth = 384
			};

			grid.Children.Add(name);
			Grid.SetRow(name, row);
			var open =
				new Button { Content = LocManager.GetString("S_Buttons_EditItem") };
			// The Key in Tag tells the click handlers which item the button belongs to.
			open.Tag = k;
			open.Margin = halfMargin.Value;
			open.Click += this.OpenItem_Click;

			Grid.SetRow(open, row);
			Grid.SetColumn(open, 1);

			var remove =
				new Button
				{
					Content = LocManager.GetString("S_Buttons_DeleteItem")
				};
			remove.Margin = halfMargin.Value;
			remove.Tag = k;
			Grid.SetRow(remove, row);
			Grid.SetColumn(remove, 2);
			remove.Click += this.RemoveItem_Click;
			grid.Children.Add(open);
			grid.Children.Add(remove);
			this.AddSeparator();
		}

		private void OpenItem_Click(object sender, RoutedEventArgs e)
		{
			var btn = (Button)sender;
			var k = btn.Tag as Key;
			this.OpenItem(k);
		}

		private void OpenItem(Key k)
		{
			var navigator = ViewUtils.GetNavigator(this);
			// History is cleared before the edit task starts; a composition row opens the
			// composition editor, any other row filters photos by its product and paper type.
			navigator.ClearHistory();
			if (k.Comp != null)
			{
				navigator.ViewState.CurrentCompositionOrderItem = k.Comp;
				navigator.StartTask(new EditCompositionViewTask());
			}
			else
			{
				navigator.ViewState.CurrentCompositionOrderItem = null;
				navigator.ViewState.CurrentProductToFilter = k.Product;
				navigator.ViewState.CurrentPaperTypeToFilter = k.PaperType;
				navigator.StartTask(new EditPhotosViewTask());
			}
		}

		private void RemoveItem_Click(object sender, RoutedEventArgs e)
		{
			var navigator = ViewUtils.GetNavigator(this);
			var btn = (Button)sender;
			var k = btn.Tag as Key;
			// For a composition, its cloned photos are dropped and the rest with its id are
			// deselected; for a product row, selected photos with the same Product instance and
			// paper type are deselected. PurgePhotos then runs and the grid is rebuilt.
			if (k.Comp != null)
			{
				navigator.ViewState.Order.Compositions.Remove(k.Comp);
				navigator.ViewState.Photos.RemoveAll(
					x =>
						x.CompositionOrderItemId ==
						k.Comp.CompositionOrderItemId &&
						x.IsCloned);

				foreach (var photoItem in navigator.ViewState.Photos)
				{
					if (photoItem.CompositionOrderItemId == k.Comp.
						CompositionOrderItemId)
					{
						photoItem.IsSelected = false;
					}
				}
			}
			else
			{
				foreach (var photoItem in navigator.ViewState.Photos)
				{
					if (ReferenceEquals(photoItem.Product,
						k.Product) && photoItem.PaperType ==
						k.PaperType && photoItem.IsSelected)
					{
						photoItem.IsSelected = false;
					}
				}
			}

			navigator.ViewState.PurgePhotos();
			this.UpdateData();
		}

		private List<Key> UpdateData()
		{
			var all = new List<Key>();
			var navigator = ViewUtils.GetNavigator(this);
			var vs = navigator.ViewState;

			// Clearing children and rows together restarts row numbering at 0 for AddToGrid.
			this.ProductsGrid.Children.Clear();
			this.ProductsGrid.RowDefinitions.Clear();

			foreach (var item in vs.Order.Compositions)
			{
				var k = new Key();
				k.Product = item.Product;
				k.PaperType = item.PaperType;
				k.Comp = item;
				k.Quantity = item.Quantity;

				all.Add(k);
				this.AddToGrid(k);
			}

			// Composition products are left out because the loop above already lists them; photos
			// without a product are skipped.
			var photos =
				vs.Photos.Where(x => x.IsSelected && x.Product != null
				  && !x.Product.IsComposition).ToList();
			// Selected photos of product P on one paper type with quantities 1, 2 and 1 make one
			// row with Quantity 4.
			var query =
				from s in photos
				group s by new {s.Product, s.PaperType} into g
				select new
				{
					g.Key.Product,
					g.Key.PaperType,
					Total = g.Sum(s => s.Quantity)
				};

			foreach (var item in query)
			{
				var k = new Key();
				k.Product = item.Product;
				k.PaperType = item.PaperType;
				k.Quantity = item.Total;

				all.Add(k);
				this.AddToGrid(k);
			}

			return all;
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			// The process button's caption depends on whether the app is in customer mode.
			this.btProcess.Content =
				DiLandApp.Core.IsInCustomerMode ? LocManager.GetString("S_Views_OrderSummary_PBD_SaveForPrinting") : LocManager.GetString("S_Views_OrderSummary_PrintNow");

			this.UpdateData();
		}

		[SuppressMessage(
		"Microsoft.Usage",
		"CA1806:DoNotIgnoreMethodResults",
		MessageId = "System.Windows.Application.LoadComponent(System.Object,System.Uri)"),
		SuppressMessage(
		"Microsoft.Usage",
		"CA2209:AssembliesShouldDeclareMinimumSecurity")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Navigation/Views/OrderSummaryView.xaml", System.UriKind.Relative));
			this.btSave = (System.Windows.Controls.Button)this.FindName("btSave");
			this.btProcess = (System.Windows.Controls.Button)this.FindName("btProcess");
			this.ProductsGrid = (System.Windows.Controls.Grid)this.FindName("ProductsGrid");
		}

		/// <summary>
		/// Describes one summary row; Comp is set only for composition rows. ToString needs Product
		/// and its Parent to be non-null.
		/// </summary>
		private class Key
		{
			public CompositionOrderItem Comp;

			public PaperType PaperType;

			public Product Product;

			public int Quantity;

			public override string ToString()
			{
				return this.Product.Parent.Name + " " + this.Product.Name +
					" " + this.PaperType + " x " + this.Quantity;
			}
		}
	}
}
