/*
 * Event data reporting a progress step for one page of one print task.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    public class PrintingProgressEventArgs : PrinterEventArgs
    {
        public PrintingProgress EventType { get; set; }
        public uint PageID { get; set; }
        public uint TaskID { get; set; }
    }
}
