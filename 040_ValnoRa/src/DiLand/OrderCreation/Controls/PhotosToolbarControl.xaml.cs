using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	[SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable" )]
	public partial class PhotosToolbarControl : System.Windows.Controls.UserControl {

		private readonly CommandRegistry commandRegistry;
		private Boolean isShowingAllPhotos = true;

		public static readonly DependencyProperty AllowAddPhotosProperty = DependencyProperty.Register(
			"AllowAddPhotos", typeof( Boolean ), typeof( PhotosToolbarControl ), new UIPropertyMetadata( false ) );
		public static readonly DependencyProperty AllowReloadPhotosProperty = DependencyProperty.Register(
			"AllowReloadPhotos", typeof( Boolean ), typeof( PhotosToolbarControl ), new PropertyMetadata( false ) );
		public static readonly DependencyProperty AllowSelectionProperty = DependencyProperty.Register(
			"AllowSelection", typeof( Boolean ), typeof( PhotosToolbarControl ), new UIPropertyMetadata( true ) );
		public static readonly DependencyProperty AllowShowFoldersProperty = DependencyProperty.Register(
			"AllowShowFolders", typeof( Boolean ), typeof( PhotosToolbarControl ), new UIPropertyMetadata( false ) );
		public static readonly DependencyProperty AllowShowSequenceProperty = DependencyProperty.Register(
			"AllowShowSequence", typeof( Boolean ), typeof( PhotosToolbarControl ), new UIPropertyMetadata( true ) );
		public static readonly DependencyProperty AllowZoomInZoomOutProperty = DependencyProperty.Register(
			"AllowZoomInZoomOut", typeof( Boolean ), typeof( PhotosToolbarControl ), new PropertyMetadata( true ) );
		public static readonly DependencyProperty MediaItemsControlProperty = DependencyProperty.Register(
			"MediaItemsControl", typeof( MediaItemsControl ), typeof( PhotosToolbarControl ), new UIPropertyMetadata() );
		public static readonly DependencyProperty ShowSequenceForSelectionProperty = DependencyProperty.Register(
			"ShowSequenceForSelection", typeof( Boolean ), typeof( PhotosToolbarControl ), new UIPropertyMetadata( true ) );

		/// <summary>
		/// Initializes a new instance of the <see cref="PhotosToolbarControl" /> class.
		/// </summary>
		public PhotosToolbarControl() {
			this.InitializeComponent();

			// 1. ViewCommands

			commandRegistry = new CommandRegistry( this );
			commandRegistry.Register( "SelectAll", new Action( SelectAll ) );
			commandRegistry.Register( "UnselectAll", new Action( UnselectAll ) );
			commandRegistry.Register( "ZoomIn", new Action( this.ZoomIn ) );
			commandRegistry.Register( "ZoomOut", new Action( this.ZoomOut ) );
			commandRegistry.Register( "ShowSequence", new Action( this.ShowSequence ) );

			// 2. Photos specific stuff

			commandRegistry.Register( "ShowFolders", new Action( this.ShowFolders ) );
			// The command names here must match the names used in the XAML bindings; renaming one
			// silently breaks its button.
			commandRegistry.Register( "OpenSortPhotosContextMenu", new Action( delegate { ViewUtils.OpenContextMenu( SortPhotosButton ); } ) );
			commandRegistry.Register( "SortByName", new Action( delegate { this.SortPhotosByName( true ); } ) );
			commandRegistry.Register( "SortByNameDesc", new Action( delegate { this.SortPhotosByName( false ); } ) );
			commandRegistry.Register( "SortByDateTaken", new Action( delegate { this.SortPhotosByDateTaken( true ); } ) );
			commandRegistry.Register( "SortByDateTakenDesc", new Action( delegate { this.SortPhotosByDateTaken( false ); } ) );
			commandRegistry.Register( "ReloadPhotos", new Action( this.ReloadPhotos ) );

			this.Loaded += WhenLoaded;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow the user to adding photos. This only applies when displaying photos from all photos.
		/// </summary>
		/// <value><c>true</c> to allow the user to add photos; otherwise, <c>false</c>.</value>
		public Boolean AllowAddPhotos {
			get { return (Boolean) GetValue( AllowAddPhotosProperty ); }
			set { SetValue( AllowAddPhotosProperty, value ); }
		}

		public Boolean AllowReloadPhotos {
			get { return (Boolean) GetValue( AllowReloadPhotosProperty ); }
			set { SetValue( AllowReloadPhotosProperty, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow the user to make selections in the media.
		/// </summary>
		/// <value><c>true</c> to allow the user to make selections in the media; otherwise, <c>false</c>.</value>
		public Boolean AllowSelection {
			get { return (Boolean) GetValue( AllowSelectionProperty ); }
			set { SetValue( AllowSelectionProperty, value ); }
		}

		public Boolean AllowShowFolders {
			get { return (Boolean) GetValue( AllowShowFoldersProperty ); }
			set { SetValue( AllowShowFoldersProperty, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow the user to show a sequence view of all the photos, or the selected photos.
		/// </summary>
		/// <value><c>true</c> to allow the user to show a sequence view of all the photos, or the selected photos; otherwise, <c>false</c>.</value>
		public Boolean AllowShowSequence {
			get { return (Boolean) GetValue( AllowShowSequenceProperty ); }
			set { SetValue( AllowShowSequenceProperty, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the user can zoom in or out.
		/// </summary>
		/// <value><c>true</c> if to allow the user to zoom in and out; otherwise, <c>false</c>.</value>
		public Boolean AllowZoomInZoomOut {
			get { return (Boolean) GetValue( AllowZoomInZoomOutProperty ); }
			set { SetValue( AllowZoomInZoomOutProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the media items control.
		/// </summary>
		/// <value>The media items control.</value>
		public MediaItemsControl MediaItemsControl {
			get { return (MediaItemsControl) GetValue( MediaItemsControlProperty ); }
			set { SetValue( MediaItemsControlProperty, value ); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the sequence only for the selected photos, or all photos.
		/// </summary>
		/// <value><c>true</c> show the sequence only for selected; otherwise, <c>false</c>.</value>
		public Boolean ShowSequenceForSelection {
			get { return (Boolean) GetValue( ShowSequenceForSelectionProperty ); }
			set { SetValue( ShowSequenceForSelectionProperty, value ); }
		}

		public void SortPhotosByDateTaken( Boolean ascending ) {
			// Date taken is only known once an item is validated, so this sort asks for
			// initialization first.
			Sort( ascending, true, delegate( PhotoItem x ) { return x.DateTaken; } );
			if ( ascending ) {
				UpdateSortPhotosButton( "SortByDateTaken.png" );
			}
			else {
				UpdateSortPhotosButton( "SortByDateTakenDesc.png" );
			}
		}

		public void SortPhotosByName( Boolean ascending ) {
			Sort( ascending, false );
			if ( ascending ) {
				UpdateSortPhotosButton( "SortByName.png" );
			}
			else {
				UpdateSortPhotosButton( "SortByNameDesc.png" );
			}
		}

		private void ReloadPhotos() {
			// Does nothing if the toolbar is not hosted inside a SelectPhotosView.
			var selectPhotosView = WindowsUtils.FindAncestor<SelectPhotosView>( this );
			if ( selectPhotosView != null ) {
				selectPhotosView.ReloadPhotos();
			}
		}

		/// <summary>
		/// MediaItemsControl must be set before any command runs, because these handlers do not
		/// check it for null.
		/// </summary>
		private void SelectAll() {
			MediaItemsControl.SelectAll();
		}

		private void ShowFolders() {
			var navigator = NavigationUtils.GetViewNavigator<OrderViewState>( this );
			MediaItemsControl isc = MediaItemsControl;
			// Toggles between the folder tree root and the flat all-photos filter. The flag starts
			// true, so the first call switches to folders.
			if ( isShowingAllPhotos ) {
				isc.ApplyFilter( navigator.ViewState.PhotoLoader.Root );
			}
			else {
				isc.ApplyFilter( new AllPhotosMediaFilter( navigator.ViewState.PhotoLoader ) );
			}
			// The flag is flipped only after the filter is applied, so it always names the filter
			// now in effect.
			isShowingAllPhotos = !isShowingAllPhotos;
			isc.UpdateView();
		}

		/// <summary>
		/// Records the current selection for the zoom view, then opens a full-screen sequence over
		/// every opened item, starting at the last selected one.
		/// </summary>
		private void ShowSequence() {
			var navigator = NavigationUtils.GetViewNavigator<OrderViewState>( this );

			navigator.ViewState.ZoomSelectedPhotos.Clear();
			navigator.ViewState.ZoomSelectedPhotos.AddRange( MediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList() );

			Int32 cursorIndex = 0;
			PhotoItem lastSelectedPhoto = MediaItemsControl.LastSelectedItem as PhotoItem;
			if ( lastSelectedPhoto != null ) {
				// If the last selected photo is not among the opened items, IndexOf returns -1,
				// which is clamped to the first item. For example, with three items and the last
				// selected at position 2, the sequence starts at index 2.
				cursorIndex = MediaItemsControl.GetOpenedItems<PhotoItem>().ToList().IndexOf( lastSelectedPhoto );
				cursorIndex = cursorIndex < 0 ? 0 : cursorIndex;
			}

			var clones = MediaItemsControl.GetOpenedItems<PhotoItem>().ToList();
			// With no opened items, no task is started, so the button does nothing.
			if ( clones.Count > 0 )
				navigator.StartTask(
					new SimpleViewTask(
						ViewStepPosition.LastView, new PhotoZoomViewStep( clones, cursorIndex, ShowSequenceForSelection )
					)
				);
		}

		/// <summary>
		/// Shows the wait display, then sorts the opened items by the given key functions. With
		/// requireInitialize false and no functions, as for sorting by name, the sort relies on
		/// whatever default order ApplySortByFunctions applies.
		/// </summary>
		private void Sort( Boolean ascending, Boolean requireInitialize, params Func<PhotoItem, IComparable>[] funcs ) {
			// Assumes the toolbar sits inside an IOrderView; if none is found, DisplayWait throws
			// a NullReferenceException.
			IOrderView ownerOfContextMenu = WindowsUtils.FindAncestor<IOrderView>( this );
			ownerOfContextMenu.DisplayWait();
			SortPhotosButton.ContextMenu.IsOpen = false;
			// Ensures that the user sees the context being closed before sorting begins.
			IEnumerable<PhotoItem> photos = MediaItemsControl.GetOpenedItems<PhotoItem>();
			// The wait display and menu close run on the UI thread now; the 200 ms sleep on a pool
			// thread gives them time to render before sorting starts. Item validation also runs
			// here so the UI stays responsive.
			System.Threading.ThreadPool.QueueUserWorkItem( delegate( Object state ) {
				System.Threading.Thread.Sleep( 200 );
				if ( requireInitialize ) {
					foreach ( PhotoItem photoItem in photos ) {
						photoItem.Validate();
					}
				} // ensures that all items are initialized before sorting
				// Sorting and view updates touch WPF objects and must run back on the dispatcher
				// thread. HideWait is called here only, so if ApplySortByFunctions throws, the
				// wait display stays up.
				Dispatcher.BeginInvoke(
					( Action )delegate {
						MediaItemsControl.ApplySortByFunctions( ascending, requireInitialize, funcs );
						MediaItemsControl.UpdateView();
						ownerOfContextMenu.HideWait();
					}
				);
			} );
		}

		private void UnselectAll() {
			MediaItemsControl.UnselectAll();
		}

		/// <summary>
		/// Replaces the button content so its icon shows the active sort order, while the label
		/// stays the same.
		/// </summary>
		private void UpdateSortPhotosButton( String icon ) {
			SortPhotosButton.Content = new IconAndText() {
				Icon = GetImageHelper.GetImage( "ContextMenuIcons", icon ),
				Text = LocManager.GetString( "S_Buttons_SortPhotos" ),
				CircleVisibility = Visibility.Visible,
				IconMargin = new Thickness( 5 )
			};
		}

		#region Management functions

		private void WhenLoaded( Object sender, RoutedEventArgs e ) {
			// Skipped in the designer, where DiLandApp.Core and its settings are not available.
			if ( DesignerProperties.GetIsInDesignMode( this ) ) {
				return;
			}
			// Disables zooming for these system types and for a two-row grid layout. Any of these
			// checks can only turn zoom off; none turns it back on.
			DiLandApp.Core.GetActualMainWindowSize();
			if ( DiLandApp.Core.SystemSettings.IsAlviVik ) AllowZoomInZoomOut = false;
			if ( DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro ) AllowZoomInZoomOut = false;
			// The cast throws if the SelectPhotosRows resource is missing or is not an Int32.
			if ( (int) FindResource( "SelectPhotosRows" ) == 2 ) AllowZoomInZoomOut = false;
		}

		private void ZoomIn() {
			// The first visible item is captured before zooming so the view can scroll back to it
			// afterwards. With no visible item, nothing happens.
			MediaItem item = MediaItemsControl.FirstVisibleItem;
			if ( item != null ) {
				MediaItemsControl.ZoomIn();
				MediaItemsControl.UpdateView( item );
			}
		}

		private void ZoomOut() {
			MediaItem item = MediaItemsControl.FirstVisibleItem;
			if ( item != null ) {
				// Only zoom out is guarded by CanZoomOut; zoom in is left to MediaItemsControl.
				if ( MediaItemsControl.CanZoomOut() ) {
					MediaItemsControl.ZoomOut();
					MediaItemsControl.UpdateView( item );
				}
			}
		}

		#endregion
	}
}
