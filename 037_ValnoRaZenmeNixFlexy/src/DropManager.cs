/*
 * Runs a mouse-driven drag and drop inside one registered container, with all state held in static
 * fields. Register finds two overlay canvases by name and hooks the container's mouse and key
 * events. Pressing the left button records the topmost IDroppable under the pointer as the source,
 * and DoDragDrop stores the payload. While both are set, each move shows a thumbnail at the cursor
 * and a translucent red frame over the first target that accepts. Releasing offers the drop to
 * targets, topmost first, and Clean then resets everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base.ComponentModel;
using ValnoRa.ZenmeNix.Flexy.Controls;

namespace ValnoRa.ZenmeNix.Flexy
{
    public static class DropManager
    {
        /// <summary>
        /// Single shared record of container, source and payload; a second Register call replaces
        /// its ContainerElement, so only the last registered container is tracked.
        /// </summary>
        private static readonly DropData data = new DropData();

        /// <summary>
        /// Either canvas may stay null when the name is missing, so every use checks for null and
        /// the drag still works without visuals.
        /// </summary>
        private static Canvas CursorLayer { get; set; }
        private static Canvas DraggingOverLayer { get; set; }


        /// <summary>
        /// Overlays are made non-hit-testable so that InputHitTest looks through them to the
        /// controls underneath instead of returning the thumbnail or frame.
        /// </summary>
        public static void Register(FrameworkElement container)
        {
            if (container != null)
            {
                CursorLayer = container.FindName("CursorDropLayer") as Canvas;
                if (CursorLayer != null) CursorLayer.IsHitTestVisible = false;

                DraggingOverLayer = container.FindName("DraggingOverLayer") as Canvas;
                if (DraggingOverLayer != null) DraggingOverLayer.IsHitTestVisible = false;

                data.ContainerElement = container;

                container.MouseLeftButtonDown += WhenMouseLeftButtonDown;
                container.MouseLeftButtonUp += WhenMouseLeftButtonUp;
                container.MouseMove += WhenMouseMove;

                container.KeyUp += container_KeyUp;

            }
        }

        /// <summary>
        /// Only detaches handlers; the shared data and overlay canvases keep their values.
        /// </summary>
        public static void Unregister(FrameworkElement container)
        {
            if (container != null)
            {
                container.MouseLeftButtonDown -= WhenMouseLeftButtonDown;
                container.MouseLeftButtonUp -= WhenMouseLeftButtonUp;
                container.MouseMove -= WhenMouseMove;
                container.MouseLeave -= WhenMouseLeave;
                container.KeyUp -= container_KeyUp; 
            }
        }

        /// <summary>
        /// Only stores the payload; nothing is drawn until a move finds a source that is an
        /// IDroppable and a target that accepts.
        /// </summary>
        public static void DoDragDrop(object obj)
        {
            if (data != null)
            {
                data.Data = obj;
            }
        }

        /// <summary>
        /// Clearing the source and payload ends the drag, because WhenMouseMove and the Escape
        /// check both require them; the container is kept.
        /// </summary>
        public static void Clean()
        {
            if (data != null)
            {
                data.SourceElement = null;
                data.Data = null;
                if (CursorLayer != null) CursorLayer.Children.Clear();
                if (DraggingOverLayer != null) DraggingOverLayer.Children.Clear();
            }
        }

        /// <summary>
        /// Replaces the source chosen on mouse press.
        /// </summary>
        public static void SetSource(FrameworkElement source)
        {
            if (data != null)
            {
                data.SourceElement = source; 
            }
        }


        /// <summary>
        /// Corrobora que se haya soltado una tecla, que la tecla sea Escape y que se este arrastrando un objeto
        /// </summary>
        private static void container_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape cancels only while a drag is active, that is, while both a source and a
            // payload are set.
            if (e.Key == Key.Escape && data != null && data.SourceElement != null && data.Data != null)
            {
                Clean();
            }
        }

        /// <summary>
        /// Ejecuta el cambio de lugar del puntero y la pagina flexy que se muestra cuando se arrastra un control.
        /// </summary>
        private static void WhenMouseMove(object sender, MouseEventArgs e)
        {
            if (data != null)
            {
                // The source must itself be IDroppable because its GetThumbnail supplies the
                // fallback cursor visual.
                if (data.SourceElement != null && data.Data != null && data.SourceElement is IDroppable)
                {
                    bool accepted = false;

                    Point position = e.GetPosition(data.ContainerElement);

                    // The sequence is lazy, so each enumeration below runs the hit test again from
                    // the same point.
                    IEnumerable<UIElement> elements = FindElementsInHostCoordinates(position, data.ContainerElement);

                    IEnumerable<IDroppable> droppables = elements.OfType<IDroppable>();

                    // Targets come innermost first, so the deepest accepting element wins and the
                    // loop stops at the first acceptance.
                    foreach (IDroppable d in droppables)
                    {
                        if (d.AcceptDrag(data))
                        {
                            accepted = true;

                            // The thumbnail is built once per drag, since only Clean empties the
                            // layer; later moves just reposition it.
                            if (CursorLayer != null && CursorLayer.Children.Count == 0)
                            {
                                FrameworkElement thumbnailVisual = null;

                                if (data.Data is FlexyDataObject)
                                {
                                    FlexyDataObject fdo = data.Data as FlexyDataObject;
                                    if (fdo.Control is FlexyPageControl)
                                    {
                                        // Each side is capped at 160; a 400x120 bitmap gives a
                                        // 160x120 image.
                                        thumbnailVisual = new Image() { Source = fdo.Thumbnail, Width = Math.Min(fdo.Thumbnail.PixelWidth,160), Height = Math.Min(fdo.Thumbnail.PixelHeight,160) };
                                    }
                                }
                                if(thumbnailVisual == null)
                                        thumbnailVisual = (data.SourceElement as IDroppable).GetThumbnail(new Size(160, 160));
                                CursorLayer.Children.Add(thumbnailVisual);
                            }
                            if (DraggingOverLayer != null)
                            {
                                // The frame is created lazily and reused when the pointer moves to
                                // another target.
                                if (DraggingOverLayer.Children.Count == 0) DraggingOverLayer.Children.Add(GetDraggingOverControl());

                                var tpElement = DraggingOverLayer.Children[0] as FrameworkElement;
                                var dp = d as FrameworkElement;

                                // The target's origin is mapped into container coordinates so the
                                // frame lines up on the canvas, and copying its RenderTransform
                                // makes the frame follow a transformed target.
                                var trans = dp.TransformToVisual(data.ContainerElement);
                                var newElementPosition = trans.Transform(new Point(0, 0));

                                Canvas.SetTop(tpElement, newElementPosition.Y);
                                Canvas.SetLeft(tpElement, newElementPosition.X);

                                tpElement.RenderTransform = dp.RenderTransform;

                                // The grid is built with zero margin, so it matches the target's
                                // size. The inner border's -6 margin pushes its 6-pixel edge
                                // outward so the frame surrounds the target.
                                tpElement.Width = dp.ActualWidth - tpElement.Margin.Left - tpElement.Margin.Right;
                                tpElement.Height = dp.ActualHeight - tpElement.Margin.Top - tpElement.Margin.Bottom;
                            }

                            // This is the first FlexyPageControl under the pointer, which need not
                            // be the accepting target; its indicators and those of its associated
                            // page are cleared.
                            var page = elements.OfType<FlexyPageControl>().FirstOrDefault();
                            if (page != null)
                            {
                                page.ClearAllIndicators();

                                if (page.AssociatedPageControl == null) break;
                                page.AssociatedPageControl.ClearAllIndicators();
                            }

                            break;
                        }
                    }

                    // Centers the thumbnail on the pointer: at (300,200), a 160x120 visual gets
                    // left 220 and top 140.
                    if (CursorLayer != null && CursorLayer.Children.Count > 0)
                    {
                        FrameworkElement el = CursorLayer.Children[0] as FrameworkElement;
                        Canvas.SetTop(el, position.Y - el.Height / 2);
                        Canvas.SetLeft(el, position.X - el.Width / 2);
                    }

                    if (DraggingOverLayer != null && DraggingOverLayer.Children.Count > 0)
                    {
                        FrameworkElement el = DraggingOverLayer.Children[0] as FrameworkElement;
                        // With no accepting target the frame is collapsed but keeps its last
                        // position and size.
                        el.Visibility = accepted ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        private static void WhenMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (data != null)
            {
                Point position = e.GetPosition(data.ContainerElement);
                IEnumerable<UIElement> elements = FindElementsInHostCoordinates(position, data.ContainerElement);
                IEnumerable<IDroppable> droppables = elements.OfType<IDroppable>();
                // A press on any IDroppable becomes the source even without a payload; the drag
                // begins only once DoDragDrop supplies data.
                if (droppables.Count() > 0) data.SourceElement = droppables.ElementAt(0) as FrameworkElement;
            }
        }

        private static void WhenMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (data != null)
            {
                if (data.SourceElement != null)
                {
                    // Lets a target read the release point relative to any element it chooses.
                    data.PositionFunc = (relativeTo) => e.GetPosition(relativeTo);

                    Point position = e.GetPosition(data.ContainerElement);
                    IEnumerable<UIElement> elements = FindElementsInHostCoordinates(position, data.ContainerElement);
                    IEnumerable<IDroppable> droppables = elements.OfType<IDroppable>();
                    // A target that accepts but returns false from DoDrop passes the drop on to
                    // its ancestors; the first success stops the loop.
                    foreach (IDroppable d in droppables)
                    {
                        if (d.AcceptDrag(data) && d.DoDrop(data)) break;
                    }
                }
                // Runs after every release, whether or not anything was dropped.
                Clean();
            }
           
        }

        private static void WhenMouseLeave(object sender, MouseEventArgs e)
        {
            Clean();
        }

        /// <summary>
        /// Desktop form of Silverlight's VisualTreeHelper.FindElementsInHostCoordinates: the element
        /// under the point and its ancestors, topmost first.
        /// </summary>
        private static IEnumerable<UIElement> FindElementsInHostCoordinates(Point position, UIElement host)
        {
            // Starts at the element InputHitTest reports and walks visual parents up to the root;
            // parents that are not UIElements are skipped.
            for (var element = host.InputHitTest(position) as DependencyObject; element != null; element = VisualTreeHelper.GetParent(element))
            {
                if (element is UIElement) yield return (UIElement)element;
            }
        }

        /// <summary>
        /// Builds the highlight: a red fill at 30% opacity inside a solid red 6-pixel edge, not
        /// hit-testable.
        /// </summary>
        private static FrameworkElement GetDraggingOverControl()
        {
            Color barrierColor = Colors.Red;

            Border b = new Border() { IsHitTestVisible = false, Background = new SolidColorBrush(barrierColor) { Opacity = 0.3 }, BorderBrush = new SolidColorBrush(barrierColor), BorderThickness = new Thickness(6), Margin = new Thickness(-6) };
            Grid grid = new Grid();

            grid.Children.Add(b);
            return grid;
        }


    }
}
