/*
 * Lets the user pick one photo as the cover of a photo book from the photos already chosen in the
 * navigator's ViewState. On load, only photos without errors are listed, their quantity controls
 * are hidden, and the list is passed to PhotoLoader. The view is its own DataContext, so the tile
 * size set by the resize methods reaches the XAML through the two dependency properties.
 * ConfirmView stores the first valid selected photo as the product's Cover. On unload, the view
 * removes its PropertyChanged handlers from the photos and clears the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Collections;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;



namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public partial class SelectCoverView
	{
		#region fields
		/// <summary>
		/// The registered default is 100, but the constructor sets both sizes to 300.
		/// </summary>
		public static readonly DependencyProperty ItemHeightProperty =
			DependencyProperty.Register("ItemHeight", typeof(double), typeof(SelectCoverView), new PropertyMetadata(100.0));
		public static readonly DependencyProperty ItemWidthProperty =
			DependencyProperty.Register("ItemWidth", typeof(double), typeof(SelectCoverView), new PropertyMetadata(100.0));
		#endregion



		#region properties
		public double ItemHeight
		{
			get { return (double)GetValue(ItemHeightProperty); }
			set { SetValue(ItemHeightProperty, value); }
		}


		public double ItemWidth
		{
			get { return (double)GetValue(ItemWidthProperty); }
			set { SetValue(ItemWidthProperty, value); }
		}
		#endregion


		#region methods
		public SelectCoverView()
		{
			InitializeComponent();
			Loaded += WhenLoaded;
			Unloaded += WhenUnloaded;
			// Bindings to ItemHeight and ItemWidth in the markup resolve against this view.
			DataContext = this;

			ItemHeight = 300;
			ItemWidth = 300;

			lb.SelectionChanged += WhenSelectionChanged;
		}



		/// <summary>
		/// Returns false and shows an alert when no valid photo is selected, which keeps the
		/// navigator on this view; otherwise it sets Cover and returns true.
		/// </summary>
		public bool ConfirmView()
		{
			var nav = this.GetNavigator();
			var pb = nav.ViewState.SelectedProduct as PhotoBookProduct;

			var selPhotos = lb.SelectedItems.OfType<PhotoItem>().Where(pi => pi.Error == false);
			var selCount = selPhotos.Count();
			if (selCount == 0)
			{
				var m = LocManager.GetString("S_Views_SelectPhotos_SelectOnePhotoAlert");
				MessageBox.Show(m);
				return false;
			}
			// Only the first selected photo is used, even when several are selected.
			pb.Cover = selPhotos.ElementAt(0);
			return true;
		}



		public void DecrementPhotoSize()
		{
			// Starting from 300, tiles shrink to 250 and then 200, after which shrinking stops;
			// growing has no upper limit.
			if (ItemHeight > 200)
			{
				ItemHeight -= 50;
				ItemWidth -= 50;
			}
		}



		public void IncrementPhotoSize()
		{
			ItemHeight += 50;
			ItemWidth += 50;
		}



		public void SelectAll()
		{
			lb.SelectAll();
		}



		public void SelectNone()
		{
			lb.SelectedItems.Clear();
		}



		private void UpdatePhotoProperties(PhotoItem p)
		{
			p.SetQuantityVisibility = Visibility.Collapsed;
		}
		#endregion



		#region event handlers and Notify
		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			var nav = this.GetNavigator();
			var photos = (nav.ViewState.SelectedPhotos.Where(x => x.Error == false)).ToList();
			foreach (var item in photos)
			{
				item.ProductQuantityVisibility = Visibility.Collapsed;
				item.SetQuantityVisibility = Visibility.Collapsed;
			}
			// The filtered list is bound to the list box, and photos.ToList() passes PhotoLoader a
			// separate list.
			this.lb.ItemsSource = photos;

			nav.ViewState.PhotoLoader.Enqueue(photos.ToList());
		}



		private void WhenSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var item in e.AddedItems)
			{
				var p = (PhotoItem)item;
				// A newly selected photo gets a quantity of at least 1.
				if (p.Quantity == 0)
					p.Quantity = 1;
				UpdatePhotoProperties(p);
			}
			foreach (var item in e.RemovedItems)
			{
				var p = (PhotoItem)item;
				p.SetQuantityVisibility = Visibility.Collapsed;
			}
		}



		private void WhenPhotoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Quantity"))
			{
				var p = (PhotoItem)sender;
				UpdatePhotoProperties(p);
			}
		}



		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// When ItemsSource is not a sequence of PhotoItem, no handlers are removed, but the
			// source is still cleared.
			var items = lb.ItemsSource as IEnumerable<PhotoItem>;
			if (items != null)
			{
				foreach (var item in items)
				{
					item.PropertyChanged -= WhenPhotoPropertyChanged;
				}
			}
			lb.ItemsSource = null;
		}
		#endregion
	}
}
