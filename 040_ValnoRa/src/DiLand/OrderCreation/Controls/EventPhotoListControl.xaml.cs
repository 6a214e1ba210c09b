/*
 * Shows photos one page at a time in a grid whose page size is Rows × Columns, which is 3 × 3 by
 * default. AddPhotos replaces the whole photo set. ChangePageTo loads that page's range into the
 * list box and then raises PageChanged. currentPage starts at -1, so nothing is shown until a page
 * is entered, for example through MoveToFirstPage or MoveToNextPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Collections;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp;
using WpfAnimatedGif;
using System.Windows.Media.Animation;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public partial class EventPhotoListControl : UserControl
	{
		#region FIELDS

		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register("Columns", typeof(Int32), typeof(EventPhotoListControl), new UIPropertyMetadata(3));

		public static readonly DependencyProperty RowsProperty =
			DependencyProperty.Register("Rows", typeof(Int32), typeof(EventPhotoListControl), new UIPropertyMetadata(3));

		/// <summary>
		/// At -1 CanMoveToPreviousPage is false. If at least one page exists, CanMoveToNextPage is
		/// true, so MoveToNextPage enters page 0.
		/// </summary>
		private int currentPage = -1;

		private IList<OrderableEventPhoto> currentPageImages = new List<OrderableEventPhoto>();

		private PaginatedList<OrderableEventPhoto> images = new PaginatedList<OrderableEventPhoto>();

		private readonly Size minImageSize = new Size(160, 120);

		private List<OrderableEventPhoto> prevList = new List<OrderableEventPhoto>();

		private List<OrderableEventPhoto> prevList2 = new List<OrderableEventPhoto>();

		private IList<OrderableEventPhoto> selectedImages = new List<OrderableEventPhoto>();

		#endregion FIELDS

		#region CONSTRUCTORS

		public EventPhotoListControl()
		{
			InitializeComponent();
		}

		#endregion CONSTRUCTORS

		#region PROPERTIES

		public Int32 Columns
		{
			get { return (Int32)GetValue(ColumnsProperty); }
			set { SetValue(ColumnsProperty, value); }
		}

		public int CurrentPage
		{
			get { return currentPage; }
		}

		public int EventPhotoNumberFontSize
		{
			get
			{
				return DiLandApp.Core.Settings.EventPhotoNumberFontSize;
			}
		}

		public Visibility EventPhotoNumberVisibility
		{
			get
			{
				if(DiLandApp.Core.Settings.EventPhotoNumberFontSize <= 0)
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Recomputes the page size first, so the count matches the current Rows and Columns even
		/// if they were changed through the dependency properties.
		/// </summary>
		public int PageCount
		{
			get
			{
				UpdatePageSize();
				return images.PageCount;
			}
		}

		public Int32 Rows
		{
			get { return (Int32)GetValue(RowsProperty); }
			set { SetValue(RowsProperty, value); }
		}

		#endregion PROPERTIES

		#region METHODS

		/// <summary>
		/// Does not change currentPage or refresh the list box; the caller has to change the page
		/// afterwards for the new photos to appear.
		/// </summary>
		public void AddPhotos(IList<OrderableEventPhoto> photos)
		{
			UpdatePageSize();

			images.Clear();
			images.AddRange(photos);
		}

		public bool CanMoveToNextPage()
		{
			// Example: with PageCount 3, pages -1, 0 and 1 can advance, while page 2 cannot.
			return currentPage < images.PageCount - 1;
		}

		public bool CanMoveToPreviousPage()
		{
			return currentPage > 0;
		}

		/// <summary>
		/// Does no range check; callers go through the Can… methods or pass a page index they know
		/// is valid.
		/// </summary>
		public void ChangePageTo(int page)
		{
			currentPage = page;
			OnEnterPage();
			OnPageChanged();
		}

		/// <summary>
		/// Changes both dimensions by diff, so diff 1 turns 3 × 3 into 4 × 4 with 16 photos per
		/// page. The page index stays the same, so it now covers a different slice of photos.
		/// </summary>
		public void ChangeSizeTo(int diff)
		{
			Columns += diff;
			Rows += diff;

			images.PageSize = Columns * Rows;

			ChangePageTo(currentPage);
		}

		public IEnumerable<OrderableEventPhoto> GetSelectedImages()
		{
			// Queries every page, not just the current one. The query is deferred, so Selected is
			// read when the result is enumerated.
			return from ol in images
						 where ol.Selected
						 select ol;
		}

		public void MoveToFirstPage()
		{
			ChangePageTo(0);
		}

		public void MoveToNextPage()
		{
			if(CanMoveToNextPage())
				ChangePageTo(currentPage + 1);
		}

		public void MoveToPrevPage()
		{
			if(CanMoveToPreviousPage())
				ChangePageTo(currentPage - 1);
		}

		public void UpdatePageSize()
		{
			images.PageSize = Rows * Columns;
		}

		protected void OnPageChanged()
		{
			if(PageChanged != null)
				PageChanged(this, new EventArgs());
		}

		protected void OnPhotoSelected(OrderableEventPhoto photo)
		{
			if(PhotoSelected != null)
				PhotoSelected(this, new PhotoEventArgs(photo));
		}

		private void OnEnterPage()
		{
			// Replaces ItemsSource with a new page range, so the list box shows only this page.
			currentPageImages = images.GetPageRange(currentPage);

			PhotosListBox.ItemsSource = currentPageImages;
		}
		
		#endregion METHODS

		#region EVENTS

		public event EventHandler PageChanged;

		public event EventHandler<PhotoEventArgs> PhotoSelected;

		#endregion EVENTS
	}

	public class PhotoEventArgs : EventArgs
	{
		#region CONSTRUCTORS
		public PhotoEventArgs(OrderableEventPhoto photo)
		{
			Photo = photo;
		}
		#endregion

		#region PROPERTIES
		public OrderableEventPhoto Photo { get; set; }
		#endregion
	}
}
