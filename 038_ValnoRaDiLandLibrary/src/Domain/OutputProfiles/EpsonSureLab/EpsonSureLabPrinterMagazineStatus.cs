/*
 * Keeps a snapshot of one printer paper magazine, copied from an SDK PaperInfo. Refresh overwrites
 * all three values on every call: the paper source as text, the surface mapped to PaperType, and
 * the width in millimetres.
 */
using System.Printing;

using ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{

    public class EpsonSureLabPrinterMagazineStatus
    {
        #region Public properties

        public string Description { get; set; }

        public PaperType PaperType { get; set; }

        public int PaperWidth { get; set; }

        #endregion Public properties

        #region Public methods

        public void Refresh(PaperInfo paperInfo)
        {
            Description = paperInfo.Source.ToString();
            // Dalla documentazione i valori possibili per la SurfaceName sono: Glossy, Matte, Luster e Metallic
            PaperType = GetPaperType(paperInfo.Surface);
            PaperWidth = paperInfo.MmWidth;
        }

        #endregion Public methods

        #region Private methods

        private PaperType GetPaperType(PaperDef paperDef)
        {
            // The switch compares names exactly and is case-sensitive, so any other surface name
            // gives PaperType.Undefined.
            switch (paperDef.SurfaceName)
            {
                case "Glossy":
                    return PaperType.Glossy;
                case "Matte":
                    return PaperType.Matte;
                case "Luster":
                    return PaperType.Luster;
            }

            return PaperType.Undefined;
        }

        #endregion Private methods
    }

}
