/*
 * On its first Loaded event with a navigator available, sets up the photo grid `mic`: it takes
 * column and row counts from resources, sets the loader from the order view state, and applies a
 * filter for the current product and order line. It then applies a sort, refreshes the view and
 * switches every opened item to in-cell preview. `Confirm` sets `Sorted` in the shared view state,
 * so any later setup of this view passes `Position` as the sort key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for SortPhotosView.xaml
    /// </summary>
    public partial class SortPhotosView : UserControl, IConfirmable
    {
		/// <summary>
		/// Set only after setup finishes, because `Loaded` can fire again when the control
		/// re-enters the visual tree; without it the filter and sort would be applied again.
		/// </summary>
		private bool loaded;
        public SortPhotosView()
        {
            this.InitializeComponent();
			this.Loaded += WhenLoaded;
        }

        #region IConfirmable

			/// <summary>
			/// Always returns true, so this view never blocks moving on; without a navigator it
			/// changes nothing.
			/// </summary>
			public bool Confirm()
			{
				var navigator = this.GetViewNavigator<OrderViewState>();
				if (navigator != null)
				{
					navigator.ViewState.Sorted = true;
				}
				return true;
			}

		
		#endregion

		/// <summary>
		/// Does nothing when no navigator is found, even though the loop itself does not use the
		/// navigator.
		/// </summary>
		private void ChangePreviewMode(PhotoPreviewMode newPreviewMode)
		{
			var navigator = this.GetViewNavigator<OrderViewState>();
			if (navigator != null)
			{
				var openedItems = mic.GetOpenedItems<PhotoItem>();
				foreach (var item in openedItems)
				{
					item.PreviewMode = newPreviewMode;
				}
			}
		}

		private void WhenLoaded(Object sender, RoutedEventArgs e)
		{
			if (!loaded)
			{
				var navigator = this.GetViewNavigator<OrderViewState>();
				if (navigator != null)
				{
					// `FindResource` throws if either key is missing, and the cast needs each
					// resource to be a boxed int.
					mic.Columns = (int)this.FindResource("SelectPhotosColumns");
                    mic.Rows = (int)this.FindResource("SelectPhotosRows");
					mic.Loader = navigator.ViewState.PhotoLoader;
					mic.ApplyFilter(new AllSelectedPhotosMediaFilter(navigator.ViewState.PhotoLoader,
						navigator.ViewState.Product, null, navigator.ViewState.CurrentOrderLineGuid));
					// Before the first confirm, no key function is passed; after it,
					// `item.Position` is passed as the key.
					if (!navigator.ViewState.Sorted)
					{
						mic.ApplySortByFunctions(true);
					}
					else
					{
						mic.ApplySortByFunctions(true, false, item => item.Position);
					}
					mic.UpdateView();
					this.ChangePreviewMode(PhotoPreviewMode.PreviewInCell);
					// Setting this only inside the navigator branch means a load with no navigator
					// retries on the next `Loaded`.
					loaded = true;
				}
			}
		}
    }
}
