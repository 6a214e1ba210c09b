/*
 * Converts print jobs between the LanleDor model and PrinterDriverJob through explicit casts, and
 * translates status through one static dictionary shared by every instance. InitMapStatus fills
 * that dictionary lazily on the first constructor call or cast from a LanleDor job. The reverse
 * cast therefore always finds a filled map, since any wrapper passed to it was built by the
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.WindowsApp.Kis.Utils
{
  class PrinterDriverJobWrapper
  {
    #region Static members
    /// <summary>
    /// Maps only ToStart, Printing and Printed; the reverse cast searches it by value.
    /// </summary>
    private static Dictionary<LanleDor.PrintJobStatus, PrinterDriverJobStatus> mapStatus = new Dictionary<LanleDor.PrintJobStatus, PrinterDriverJobStatus>();
    #endregion
    
    #region Properties
    public PrinterDriverJob PrinterDriverJob { get; private set; }
    #endregion
    
    #region Constructors
    public PrinterDriverJobWrapper(PrinterDriverJob printerDriverJob)
    {
      this.PrinterDriverJob = printerDriverJob;
      InitMapStatus();
    }
    #endregion

    #region Conversion
    public static explicit operator PrinterDriverJobWrapper(LanleDor.PrintJob kisPrintJob)
    {
      InitMapStatus();
      // A LanleDor status outside the three mapped ones makes the dictionary indexer throw
      // KeyNotFoundException.
      var printerDriverJob = new PrinterDriverJob
      {
        JobId = kisPrintJob.PrintJobId,
        PrinterId = kisPrintJob.PrinterId,
        FormatId = kisPrintJob.FormatId,
        Tag = kisPrintJob.Tag,
        Status = mapStatus[kisPrintJob.PrintJobStatus]
      };
      return new PrinterDriverJobWrapper(printerDriverJob);
    }

    public static explicit operator LanleDor.PrintJob(PrinterDriverJobWrapper printerDriverJob)
    {
      // First throws InvalidOperationException if the driver status has no mapped key, and
      // Quantity is always set to 1.
      return new LanleDor.PrintJob
      {
        ComposeImage = printerDriverJob.PrinterDriverJob.ComposeImage,
        PrintJobId = printerDriverJob.PrinterDriverJob.JobId,
        PrinterId = printerDriverJob.PrinterDriverJob.PrinterId,
        FormatId = printerDriverJob.PrinterDriverJob.FormatId,
        Tag = printerDriverJob.PrinterDriverJob.Tag,
        PrintJobStatus = mapStatus.Where(x => x.Value == printerDriverJob.PrinterDriverJob.Status).First().Key,
        Quantity = 1
      };
    }
    #endregion
    
    #region Helpers
    private static void InitMapStatus()
    {
      // The count check turns repeat calls into no-ops, so Add never meets a duplicate key.
      if (mapStatus.Count == 0)
      {
        mapStatus.Add(LanleDor.PrintJobStatus.ToStart, PrinterDriverJobStatus.ToBePrinted);
        mapStatus.Add(LanleDor.PrintJobStatus.Printing, PrinterDriverJobStatus.SentToThePrinter);
        mapStatus.Add(LanleDor.PrintJobStatus.Printed, PrinterDriverJobStatus.Printed);
      }
    }
    #endregion
  }
}
