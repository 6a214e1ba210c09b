/*
 * Event data naming, by ID, the printer that raised the event.
 */
using System;
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{

    public class PrinterEventArgs : EventArgs
    {
        public uint PrinterID { get; set; }
    }
}
