/*
 * Event data carrying a printer's status before and after a change.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{


    public class PrinterStatusChangedEventArgs : PrinterEventArgs
    {
        public PrinterStatus NewStatus { get; set; }
        public PrinterStatus OldStatus { get; set; }
    }

}
