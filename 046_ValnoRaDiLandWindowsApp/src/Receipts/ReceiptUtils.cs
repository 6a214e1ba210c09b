/*
 * Static helper that classifies printers by name. Its one method scans a fixed keyword list and
 * reports a match as soon as any keyword occurs in the given name.
 */
using System;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp;
using System.Windows.Threading;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using System.Windows;
using static ValnoRa.Base.Lang;
using System.ServiceModel;

namespace ValnoRa.DiLand.WindowsApp.Receipts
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
            // Adding a keyword widens the test for every caller. Because matching is by substring,
            // "DS40" also matches a longer name such as "DS400".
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
