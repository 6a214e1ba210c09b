/*
 * Describes one paper source loaded in the printer: its size limits, remaining and used amounts,
 * magazine and surface. It renders these as a multi-line text dump for logs.
 */
using System;
using System.Text;
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    public class PaperInfo
    {
        public int InitialPaperRemain;
        public int MagazineID;
        public int MmWidth;
        public int PaperMaxLength;

        public int PaperMaxWidth;
        public int PaperMinLength;
        public int PaperMinWidth;
        public int PaperRemain;
        public PaperSource Source;
        /// <summary>
        /// Starts with an empty PaperDef so ToString can read the Surface fields without a null
        /// check.
        /// </summary>
        public PaperDef Surface = new PaperDef();
        public int Type;
        public int UsedPaperLength;
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Argument 0 is the line break shared by every field, so the values start at index 1.
            // For example, Type 3 renders as "Type: 3" followed by a newline.
            builder.AppendFormat("Type: {1}{0}AppSurface: {2}{0}SysSurface: {3}{0}SurfaceName: {4}{0}Width: {5}{0}Source: {6}{0}InitialPaperRemain: {7}{0}PaperRemain: {8}{0}UsedPaperLength: {9}{0}", new object[] { Environment.NewLine, this.Type, this.Surface.AppSurface, this.Surface.SysSurface, this.Surface.SurfaceName, this.MmWidth, this.Source, this.InitialPaperRemain, this.PaperRemain, this.UsedPaperLength });
            builder.AppendFormat("MagazineID: {0}", this.MagazineID);
            builder.AppendLine();
            builder.AppendFormat("PaperMaxLength: {0}", this.PaperMaxLength);
            builder.AppendLine();
            builder.AppendFormat("PaperMinLength: {0}", this.PaperMinLength);
            builder.AppendLine();
            builder.AppendFormat("PaperMaxWidth: {0}", this.PaperMaxWidth);
            builder.AppendLine();
            builder.AppendFormat("PaperMinWidth: {0}", this.PaperMinWidth);
            builder.AppendLine();
            return builder.ToString();
        }
    }
}
