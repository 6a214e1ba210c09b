/*
 * A WPF canvas that holds MediaItemBox children and serves as the scrolling surface of a
 * ScrollViewer. It forwards every scroll request to the linked MediaItemsControl, which holds the
 * extent and offsets, while the viewport is the canvas's own rendered size. Line, page and wheel
 * steps all become whole-page moves: up or left goes to the previous page, down or right to the
 * next. UpdatePositions handles a dropped box: it finds the box under the mouse, shifts the boxes
 * in between by one slot, and gives the dropped box the target's place and position number.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public class MediaItemsCanvas : Canvas, IScrollInfo
	{
		bool canHorizontallyScroll;
		bool canVerticallyScroll;
		/// <summary>
		/// Source of extent and offsets; while it is null they report 0, but every scroll command
		/// dereferences it, so it must be set before scrolling starts.
		/// </summary>
		MediaItemsControl mediaItemsControl;
		ScrollViewer scrollOwner;

		/// <summary>
		/// Leaves the control null until the MediaItemsControl property is assigned.
		/// </summary>
		public MediaItemsCanvas()
		{
		}

		public MediaItemsCanvas( MediaItemsControl mediaItemsControl )
		{
			this.mediaItemsControl = mediaItemsControl;
		}

		public MediaItemsControl MediaItemsControl
		{
			get
			{
				return mediaItemsControl;
			}
			set
			{
				mediaItemsControl = value;
			}
		}

		#region IScrollInfo

		bool IScrollInfo.CanHorizontallyScroll
		{
			set
			{
				this.canHorizontallyScroll = value;
			}

			get
			{ 
				return this.canHorizontallyScroll;
			}
		}

		bool IScrollInfo.CanVerticallyScroll
		{
			set
			{
				this.canVerticallyScroll = value;
			}

			get
			{
				return this.canVerticallyScroll;
			} 
		}

		double IScrollInfo.ExtentHeight
		{
			get
			{
				return mediaItemsControl == null ? 0 : mediaItemsControl.ExtentSize.Height;
			}
		}

		double IScrollInfo.ExtentWidth
		{
			get
			{
				return mediaItemsControl == null ? 0 : mediaItemsControl.ExtentSize.Width;
			}
		}

		double IScrollInfo.HorizontalOffset
		{
			get
			{
                return mediaItemsControl == null ? 0 : mediaItemsControl.HorizontalOffset;
			}
		}

		ScrollViewer IScrollInfo.ScrollOwner
		{
			set
			{
				scrollOwner = value;
			}
			
			get
			{
				return scrollOwner;
			}			
		}

		double IScrollInfo.VerticalOffset
		{
			get
			{
                return mediaItemsControl == null ? 0 : mediaItemsControl.VerticalOffset;
			}
		}

		/// <summary>
		/// Viewport is the canvas's actual size, so the ScrollViewer compares the control's extent
		/// against the rendered area.
		/// </summary>
		double IScrollInfo.ViewportHeight
		{
			get
			{
				return ActualHeight;
			}
		}
		
		double IScrollInfo.ViewportWidth
		{
			get
			{
				return ActualWidth;
			}
		}

		void IScrollInfo.LineDown()
		{
            // Same as PageDown
            mediaItemsControl.MoveToPageDown();
		}

		void IScrollInfo.LineLeft()
		{
			// Same as PageUp
			mediaItemsControl.MoveToPageUp();
		}

        void IScrollInfo.LineRight()
        {
            // Same as PageDown
            mediaItemsControl.MoveToPageDown();
        }

		void IScrollInfo.LineUp()
		{
			// Same as PageUp
			mediaItemsControl.MoveToPageUp();
		}

		/// <summary>
		/// Returns the rectangle unchanged and never scrolls, so bringing a child into view leaves
		/// the offsets as they are.
		/// </summary>
		Rect IScrollInfo.MakeVisible( Visual visual, Rect rectangle )
		{
			return rectangle;
		}

		/// <summary>
		/// Wheel steps are ignored while the C key is held down.
		/// </summary>
		void IScrollInfo.MouseWheelDown()
		{
			if ( IsMouseWheelEnabled() )
			{
                mediaItemsControl.MoveToPageDown();
			}
		}

		void IScrollInfo.MouseWheelLeft()
		{
			if ( IsMouseWheelEnabled() )
			{
                mediaItemsControl.MoveToPageUp();
			}
		}
		
		void IScrollInfo.MouseWheelRight()
		{
			if ( IsMouseWheelEnabled() )
			{
                mediaItemsControl.MoveToPageDown(); 
			}
		}

		void IScrollInfo.MouseWheelUp()
		{
			if ( IsMouseWheelEnabled() )
			{
				mediaItemsControl.MoveToPageUp();
			}
		}

		void IScrollInfo.PageDown()
		{
			mediaItemsControl.MoveToPageDown();
		}

		void IScrollInfo.PageLeft()
		{
			mediaItemsControl.MoveToPageUp();
		}

        void IScrollInfo.PageRight()
		{
			mediaItemsControl.MoveToPageDown();
		}

		void IScrollInfo.PageUp()
		{
			mediaItemsControl.MoveToPageUp();
		}

		/// <summary>
		/// The offset is passed on without clamping here.
		/// </summary>
		void IScrollInfo.SetHorizontalOffset( double offset )
		{
            mediaItemsControl.SetHorizontalOffset( offset );
		}

		void IScrollInfo.SetVerticalOffset( double offset )
		{
            mediaItemsControl.SetVerticalOffset( offset );
		}
		#endregion

        /// <summary>
        /// Every child must be a MediaItemBox whose Content is a FrameworkElement with a MediaItem
        /// DataContext, or the casts throw; position numbers are assumed unique among the children.
        /// </summary>
        public void UpdatePositions( MediaItemBox mb )
        {
            // The dropped box's coordinates at call time, used to place it again if no other box
            // is hit.
            double left = GetLeft( mb );
            double top = GetTop( mb );
            // Measured relative to this canvas, so it is comparable with the children's Left and
            // Top values.
            Point mousePosition = Mouse.GetPosition( this );
            double mouseX = mousePosition.X;
            double mouseY = mousePosition.Y;

            MediaItem _MediaItem = (MediaItem) ((FrameworkElement)mb.Content).DataContext;
            Dictionary<MediaItemBox, MoveInfo> dct = new Dictionary<MediaItemBox, MoveInfo>();
            bool saved = false;

            foreach ( MediaItemBox _MediaItemBox in Children )
            {
                if ( mb == _MediaItemBox )
                    continue;

                double currentLeft = GetLeft( _MediaItemBox );
                double currentTop = GetTop( _MediaItemBox );

                // Strict comparisons: a mouse exactly on a box's edge does not count as a hit.
                if ( mouseX > currentLeft && 
                    mouseX < ( currentLeft + _MediaItemBox.ActualWidth ) && 
                    mouseY > currentTop &&
                    mouseY < ( currentTop + _MediaItemBox.ActualHeight ) )
                {
                    // Found candidate.
                    MediaItem _MediaItemCandidate = (MediaItem) ((FrameworkElement)_MediaItemBox.Content).DataContext;
                    // Going left, e.g. dragged box at 5 and target at 2: boxes at 2, 3 and 4
                    // become 3, 4 and 5, each sent to the coordinates of the box currently holding
                    // its new number.
                    if ( _MediaItem.Position > _MediaItemCandidate.Position )
                    {
                        // Going left.
                        int start = _MediaItemCandidate.Position;
                        for ( int i = start; i <= _MediaItem.Position - 1; i++ )
                        {
                            MediaItemBox __MediaItemBox = GetBoxByPosition( i );
                            if ( __MediaItemBox != null )
                            {
                                int newPosition = i + 1;
                                Point newDestination = GetDestination( newPosition );
                                MediaItem __MediaItem = (MediaItem) ((FrameworkElement)__MediaItemBox.Content).DataContext;
                                dct.Add( __MediaItemBox, new MoveInfo() { Point = newDestination, Position = newPosition } );
                            }
                        }
                    }
                    else
                    {
                        // Going right.
                        int start = _MediaItem.Position + 1;
                        // Going right, e.g. dragged box at 2 and target at 5: boxes at 3, 4 and 5
                        // become 2, 3 and 4; the range starts just after the dragged box and
                        // includes the target.
                        for ( int i = start; i <= _MediaItemCandidate.Position; i++ )
                        {
                            MediaItemBox __MediaItemBox = GetBoxByPosition( i );
                            if ( __MediaItemBox != null )
                            {
                                int newPosition = i - 1;
                                Point newDestination = GetDestination( newPosition );
                                MediaItem __MediaItem = (MediaItem) ((FrameworkElement)__MediaItemBox.Content).DataContext;
                                dct.Add( __MediaItemBox, new MoveInfo() { Point = newDestination, Position = newPosition } );
                            }
                        }
                    }
                    // Numbers and moves are applied only after all destinations are gathered, so
                    // the lookups by position above still see the old numbering.
                    _MediaItem.Position = _MediaItemCandidate.Position;

                    mb.MoveTo( currentLeft, currentTop );
                    foreach ( KeyValuePair<MediaItemBox,MoveInfo> keyValue in dct )
                    {
                        MediaItem __MediaItem = (MediaItem) ((FrameworkElement)keyValue.Key.Content).DataContext;
                        __MediaItem.Position = keyValue.Value.Position;
                        keyValue.Key.MoveTo( keyValue.Value.Point.X, keyValue.Value.Point.Y );
                    }
                    saved = true;
                    // Only the first box found under the mouse is used.
                    break;
                }
            }
            // Nothing was hit: the box is moved to the coordinates read at the start and no
            // position numbers change.
            if ( !saved )
            {
                mb.MoveTo( left, top );
            }
        }

        /// <summary>
        /// Linear scan returning the first child with that position number, or null if none has it.
        /// </summary>
        private MediaItemBox GetBoxByPosition( int position )
        {
            foreach ( MediaItemBox _MediaItemBox in Children )
            {
                MediaItem _MediaItem = (MediaItem) ((FrameworkElement)_MediaItemBox.Content).DataContext;
                if ( _MediaItem.Position == position )
                {
                    return _MediaItemBox;
                }
            }
            return null;
        }

        private Point GetDestination( int position )
        {
            foreach ( MediaItemBox _MediaItemBox in Children )
            {
                MediaItem _MediaItem = (MediaItem) ((FrameworkElement)_MediaItemBox.Content).DataContext;
                if ( _MediaItem.Position == position )
                {
                    return new Point( GetLeft( _MediaItemBox ), GetTop( _MediaItemBox ) );
                }
            }
            // Returned when no child holds that position number.
            return new Point( -1, -1 );
        }
 
        private bool IsMouseWheelEnabled()
        {
			return !Keyboard.IsKeyDown( Key.C );
        }

        /// <summary>
        /// Pairs a target point with a new position number so both can be applied together after
        /// the scan.
        /// </summary>
        private class MoveInfo
        {
            public Point Point { get; set; }
            public int Position { get; set; }
        }
    }
}
