using System;
using ValnoRa.ZenmeNix.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.ZenmeNix.Library.Components;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Library;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp;
using System.Windows.Threading;
using DevExpress.Xpo;
using ValnoRa.ZenmeNix.Library.Domain;
using System.Windows;
using ValnoRa.Base.Lang;
using System.ServiceModel;

namespace ValnoRa.ZenmeNix.WindowsApp.Receipts
{
    public static class ReceiptUtils
    {
        #region Public static functions

        /// <summary>
        /// Case-insensitive substring match against known model names, so "IXVONO DS620A" counts as
        /// IXVONO. A null name throws.
        /// </summary>
        public static bool IsIxvonoPrinter(string printerName)
        {
            var ixvonoPrinters = new[] { "DS620", "DS40", "RX1" };
            
            foreach (var ixvonoPrinter in ixvonoPrinters)
            {
                if (printerName.IndexOf(ixvonoPrinter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Public static functions

    }
}
