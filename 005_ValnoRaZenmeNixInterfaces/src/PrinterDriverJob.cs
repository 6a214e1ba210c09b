using System;
namespace ValnoRa.DiLand.Interfaces
{
    public class PrinterDriverJob
    {
        #region Fields
        #endregion
        
        #region Constructors
        #endregion
        
        #region Properties

        /// <summary>
        /// Called when the job is sent out and returns the path of the composed image file.
        /// </summary>
        public Func<string> ComposeImage { get; set; }

        public int DuplexPrintPairId { get; set; }

        public string FormatId { get; set; }

        public bool HasCustomColorProfile { get; set; }

        public bool IsDuplex { get; set; }

        public bool IsFront { get; set; }

        public string JobId { get; set; }

        public bool OnLongEdge { get; set; }

        public string OrderId { get; set; }

        public PrinterDriverPaperType PaperType { get; set; }

        public string PrinterId { get; set; }

        public int Priority { get; set; }

        public PrinterDriverJobStatus Status { get; set; }

        public string Tag { get; set; }
        #endregion
    }

    /// <summary>
    /// Each Print call moves a job at most one step along this order.
    /// </summary>
    public enum PrinterDriverJobStatus
    {
        ToBePrinted,
        SentToThePrinter,
        Printed,
        Unknown,
        Printing,
        Completed
    }
}
