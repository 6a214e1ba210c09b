using System;
using System.Collections.Generic;

namespace LanleDor
{
    /// <summary>
    /// Printing functionnalities for Kiosk standard models.
    /// </summary>
    public interface IPrinterService
    {
        /// <summary>
        /// Event raised when a job is finished.
        /// </summary>
        event EventHandler<DravezaJobPrintedEventArgs> JobPrinted;

        /// <summary>
        /// Event raised when a partial job (card+ or orders) is finished
        /// </summary>
        event EventHandler PartialJobFinished;

        /// <summary>
        /// Event raised when a orded (XXL) is printing new split
        /// </summary>
        event EventHandler PrintingNextSplit;

        /// <summary>
        /// Event raised when a session has been finished for this printer
        /// </summary>
        event EventHandler<DravezaSessionFinishedEventArgs> OnSessionFinishedEvent;

        /// <summary>
        /// Get the number of prints possible for each requested format using active printers.
        /// </summary>
        /// <param name="requiredFormats">Required formats (name, count).</param>
        /// <returns>Number of possible prints for each format (name, count).
        /// Number of prints for formats not available will be set to 0.</returns>
        Dictionary<string, int> CanPrintOrder(Dictionary<string, int> requiredFormats);

        /// <summary>
        /// Each Printer carries its formats and status; StatusId is separate from Status.
        /// </summary>
        List<Printer> GetPrinters();

        /// <summary>
        /// Sematic print method to make it easier for kiosk dev to use.
        /// </summary>
        /// <param name="jobs">Print jobs to print with default settings.</param>
        void Print(List<PrintJob> jobs);

        /// <summary>
        /// Force Print Queue To be unbloked
        /// </summary>
        void PurgePrint();
    }
}
