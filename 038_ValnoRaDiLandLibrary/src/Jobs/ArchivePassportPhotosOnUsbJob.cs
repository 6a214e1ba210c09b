/*
 * Narrows ArchiveOnUsbJob to passport photos by turning on ExportPassportPhotos and replacing the
 * line filter. Orders flagged ANTS or SendPassportPhotosViaEmail keep all their lines.
 */
using System.Linq;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ArchivePassportPhotosOnUsbJob : ArchiveOnUsbJob
    {
        #region Constructors

        public ArchivePassportPhotosOnUsbJob(object orderToArchiveKey, ValnoRa.Base.IO.DirectoryInfoEx destinationDirectory, string archiveName)
            : base (orderToArchiveKey, destinationDirectory, archiveName)
        {
            ExportPassportPhotos = true;
            FilterOrderLines = lines =>
            {
                // Takes the order from the first line; an order with no lines yields an empty
                // list.
                if (!lines.Any())
                {
                    return lines.ToList();
                }
                var order = lines.First().Order;
                if (order.ANTS || order.SendPassportPhotosViaEmail)
                {
                    return lines.ToList();
                }
                else
                {
                    // Otherwise a line is kept only if it has a product, is marked for USB
                    // archiving, and its product is a passport photo.
                    return lines.Where(x => x.Product != null && x.ArchivePassportPhotosOnUsb && x.Product.IsPassportPhoto).ToList();
                }
            };
        }

        #endregion Constructors
    }
}
