/*
 * While loaded, refreshes a printer grid every 2 seconds from the core's cached printer list,
 * showing a warning text instead when the list is empty. The timer starts on Loaded and stops on
 * Unloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class PrintersStatusView
    {
        private readonly DispatcherTimer refresh = new DispatcherTimer();

        public PrintersStatusView()
        {
            InitializeComponent();
            Loaded += PrintersStatusView_Loaded;
            Unloaded += (s, e) => refresh.Stop();
        }

        private void PrintersStatusView_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
            refresh.Interval = TimeSpan.FromSeconds(2);
            // Removing the handler first keeps a single subscription if Loaded fires more than
            // once.
            refresh.Tick -= Refresh_Tick;
            refresh.Tick += Refresh_Tick;
            refresh.Start();
        }

        private void Refresh_Tick(object ss, EventArgs ee)
        {
            UpdateData();
        }

        /// <summary>
        /// One grid row per printer.
        /// </summary>
        public class Key
        {
            public string Model { get; set; }
            public string Serial { get; set; }
            public string Media { get; set; }
            public int RemainingPrints { get; set; }
            public string Status { get; set; }
        }

        private void UpdateData()
        {
            var printers = DiLandApp.Core.GetCachedPrinters();
            if (printers.Count == 0)
            {
                info.Text = LocManager.GetString("S_Views_PrintersStatus_NoPrintersWarning");
                info.Visibility = Visibility.Visible;
                // The warning and the grid are shown alternately, never together.
                g.Visibility = Visibility.Collapsed;
                return;
            }

            info.Visibility = Visibility.Collapsed;
            g.Visibility = Visibility.Visible;

            // The projection is lazy and runs when the grid enumerates it; the error description
            // is added straight after the status name with no separator, and only for the Error
            // status.
            var l = printers.Select(x => new Key()
            {
                Model = x.Model,
                Media = x.InstalledMedia.Name,
                Serial = x.Serial,
                RemainingPrints = x.RemainingPrints,
                Status = x.Status.ToString() + (x.Status == PrinterStatus.Error ? x.StatusDescription : "")
            });
            g.ItemsSource = l;
        }
    }
}
