/*
 * Fills a grid with one coloured row per detected printer, taken from IXVONO, Citizen,
 * printer-driver and WPS output profiles. After those rows come full-width rows holding each
 * output profile's error messages. LoadPrinters sets the shared brush field before adding a row,
 * and AddColumn and AddTextLine write into the row defined last. The grid starts hidden and is
 * shown, with the no-printers warning hidden, as soon as any printer row is added. Everything runs
 * from OnApplyTemplate, so the list is built when the template is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.WPS;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class PrintersStatusView : OrderViewBase
    {
        /// <summary>
        /// Holds the colour for the row being built. LoadPrinters changes it per printer, and the
        /// two add methods read it.
        /// </summary>
        private Brush brush = Brushes.White;

        private Grid grid;
        private FrameworkElement noPrintersWarningControl;
        
        static PrintersStatusView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrintersStatusView), new FrameworkPropertyMetadata(typeof(PrintersStatusView)));            
        }

        public PrintersStatusView() : base(null) { }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.grid = (Grid)this.GetTemplateChild("PART_PrintersGrid");
            this.noPrintersWarningControl = (FrameworkElement)this.GetTemplateChild("PART_NoPrintersWarningControl");
            // Runs immediately after the template parts are fetched, because LoadPrinters uses
            // both.
            this.LoadPrinters();
        }

        /// <summary>
        /// Places text in the given column of the last row. Callers must add a RowDefinition first,
        /// or the text joins the previous row.
        /// </summary>
        private void AddColumn(int index, string text)
        {
            TextBlock line = new TextBlock
            {
                Text = text
            };

            // Row colours are applied only when IsLanrenex is set. Otherwise the template's foreground
            // is used.
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                line.Foreground = this.brush;
            }

            Grid.SetColumn(line, index);
            Grid.SetRow(line, this.grid.RowDefinitions.Count - 1);
            this.grid.Children.Add(line);
        }

        /// <summary>
        /// Used for error messages. It spans columns 0–7, matching the eight printer columns.
        /// </summary>
        private void AddTextLine(string text)
        {
            TextBlock line = new TextBlock { Text = text };
            if (DiLandApp.Core.SystemSettings.IsLanrenex)
            {
                line.Foreground = this.brush;
            }
            line.FontWeight = FontWeights.Bold;
            line.TextDecorations = TextDecorations.Underline;            
            Grid.SetColumn(line, 0);
            Grid.SetRow(line, this.grid.RowDefinitions.Count - 1);            
            Grid.SetColumnSpan(line, 8);
            this.grid.Children.Add(line);
        }   

        private void LoadPrinters()
        {
            // Rows drawn before any status colour is chosen use the view's foreground brush.
            this.brush = this.FindResource("ViewForegroundBrush") as Brush;

            grid.Visibility = Visibility.Hidden;

            // IXVONO            
            if (DomainHelper.AnyOutputProfile<IxvonoOutputProfile>())
            {
                IxvonoPrinter.DropCacheOfFargoPrinters();
                System.Collections.Generic.IList<IxvonoPrinter> ixvonoPrinters = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
                foreach (var ixvonoPrinter in ixvonoPrinters)
                {
                    // Offline IXVONO printers get no row.
                    if (ixvonoPrinter.IsOnline)
                    {
                        this.brush = Brushes.Crimson; //WARNING
                        // Green needs both conditions. An available printer with RemainingPrints
                        // of 0 stays crimson.
                        if (ixvonoPrinter.IsAvailable() && ixvonoPrinter.RemainingPrints > 0)
                        {
                            this.brush = Brushes.Green; // OK
                        }

                        this.grid.RowDefinitions.Add(new RowDefinition());

                        if (ixvonoPrinter.IsSupported)
                        {
                            this.AddColumn(0, ixvonoPrinter.ReadableDeviceName);
                        }
                        else
                        {
                            // Unsupported printers are still listed, with the localized
                            // "unsupported" text in parentheses after the name.
                            this.AddColumn(0, ixvonoPrinter.ReadableDeviceName + " (" + LocManager.GetString("S_Texts_Unsupported") + ")");
                        }

                        this.AddColumn(1, ixvonoPrinter.SerialNumber);
                        this.AddColumn(2, ixvonoPrinter.ReadableInstalledMediaSize);

                        // Column 3 shows the printer's RemainingMedia text when it has content,
                        // and otherwise the count of remaining prints.
                        if (ixvonoPrinter.RemainingMedia.HasContent())
                        {
                            this.AddColumn(3, ixvonoPrinter.RemainingMedia);
                        }
                        else
                        {
                            this.AddColumn(3, ixvonoPrinter.RemainingPrints.ToString());
                        }

                        this.AddColumn(4, ixvonoPrinter.LifeCount.ToString());
                        this.AddColumn(5, ixvonoPrinter.Status);
                        this.AddColumn(6, ixvonoPrinter.ReadableFirmwareVersion);
                        this.AddColumn(7, ixvonoPrinter.MediaLotNo);

                        // Each shown printer repeats these two assignments, so one online printer
                        // from any source is enough to show the grid.
                        this.noPrintersWarningControl.Visibility = Visibility.Hidden;
                        this.grid.Visibility = Visibility.Visible;
                    }
                }
            }

            // CITIZEN
            if (DomainHelper.AnyOutputProfile<CitizenOutputProfile>())
            {
                IList<CitizenPrinter> citizenPrinters = CitizenHelper.GetPrinters(CitizenPrinterType.All);
                foreach (var citizenPrinter in citizenPrinters)
                {
                    // Same rules as IXVONO: offline printers are skipped, and the row is crimson
                    // unless available with prints left.
                    if (citizenPrinter.IsOnline)
                    {
                        this.brush = Brushes.Crimson; //WARNING
                        if (citizenPrinter.IsAvailable() && citizenPrinter.RemainingPrints > 0)
                        {
                            this.brush = Brushes.Green; // OK
                        }

                        this.grid.RowDefinitions.Add(new RowDefinition());

                        if (citizenPrinter.IsSupported)
                        {
                            this.AddColumn(0, citizenPrinter.ReadableDeviceName);
                        }
                        else
                        {
                            this.AddColumn(0, citizenPrinter.ReadableDeviceName + " (" + LocManager.GetString("S_Texts_Unsupported") + ")");
                        }

                        this.AddColumn(1, citizenPrinter.SerialNumber);
                        this.AddColumn(2, citizenPrinter.ReadableInstalledMediaSize);

                        if (citizenPrinter.RemainingMedia.HasContent())
                        {
                            this.AddColumn(3, citizenPrinter.RemainingMedia);
                        }
                        else
                        {
                            this.AddColumn(3, citizenPrinter.RemainingPrints.ToString());
                        }

                        this.AddColumn(4, citizenPrinter.LifeCount.ToString());
                        this.AddColumn(5, citizenPrinter.Status);
                        this.AddColumn(6, citizenPrinter.ReadableFirmwareVersion);
                        this.AddColumn(7, citizenPrinter.MediaLotNo);

                        this.noPrintersWarningControl.Visibility = Visibility.Hidden;
                        this.grid.Visibility = Visibility.Visible;
                    }
                }
            }
            
            // The session is used only to list the printer-driver profiles and is disposed after
            // this loop.
            using (var session = new Session())
            {
                var printerDrivers = from printerDriverOutputProfile in session.GetOutputProfiles().OfType<PrinterDriverOutputProfile>()
                                     select printerDriverOutputProfile.GetPrinterDriver();

                foreach (var printerDriver in printerDrivers)
                {
                    foreach (var printerDriverPrinter in printerDriver.GetPrinters())
                    {
                        // Disconnected maps to crimson, Busy to gold and Ready to green.
                        if (printerDriverPrinter.Status == PrinterDriverPrinterStatus.Disconnected)
                        {
                            this.brush = Brushes.Crimson; //WARNING
                        }
                        if (printerDriverPrinter.Status == PrinterDriverPrinterStatus.Busy)
                        {
                            this.brush = Brushes.Gold; //WARNING
                        }
                        if (printerDriverPrinter.Status == PrinterDriverPrinterStatus.Ready)
                        {
                            this.brush = Brushes.Green; // OK
                        }

                        this.grid.RowDefinitions.Add(new RowDefinition());

                        this.AddColumn(0, printerDriverPrinter.Model);
                        this.AddColumn(1, printerDriverPrinter.SerialNumber);
                        this.AddColumn(2, printerDriverPrinter.InstalledMedia);
                        this.AddColumn(3, printerDriverPrinter.PaperRemaining);
                        // A life count of 0 and an empty firmware string are shown as a single
                        // space. Column 7 has no value for these printers.
                        this.AddColumn(4, printerDriverPrinter.LifeCount == 0 ? " " : printerDriverPrinter.LifeCount.ToString());
                        this.AddColumn(5, printerDriverPrinter.Status.ToString());
                        this.AddColumn(6, printerDriverPrinter.Firmware.IsNullOrEmpty() ? " " : printerDriverPrinter.Firmware);
                        this.AddColumn(7, " ");

                        //Show printers found.
                        this.noPrintersWarningControl.Visibility = Visibility.Hidden;
                        this.grid.Visibility = Visibility.Visible;
                    }
                }
            }
            using (var session = new Session())
            {
                // EPSON
                foreach (WPSOutputProfile profile in session.GetOutputProfiles().OfType<WPSOutputProfile>())
                {
                    WPSPrintersStatusResult results = profile.GetWPSPrintersStatusResult();

                    if (results != null)
                    {
                        foreach (WPSPrinterResult printer in results.Printers)
                        {
                            this.grid.RowDefinitions.Add(new RowDefinition());
                            // WPS printers are marked with a " (WPS)" suffix, and their status
                            // text is upper-cased.
                            this.AddColumn(0, printer.Name + " (WPS)");
                            this.AddColumn(1, printer.SerialNumber);
                            this.AddColumn(2, printer.ReadablePaperType);
                            this.AddColumn(3, printer.RemainingMedia.ToString());
                            this.AddColumn(4, printer.LifeCounter.ToString());
                            this.AddColumn(5, printer.StatusString.ToUpper());
                            this.AddColumn(6, printer.FirmwareVer);
                            this.AddColumn(7, " ");

                            //Show printers found.
                            this.noPrintersWarningControl.Visibility = Visibility.Hidden;
                            this.grid.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Error messages from every output profile type follow all printer rows, one
                // full-width row per message. They do not change the grid's visibility.
                foreach (var profile in session.GetOutputProfiles())
                {
                    foreach (string message in profile.GetErrorMessages())
                    {
                        this.grid.RowDefinitions.Add(new RowDefinition());
                        this.AddTextLine(message);
                    }
                }
            }
        }
    }
}
