/*
 * Builds the list of printer kind names offered by the view: fixed names first, then each printer
 * installed on the machine, then "Server", then "TicketPrint" only if its executable exists.
 */
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using System.IO;
using ValnoRa.DiLand.Library;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using DevExpress.Data.Filtering;
using ValnoRa.Base.ComponentModel;
using System.Windows.Media;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation;
using System.Windows.Threading;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for EditObjectPropertiesProcessView.xaml
    /// </summary>
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
    {
        private IEnumerable<string> GetPrinterKinds()
        {
            yield return "";
            yield return "Custom ESC-POS";
            yield return "Custom ESC-POS 2";
            yield return "Zebra LP 2824";
            yield return "80 Thermal Printer";
            // Because this is an iterator, installed printers are read when the caller enumerates
            // this far, not when the method is called.
            foreach (object printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                yield return printerName.ToString();
            }
            yield return "Server";
            // If the file is missing, the sequence ends after "Server".
            if (File.Exists(@"c:\zero\exes\TicketPrint.exe"))
                yield return "TicketPrint";
        }
    }
}
