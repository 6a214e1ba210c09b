using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Prepares the passport photos of an order to send by e-mail: the archive of its passport
    /// photos goes into the order's PassportPhotosViaEmail folder.
    /// </summary>
    public class PrepareSendPassportPhotosViaEmailJob : ArchivePassportPhotosOnUsbJob
    {
        public PrepareSendPassportPhotosViaEmailJob(object orderKey)
            : base(orderKey, GetDirectory(orderKey), null)
        {
        }

        public static DirectoryInfoEx GetDirectory(object orderKey)
        {
            using (var session = new Session())
            {
                return GetDirectory(session.GetObjectByKey<Order>(orderKey));
            }
        }

        /// <summary>
        /// The folder of the order whose files SendPassportPhotosViaEmailJob sends.
        /// </summary>
        public static DirectoryInfoEx GetDirectory(Order order)
        {
            return order.Directory.GetChildDirectory("PassportPhotosViaEmail");
        }
    }
}
