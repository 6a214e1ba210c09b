/*
 * Gathers one printer's status, counters, print progress, front and rear paper and ink levels, and
 * formats them as a sectioned text report for logging. Printer and Printing are written through
 * their own ToString. The paper and ink details are added only where those fields are set.
 */
using System;
using System.Text;
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    public class PrinterInfo
    {
        public uint CleaningAccumCount;
        public int HeaterStatus;
        public InkStatus[] Inks;
        public PrinterStatus InnerStatus;
        public uint LowerRollUsedPaperLength;
        public uint MaintenanceTankStatus;
        public PaperInfo PaperFront;
        public PaperInfo PaperRear;
        public uint PrintAccumCount;
        public DeviceInfo Printer;
        public PrintingInfo Printing;
        public PrinterStatus Status;
        public uint UpperRollUsedPaperLength;
        public int WasteInkTank;
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Each section title has a newline before and after it, so a blank line separates it
            // from the previous section.
            builder.AppendFormat("{0}### Printer Info{0}", Environment.NewLine);
            builder.AppendFormat("Status: {1}{0}", Environment.NewLine, this.Status);
            // A null Printer or Printing formats as an empty string here, because String.Format
            // writes nothing for a null argument.
            builder.AppendFormat("{0}", this.Printer);
            builder.AppendFormat("InnerStatus: {1}{0}", Environment.NewLine, this.InnerStatus);
            builder.AppendFormat("LowerRollUsedPaperLength: {1}{0}", Environment.NewLine, this.LowerRollUsedPaperLength);
            builder.AppendFormat("UpperRollUsedPaperLength: {1}{0}", Environment.NewLine, this.UpperRollUsedPaperLength);
            builder.AppendFormat("WasteInkTank: {1}{0}", Environment.NewLine, this.WasteInkTank);
            builder.AppendFormat("PrintAccumCount: {1}{0}", Environment.NewLine, this.PrintAccumCount);
            builder.AppendFormat("CleaningAccumCount: {1}{0}", Environment.NewLine, this.CleaningAccumCount);
            builder.AppendFormat("MaintenanceTankStatus: {1}{0}", Environment.NewLine, this.MaintenanceTankStatus);
            builder.AppendFormat("HeaterStatus: {1}{0}", Environment.NewLine, this.HeaterStatus);
            builder.AppendFormat("{0}### Printing Info{0}", Environment.NewLine);
            builder.AppendFormat("{0}", this.Printing);
            builder.AppendFormat("{0}### Installed Paper{0}", Environment.NewLine);
            // The Front and Rear headers are written even when no paper is reported, so the report
            // keeps a fixed layout.
            builder.AppendFormat("Paper[Front]{0}", Environment.NewLine);
            if (this.PaperFront != null)
            {
                builder.Append(this.PaperFront);
            }
            builder.AppendFormat("Paper[Rear]{0}", Environment.NewLine);
            if (this.PaperRear != null)
            {
                builder.Append(this.PaperRear);
            }
            if (this.Inks != null)
            {
                // Ink entries are numbered from 0 in array order; the post-increment labels the
                // first cartridge Inks[0].
                int inkIndex = 0;

                builder.AppendFormat("{0}### Ink Levels{0}", Environment.NewLine);
                foreach (InkStatus status in this.Inks)
                {
                    builder.AppendFormat("Inks[{1}]{0}", Environment.NewLine, inkIndex++);
                    builder.Append(status);
                }
            }
            return builder.ToString();
        }
    }

}
