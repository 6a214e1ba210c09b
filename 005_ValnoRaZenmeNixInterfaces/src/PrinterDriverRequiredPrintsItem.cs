using System;
namespace ValnoRa.DiLand.Interfaces
{ 
    /// <summary>
    /// One order line with a format and paper type; drivers lower AvailablePrintsForThisLine in
    /// VerifyRequiredPrints.
    /// </summary>
    public class PrinterDriverRequiredPrintsItem
    {
        #region Fields
        #endregion

        #region Constructors

        public PrinterDriverRequiredPrintsItem(string format, PrinterDriverPaperType paperType)
        {
            this.Format = format;
            this.PaperType = paperType;
            // Starts unlimited until a driver sets a limit.
            this.AvailablePrintsForThisLine = Int32.MaxValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ammount os prints available for this line, but still need to verify if can be produced (DRIVER METHOD VerifyRequiredPrints)
        /// </summary>
        public int AvailablePrintsForThisLine { get; set; }

        public string Format { get; private set; }

        public PrinterDriverPaperType PaperType { get; private set; }

        public int RequiredPrints { get; set; }

        #endregion
    }
}
