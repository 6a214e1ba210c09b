/*
 * Holds one rule linking an installed and a required media size to an output media size and an
 * images-per-page count, all set by the constructor and writable afterward.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    public class MediaSizePrintRule
    {
        /// <summary>
        /// The three size arguments share one type, so passing them in the wrong order still
        /// compiles.
        /// </summary>
        public MediaSizePrintRule(IxvonoMediaSize installedMediaSize, IxvonoMediaSize requiredMediaSize,int numberOfImagesPerPage, IxvonoMediaSize outputMediaSize)
        {
            InstalledMediaSize = installedMediaSize;
            RequiredMediaSize = requiredMediaSize;
            OutputMediaSize = outputMediaSize;
            NumberOfImagesPerPage = numberOfImagesPerPage;
        }

        public IxvonoMediaSize InstalledMediaSize { get; set; }

        public int NumberOfImagesPerPage { get; set; }

        public IxvonoMediaSize OutputMediaSize { get; set; }

        public IxvonoMediaSize RequiredMediaSize { get; set; }
    }
}
