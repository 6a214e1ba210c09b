/*
 * Covers a display's bounds with its identification number for two seconds, then closes itself.
 */
namespace ValnoRa.DiLand.WindowsApp.Windows
{
    using ValnoRa.DiLand.Library.Domain;
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for DisplayIdentificationWindow.xaml
    /// </summary>
    public partial class DisplayIdentificationWindow : Window
    {
        private readonly DispatcherTimer timer;

        public DisplayIdentificationWindow()
        {
            InitializeComponent();
        }

        public DisplayIdentificationWindow(Display display)
            : this()
        {
            this.Top = display.Top;
            this.Left = display.Left;
            this.Height = display.Height;
            this.Width = display.Width;

            // On the primary display the window is maximized instead of relying only on the given
            // bounds.
            if (display.IsPrimary)
                this.WindowState = System.Windows.WindowState.Maximized;

            this.DisplayNumberTextBlock.Text = Convert.ToString(display.VisualIdentification);

            this.timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            this.timer.Tick += WhenTimerTick;
            this.timer.Start();
        }

        void WhenTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so it cannot tick again on a closing window.
            this.timer.Stop();
            this.Close();
        }
    }
}
