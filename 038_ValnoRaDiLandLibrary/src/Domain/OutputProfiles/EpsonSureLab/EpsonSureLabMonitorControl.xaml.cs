/*
 * Shows live status for the shared EpsonSureLabPrinterStatus instance: the paper in the front and
 * back magazines, the printer state, six ink gauges and a state-coloured background. The
 * constructor subscribes to Refreshed and then requests a refresh. Each Refreshed event rebuilds
 * the whole display while holding the status object's SyncObject lock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
	/// <summary>
	/// Interaction logic for EpsonSureLabMonitorControl.xaml
	/// </summary>
	public partial class EpsonSureLabMonitorControl : UserControl
	{
		public EpsonSureLabMonitorControl()
		{
            this.InitializeComponent();

            EpsonSureLabPrinterStatus printerStatus = EpsonSureLabPrinterStatus.Instance;
            // Subscribing before calling Refresh ensures the result of that first refresh reaches
            // WhenRefreshed.
            printerStatus.Refreshed += WhenRefreshed;
            printerStatus.Refresh();
		}

        /// <summary>
        /// Builds one gauge: a gray 20 by 100 bar with a coloured fill anchored at the bottom whose
        /// height equals the percentage. For example, 40 fills the lower 40 of 100 units. The
        /// Viewbox scales the whole bar to the space available.
        /// </summary>
        private void AddInkLevel(Brush brush, int levelInPercent)
        {
            Viewbox viewBox = new Viewbox() 
            { 
                Margin = (Thickness)this.FindResource("HalfMargin"),
                ToolTip = levelInPercent + " %",
                Child = new Border() 
                { 
                    Width = 20,
                    Height = 100,
                    Background = Brushes.Gray,
                    Child = new Border() 
                    { 
                        Background = brush,
                        VerticalAlignment = VerticalAlignment.Bottom, 
                        Height = levelInPercent                         
                    }
                }
            };
            this.InkLevelsPanel.Children.Add(viewBox);
        }

        private void WhenRefreshed(object sender, System.EventArgs e)
        {
            // The sender is cast directly, so this handler only works for events raised by an
            // EpsonSureLabPrinterStatus.
            EpsonSureLabPrinterStatus printerStatus = (EpsonSureLabPrinterStatus)sender;

            // Holding the lock means the magazines, state and ink levels all come from the same
            // refresh.
            lock (printerStatus.SyncObject)
            {
                this.FrontTextBlock.Text = printerStatus.FrontMagazine.PaperType + " (" + printerStatus.FrontMagazine.PaperWidth + " mm)";
                this.BackTextBlock.Text = printerStatus.BackMagazine.PaperType + " (" + printerStatus.BackMagazine.PaperWidth + " mm)";
                this.StatusTextBlock.Text = printerStatus.PrinterStatus.ToString();

                // Clearing first stops gauges from piling up across refreshes; the six are then
                // added in this fixed colour order.
                this.InkLevelsPanel.Children.Clear();
                this.AddInkLevel(Brushes.Black, printerStatus.InkBlack);
                this.AddInkLevel(Brushes.Cyan, printerStatus.InkCyan);
                this.AddInkLevel(Brushes.Pink, printerStatus.InkLMagenta);
                this.AddInkLevel(Brushes.LightCyan, printerStatus.InkLCyan);
                this.AddInkLevel(Brushes.Magenta, printerStatus.InkMagenta);
                this.AddInkLevel(Brushes.Yellow, printerStatus.InkYellow);

                // Printing uses the printing brush and Ready uses the processed brush; every other
                // state falls through to the error brush.
                if (printerStatus.PrinterStatus == EPSONSLD3000SDK.PrinterStatus.Printing)
                {
                    this.Background = (Brush)this.FindResource("DryLabStatusPrintingBrush");
                }
                else if (printerStatus.PrinterStatus == EPSONSLD3000SDK.PrinterStatus.Ready)
                {
                    this.Background = (Brush)this.FindResource("DryLabStatusProcessedBrush");
                }
                else
                {
                    this.Background = (Brush)this.FindResource("DryLabStatusErrorBrush");
                }
            }
        }
	}
}
