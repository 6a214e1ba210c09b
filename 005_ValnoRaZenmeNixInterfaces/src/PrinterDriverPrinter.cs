using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.Interfaces
{
    /// <summary>
    /// A physical printer with its formats; a lower Priority value is preferred.
    /// </summary>
    public class PrinterDriverPrinter
    {
        #region Constructors
        
        public PrinterDriverPrinter(string model, string serialNumber, string id)
            : this()
        {
            this.Model = model;
            this.SerialNumber = serialNumber;
            this.Id = id;
        }

        /// <summary>
        /// Model, serial number and id all take the same value.
        /// </summary>
        public PrinterDriverPrinter(string id)
            : this(id, id, id)
        {
        }

        public PrinterDriverPrinter()
        {
            this.Formats = new List<PrinterDriverFormat>();
            this.RemainingColors = new List<PrinterDriverColor>();
        }
        
        #endregion
        
        #region Properties

        public int DpiX { get; set; }

        public int DpiY { get; set; }

        public ICollection<PrinterDriverFormat> Formats { get; private set; }

        public string Id { get; set; }

        public string InstalledMedia { get; set; }

        public int LifeCount { get; set; }

        public string Model { get; set; }

        public string PaperRemaining { get; set; }

        public int Priority { get; set; }

        public ICollection<PrinterDriverColor> RemainingColors { get; private set; }

        public string SerialNumber { get; set; }

        public PrinterDriverPrinterStatus Status { get; set; }

        public string StatusDescription { get; set; }
        #endregion
        
        #region Methods

        /// <summary>
        /// The requested format is used if it is available with the paper type. Otherwise, with
        /// acceptFit, the first larger variable format that takes the paper type is returned. A
        /// format id the printer does not have returns null even with acceptFit.
        /// </summary>
        public PrinterDriverFormat FindAvailableFormat(string formatId, PrinterDriverPaperType paperType, bool acceptFit)
        {
            PrinterDriverFormat format = this.FindFormatById(formatId);
            if (format != null)
            {
                if (format.IsAvailable && format.SupportsPaperType(paperType))
                {
                    return format;
                }
                else if (acceptFit)
                {
                    foreach (PrinterDriverFormat acceptedFormat in this.GetAcceptedFormats(format, acceptFit))
                    {
                        if (acceptedFormat.SupportsPaperType(paperType))
                        {
                            return acceptedFormat;
                        }
                    }
                }
            }

            return null;
        }

        public PrinterDriverFormat FindFormatById(string formatId)
        {
            return this.Formats.FirstOrDefault(x => String.Equals(x.Id, formatId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unlike FindAvailableFormat this ignores paper type, and it can return the unavailable
        /// requested format itself when no fit is found.
        /// </summary>
        public PrinterDriverFormat FindSupportedFormat(string formatId, bool acceptFit)
        {
            PrinterDriverFormat format = this.FindFormatById(formatId);
            if (format != null)
            {
                if (format.IsAvailable)
                {
                    return format;
                }
                else if (acceptFit)
                {
                    foreach (PrinterDriverFormat acceptedFormat in this.GetAcceptedFormats(format, acceptFit))
                    {
                        // The list is ordered by height, so the first entry is the smallest fit.
                        return acceptedFormat;
                    }
                }
            }

            return format;
        }

        public bool Supports(string formatId, PrinterDriverPaperType paperType, bool acceptFit) {
            return this.FindAvailableFormat(formatId, paperType, acceptFit) != null;
        }

        /// <summary>
        /// Fluent helper; it adds the format to this printer and returns the same printer.
        /// </summary>
        public PrinterDriverPrinter WithFormat(PrinterDriverFormat format)
        {
            this.Formats.Add(format);
            return this;
        }

        /// <summary>
        /// A fit must be available, variable, strictly taller and at least as wide at maximum width
        /// as the requested format. The result is sorted by ascending height, so the closest size
        /// comes first.
        /// </summary>
        private List<PrinterDriverFormat> GetAcceptedFormats(PrinterDriverFormat defaultFormat, bool acceptFit)
        {
            List<PrinterDriverFormat> result = new List<PrinterDriverFormat>();
            foreach (PrinterDriverFormat format in this.Formats.OrderBy(x => x.HeightInMm))
            {
                if (format.IsAvailable && !String.Equals(format.Id, defaultFormat.Id, StringComparison.OrdinalIgnoreCase) && (format.MinWidthInMm != format.MaxWidthInMm) && (format.HeightInMm > defaultFormat.HeightInMm) && (format.MaxWidthInMm >= defaultFormat.MaxWidthInMm))
                {
                    result.Add(format);
                }
            }

            return result;
        }
        #endregion
    }

    public enum PrinterDriverPrinterStatus
    {
        Ready,
        Printing,
        Error
    }
}
