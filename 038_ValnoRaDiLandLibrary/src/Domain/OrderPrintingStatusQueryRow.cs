/*
 * Carries one flat row of order printing status as public fields with no logic, so any field left
 * unassigned keeps its default of zero, false or null.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public sealed class OrderPrintingStatusQueryRow
    {
        public int IxvonoInitialRemainingPrints;
        public bool IxvonoPrinted;
        public decimal EpsonSureLabPageID;
        public bool EpsonSureLabPrinted;
        public long OE_Oid;
        public long OE_Status;
        public long O_Oid;
        public long O_Status;
        public long OL_Oid;
        public long OL_Status;
        public bool PD_IsPaused;
        public long PD_Oid;
        public bool OL_IsPaused;
        public bool OL_ItemProductProcessed;
        public bool Printed;
        /// <summary>
        /// This is the only reference-typed field, so it is the only one that can be null.
        /// </summary>
        public string PrinterDriverJobId;

        public bool PrinterDriverPrinted;
    }
}
