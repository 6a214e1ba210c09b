/*
 * A WPF content control that shows one media item in a box that can be selected, dragged and
 * fitted with quantity, rotate and add-products controls. A caller drives selection through
 * RaiseSelectedEvent and RaiseUnselectedEvent. These either raise routed events for the template
 * to animate or set BackgroundOpacity directly. The commands registered in the constructor read
 * the PhotoItem from the content's DataContext and call back into the ancestor MediaItemsControl.
 * Dragging shifts the box through a TranslateTransform, which MoveTo later folds into Canvas.Left
 * and Canvas.Top. Template parts are null until OnApplyTemplate runs, so UpdateHelperBorders
 * changes nothing before then.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{

	public class MediaItemBox : ContentControl
	{
		public static readonly DependencyProperty BackgroundColorProperty;
		public static readonly DependencyProperty BackgroundOpacityProperty;
		public static readonly DependencyProperty QuantityProperty;
		public static readonly RoutedEvent SelectedEvent;
		public static readonly DependencyProperty SortableProperty;
		public static readonly RoutedEvent UnselectedEvent;

		// Fields
		readonly CommandRegistry commandRegistry;
		/// <summary>
		/// Shared by every instance; each drag step increments it, so the box dragged most recently
		/// is drawn above the others.
		/// </summary>
		static int zIndex = 1;
		Button addMoreProductsButton;
		bool isSelected;
		Border quantityBorder;
		Border rotateBorder;
		/// <summary>
		/// Holds the drag offset relative to the box's Canvas.Left and Canvas.Top; MoveTo animates
		/// it and then resets it to zero.
		/// </summary>
		TranslateTransform tt;

		// Methods
		static MediaItemBox()
		{
			BackgroundColorProperty = DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(MediaItemBox), new UIPropertyMetadata(Colors.DarkOrange));
			// Opacity starts at 0, so an unselected box shows no background until selection raises
			// it.
			BackgroundOpacityProperty = DependencyProperty.Register("BackgroundOpacity", typeof(double), typeof(MediaItemBox), new UIPropertyMetadata(0.0));
			QuantityProperty = DependencyProperty.Register("Quantity", typeof(int), typeof(MediaItemBox), new UIPropertyMetadata(0));
			SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaItemBox));
			SortableProperty = DependencyProperty.Register("Sortable", typeof(bool), typeof(MediaItemBox), new UIPropertyMetadata(false));
			UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaItemBox));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaItemBox), new FrameworkPropertyMetadata(typeof(MediaItemBox)));
		}

		public MediaItemBox()
		{
			this.SizeChanged += WhenSizeChanged;
			tt = new TranslateTransform();
			RenderTransform = tt;
			commandRegistry = new CommandRegistry(this);
			// Both quantity commands go through ChangeQuantity, with a step of +1 or -1.
			commandRegistry.Register("IncQuantity", (() => ChangeQuantity(1)), null);
			commandRegistry.Register("DecQuantity", (() => ChangeQuantity(-1)), null);
			commandRegistry.Register("AddMoreProducts", AddMoreProducts, null);
			commandRegistry.Register("Rotate", Rotate, null);
		}

		event EventHandler clickedHandler;

		public event EventHandler Clicked
		{
			add
			{
				// The add and remove accessors read the delegate, build the combined one and swap
				// it in only if the field is unchanged, retrying otherwise, so concurrent
				// subscriptions do not lose each other's handlers.
				var current = clickedHandler;
				EventHandler original;
				do
				{
					original = current;
					var combined = (EventHandler)Delegate.Combine(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref clickedHandler, combined, original);
				} while (current != original);
			}

			remove
			{
				var current = clickedHandler;
				EventHandler original;
				do
				{
					original = current;
					var combined = (EventHandler)Delegate.Remove(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref clickedHandler, combined, original);
				} while (current != original);
			}
		}

		public event RoutedEventHandler Selected
		{
			add
			{
				base.AddHandler(SelectedEvent, value);
			}

			remove
			{
				base.RemoveHandler(SelectedEvent, value);
			}
		}

		public event RoutedEventHandler Unselected
		{
			add
			{
				base.AddHandler(UnselectedEvent, value);
			}

			remove
			{
				base.RemoveHandler(UnselectedEvent, value);
			}
		}

		public Color BackgroundColor
		{
			get
			{
				return (Color)GetValue(BackgroundColorProperty);
			}

			set
			{
				SetValue(BackgroundColorProperty, value);
			}
		}

		public double BackgroundOpacity
		{
			get
			{
				return (double)GetValue(BackgroundOpacityProperty);
			}

			set
			{
				SetValue(BackgroundOpacityProperty, value);
			}
		}



		public bool CanAddMoreProducts { get; set; }

		public bool CanChangeQuantity { get; set; }

		public bool CanRotate { get; set; }

		public bool Moved { get; set; }

		public int Quantity
		{
			get
			{
				return (int)GetValue(QuantityProperty);
			}

			set
			{
				SetValue(QuantityProperty, value);
			}
		}

		public bool Sortable
		{
			get
			{
				return (bool)GetValue(SortableProperty);
			}

			set
			{
				SetValue(SortableProperty, value);
			}
		}

		bool CanUseAnimation
		{
			get
			{
				// Animation is off on IxvonoQuickLab systems and on Windows versions before Vista.
				if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
				{
					return false;
				}
				return CommonUtils.IsWindowsVistaOrLater;
			}
		}

		public void MoveTo(double newX, double newY)
		{
			// For example, with Canvas.Left 100, a drag offset tt.X of 30 and newX 150, tt.X
			// animates from 30 to 50. On completion Left becomes 150 and tt.X is set to 0. The
			// animation is cleared so its held end value of 50 no longer overrides the local 0;
			// otherwise the box would appear at 200.
			var animX = new DoubleAnimation(tt.X, newX - Canvas.GetLeft(this), TimeSpan.FromSeconds(0.2));
			animX.Completed += ((self, e) =>
				{
					Canvas.SetLeft(this, newX);
					tt.X = 0;
					tt.BeginAnimation(TranslateTransform.XProperty, null);
				});
			var animY = new DoubleAnimation(tt.Y, newY - Canvas.GetTop(this), TimeSpan.FromSeconds(0.2));
			animY.Completed += new EventHandler((self, e) =>
			{
				Canvas.SetTop(this, newY);
				tt.Y = 0;
				tt.BeginAnimation(TranslateTransform.YProperty, null);
			});

			tt.BeginAnimation(TranslateTransform.XProperty, animX);
			tt.BeginAnimation(TranslateTransform.YProperty, animY);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			quantityBorder = GetTemplateChild("PART_QuantityBorder") as Border;
			rotateBorder = GetTemplateChild("PART_RotateBorder") as Border;
			addMoreProductsButton = GetTemplateChild("PART_AddMoreProductsButton") as Button;
			var border = GetTemplateChild("PART_SelectionBorder") as Border;
			if (border != null)
			{
				// Clicked fires on mouse down on the selection border only when dragging is not
				// allowed; the mouse-up handler below fires it only when dragging is allowed.
				border.PreviewMouseDown += border_PreviewMouseDown;
			}
			PreviewMouseUp += MediaItemBox_PreviewMouseUp;
			var thumb = GetTemplateChild("MediaItemThumb") as Thumb;
			if (thumb != null)
			{
				// A box that is not sortable removes the thumb from its parent Grid, so no drag
				// can start; this expects a Grid ancestor.
				if (!Sortable)
				{
					WindowsUtils.FindAncestor<Grid>(thumb).Children.Remove(thumb);
				}
				else
				{
					thumb.DragDelta += WhenThumbDragDelta;
					PreviewMouseUp += WhenPreviewMouseUp;
				}
			}
			UpdateHelperBorders();
		}

		public void RaiseSelectedEvent()
		{
			// The guard stops repeated calls from re-raising the event or reloading the quantity,
			// but the helper borders are refreshed either way.
			if (!isSelected)
			{
				isSelected = true;
				if (CanUseAnimation)
				{
					var e = new RoutedEventArgs(SelectedEvent);
					RaiseEvent(e);
				}
				else
				{
					BackgroundOpacity = 1;
				}
				if (CanChangeQuantity)
				{
					var photoItem = GetCurrentPhotoItem();
					if (photoItem != null)
					{
						// On selection the displayed quantity is reloaded from the item's stored
						// BoxQuantity.
						Quantity = photoItem.BoxQuantity;
					}
				}
			}
			UpdateHelperBorders();
		}

		public void RaiseUnselectedEvent()
		{
			if (isSelected)
			{
				isSelected = false;
				if (CanUseAnimation)
				{
					var e = new RoutedEventArgs(UnselectedEvent);
					RaiseEvent(e);
				}
				else
				{
					BackgroundOpacity = 0;
				}
			}
			UpdateHelperBorders();
		}

		void AddMoreProducts()
		{
			var photoItem = GetCurrentPhotoItem();
			if (photoItem != null)
			{
				// The displayed Quantity is copied into the product list entry whose product Oid
				// and paper type match the current view state, so the dialog opens showing it.
				photoItem.InitializeProductAndQuantities(new Session());
				var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
				if (viewNavigator.ViewState.Product != null)
				{
					var cc = photoItem.ProductAndQuantities.FirstOrDefault(x => x.Product.Oid == viewNavigator.ViewState.Product.Oid && x.PaperType == viewNavigator.ViewState.PaperType);
					if (cc != null)
					{
						cc.Quantity = Quantity;
					}
				}
				WindowsUtils.FindAncestor<IOrderView>(this).DisplayWait();
				// A pool thread waits 150 ms and then builds and opens the dialog on the UI thread
				// through Dispatcher.Invoke, after DisplayWait has been called.
				ThreadPool.QueueUserWorkItem((state1) =>
					{
						Thread.Sleep(150);
						Dispatcher.Invoke(new Action(() =>
							{
								var addPhotoItemProductsAndQuantitiesControl = new AddPhotoItemProductsAndQuantitiesControl(photoItem, viewNavigator.ViewState.Product);
								addPhotoItemProductsAndQuantitiesControl.MaxHeight = 974;
								ViewUtils.OpenDialog(this, string.Empty, addPhotoItemProductsAndQuantitiesControl, () =>
								{
									// When the dialog closes, the matching entry's quantity is
									// written back to both BoxQuantity and the displayed Quantity.
									if (viewNavigator.ViewState.Product != null)
									{
										var productAndQuantity = photoItem.ProductAndQuantities.FirstOrDefault(x => x.Product.Oid == viewNavigator.ViewState.Product.Oid && x.PaperType == viewNavigator.ViewState.PaperType);
										if (productAndQuantity != null)
										{
											photoItem.BoxQuantity = productAndQuantity.Quantity;
											Quantity = productAndQuantity.Quantity;
										}
									}
								}, () =>
								{

								});
							}));
					});
			}
		}

		void border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!IsDragAllowed())
			{
				OnClicked();
			}
		}

		void ChangeQuantity(int diff)
		{
			var photoItem = GetCurrentPhotoItem();
			if (photoItem != null)
			{
				// The quantity is kept at 1 or more. Starting from 1 with diff -1 gives 0, which
				// is reset to 1; if the box is selected, SelectUnselect is called on the ancestor.
				// Starting from 1 with diff +1 gives 2; if the box is not selected, SelectUnselect
				// is called.
				photoItem.BoxQuantity += diff;
				if (photoItem.BoxQuantity <= 0)
				{
					photoItem.BoxQuantity = 1;
					if (isSelected)
					{
						var mediaItemsControl1 = WindowsUtils.FindAncestor<MediaItemsControl>(this);
						mediaItemsControl1.SelectUnselect(photoItem);
					}
				}
                else if (photoItem.BoxQuantity > 0 && !isSelected)
                {
                    var mediaItemsControl2 = WindowsUtils.FindAncestor<MediaItemsControl>(this);
                    mediaItemsControl2.SelectUnselect(photoItem);
                }
				// The displayed quantity mirrors the stored one, and the ancestor, if there is
				// one, is told that a box quantity changed.
				Quantity = photoItem.BoxQuantity;
				var mediaItemsControl = WindowsUtils.FindAncestor<MediaItemsControl>(this);
				if (mediaItemsControl != null)
				{
					mediaItemsControl.OnBoxQuantityChanged();
				}
			}
		}

		PhotoItem GetCurrentPhotoItem()
		{
			// Returns null when there is no content, when the content is not a FrameworkElement,
			// or when its DataContext is not a PhotoItem.
			if (Content != null)
			{
				if (Content is FrameworkElement)
				{
					var photoItem = ((FrameworkElement)Content).DataContext as PhotoItem;
					if (photoItem != null)
					{
						return photoItem;
					}
				}
			}
			return null;
		}

		bool IsDragAllowed()
		{
			var mediaItemsControl = WindowsUtils.FindAncestor<MediaItemsControl>(this);
			// Dragging counts as allowed only when a MediaItemsControl ancestor exists and has
			// AllowDrag set.
			return mediaItemsControl != null && mediaItemsControl.AllowDrag;
		}

		void MediaItemBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (IsDragAllowed())
			{
				OnClicked();
			}
		}

		void OnClicked()
		{
			if (clickedHandler != null)
			{
				// Subscribers receive this box as the sender and EventArgs.Empty as the arguments.
				DelegateUtils.Invoke(clickedHandler, new object[] { this, EventArgs.Empty });
			}
		}

		void Rotate()
		{
			var photoItem = GetCurrentPhotoItem();
			if (photoItem != null)
			{
				// Each Rotate command turns the item by 90 degrees and then asks the ancestor's
				// loader to re-optimize that single item.
				photoItem.Rotate(90);
				var parent = WindowsUtils.FindAncestor<MediaItemsControl>(this);
				parent.Loader.OptimizeSingleItem(photoItem);
			}
		}

		void UpdateHelperBorders()
		{
			if (CanChangeQuantity && quantityBorder != null)
			{
				// The quantity border shows only while the box is selected. The add-more button is
				// updated only when the quantity border is in use.
				quantityBorder.Visibility = isSelected ? Visibility.Visible : Visibility.Collapsed;
				if (addMoreProductsButton != null)
				{
					addMoreProductsButton.Visibility = CanAddMoreProducts ? Visibility.Visible : Visibility.Collapsed;
				}
			}
			if (rotateBorder != null)
			{
				// The rotate border is visible only when CanRotate is set and the content is bound
				// to a PhotoItem.
				var visibility = Visibility.Collapsed;
				if (CanRotate)
				{
					var photoItem = GetCurrentPhotoItem();
					if (photoItem != null)
					{
						visibility = Visibility.Visible;
					}
				}
				rotateBorder.Visibility = visibility;
			}
		}

		void WhenPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			var mediaItemsCanvas = WindowsUtils.FindAncestor<MediaItemsCanvas>(this);
			if (mediaItemsCanvas != null)
			{
                // After a drag ends, the enclosing canvas recomputes positions, with this box
                // passed in.
                mediaItemsCanvas.UpdatePositions(this);
			}
		}

		void WhenSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (Content != null)
			{

				if (Content is FrameworkElement)
				{
					// Keeps the bound MediaItem's ThumbnailSize equal to the box's new size
					// whenever the box is resized.
					if (((FrameworkElement)Content).DataContext is MediaItem)
					{
						((MediaItem)((FrameworkElement)Content).DataContext).ThumbnailSize = e.NewSize;
					}
				}
			}
		}

		void WhenThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			// Moved is only set to true here; this class never clears it.
			Moved = true;
			Panel.SetZIndex(this, ++zIndex);
			tt.X += e.HorizontalChange;
			tt.Y += e.VerticalChange;
		}
	}
}
