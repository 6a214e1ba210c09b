/*
 * Shows one thing at a time on a customer-facing display: a painted element, a hosted element, an
 * event photo or a slideshow. Each Show method first calls HideContent, which clears the photo and
 * element brush and hides all four content hosts, then makes one host visible and sets Topmost. A
 * window may point to a second window through SlideshowControlledWindow: showing content here
 * hides that window's content, and ShowSlideshow on a window with slideshow off forwards the
 * request to it. The slideshow view is created once, lazily, under a lock shared through
 * DiLandApp.Core.
 */
namespace ValnoRa.DiLand.WindowsApp.Windows
{
    using ValnoRa.DiLand.Library.Domain;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System;
    using System.Threading;

    /// <summary>
    /// Interaction logic for CustomerMonitorWindow.xaml
    /// </summary>
    public partial class CustomerMonitorWindow : Window, ICustomerMonitor
    {        
        private readonly Display display;
        private readonly int slideshowMonitorId;
        private bool slideshow;

        /// <summary>
        /// Starts with all content hidden; the slideshow flag decides whether this window plays the
        /// slideshow itself or delegates it.
        /// </summary>
        public CustomerMonitorWindow(int slideshowMonitorId, Display display, bool slideshow)
            : this()
        {
            this.slideshowMonitorId = slideshowMonitorId;            
            this.display = display;
            this.slideshow = slideshow;
            HideContent();
        }

        public CustomerMonitorWindow()
        {
            InitializeComponent();
        }
        
        public bool IsVirtual
        {
            get
            {
                return false;
            }
        }

        public int MonitorHeight
        {
            get
            {
                // ActualHeight is zero until layout has run, and the cast truncates fractions.
                return (int)ActualHeight;
            }
        }

        public int MonitorWidth
        {
            get
            {
                return (int)ActualWidth;
            }
        }

        #region Proprietà

        /// <summary>
        /// Setting Photo to null, as HideContent does, clears the shown photo.
        /// </summary>
        public static readonly DependencyProperty PhotoProperty = DependencyProperty.Register("Photo", typeof(EventPhoto), typeof(CustomerMonitorWindow), new UIPropertyMetadata(null));
        public EventPhoto Photo
        {
            get { return (EventPhoto)GetValue(PhotoProperty); }
            set { SetValue(PhotoProperty, value); }
        }

        public CustomerMonitorWindow SlideshowControlledWindow
        {
            get;
            set;
        }

        #endregion

        #region Metodi publici

        public void ShowElement(System.Windows.FrameworkElement content)
        {
            HideContent();

            HideSlideshowControlledWindow();

            Topmost = true;

            ElementViewBox.Visibility = Visibility.Visible;
            ElementViewBox.Stretch = Stretch.Uniform;

            // A VisualBrush paints a live image of the element without taking it into this
            // window's tree. The container takes the element's laid-out size, so the Uniform
            // viewbox scales it keeping its aspect ratio; an element not yet laid out gives zero
            // size.
            ElementContainer.Background = new VisualBrush(content);
            ElementContainer.Width = content.ActualWidth;
            ElementContainer.Height = content.ActualHeight;
        }

        public void ShowElement2(System.Windows.FrameworkElement content)
        {
            HideContent();

            this.HideSlideshowControlledWindow();

            Topmost = true;

            EventPhotoViewBox.Visibility = Visibility.Visible;
            // Unlike ShowElement, the element itself is placed in cc inside the photo viewbox.
            cc.Content = content;
        }

        public void ShowEventPhoto(EventPhoto photo)
        {
            HideContent();

            this.HideSlideshowControlledWindow();

            Topmost = true;
            
            Photo = photo;
            EventPhotoViewBox.Visibility = Visibility.Visible;
        }

        public void ShowSlideshow()
        {
            // Queued on the dispatcher, so callers on any thread return before the work runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.slideshow)
                {
                    Topmost = true;
                    // The view is built only on the first call; later calls just make it visible
                    // again.
                    if (SlideshowControl.Content == null)
                    {
                        bool lockTaken = false;

                        try
                        {
                            // The lockTaken pattern makes Exit run only if Enter acquired the
                            // lock, even when creating the view throws.
                            Monitor.Enter(DiLandApp.Core.WpfComponentsSyncObject, ref lockTaken);
                            SlideshowControl.Content = DiLandApp.Core.GetSlideshowView(slideshowMonitorId, display);
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(DiLandApp.Core.WpfComponentsSyncObject);
                            }
                        }
                    }
                    SlideshowControl.Visibility = Visibility.Visible;
                }
                else
                {
                    // Clears this window, then lets the linked window, if any, run the slideshow.
                    HideContent();
                    if (SlideshowControlledWindow != null)                    
                        SlideshowControlledWindow.ShowSlideshow();                    
                }
            }));
        }

        #endregion

        #region Metodi di supporto private

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Every key pressed here is also passed to the application-wide handler.
            DiLandApp.Core.OnGlobalKeyDown(e.Key);
        }

        private void HideContent()
        {
            // Invoke blocks a calling thread until the UI thread has cleared the window; on the UI
            // thread it runs directly.
            Dispatcher.Invoke(new Action(() =>
            {
                Topmost = false;

                Photo = null;

                ElementContainer.Background = null;

                CustomImage.Visibility = Visibility.Hidden;
                SlideshowControl.Visibility = Visibility.Hidden;
                ElementViewBox.Visibility = Visibility.Hidden;
                EventPhotoViewBox.Visibility = Visibility.Hidden;
            }));
        }

        private void HideSlideshowControlledWindow()
        {
            if (SlideshowControlledWindow != null)
                SlideshowControlledWindow.HideContent();
        }
        #endregion
    }
}
