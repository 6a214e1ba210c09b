using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Lookups and collection edits the configuration jobs make on a unit of work.
    /// </summary>
    public static class XpoExtensions
    {
        /// <summary>
        /// The product made from the given DalvoVik workflow, or null.
        /// </summary>
        public static Product GetProductByWorkflowID(this Session session, int workflowId)
        {
            return DomainHelper.GetAllProducts(session).FirstOrDefault(x => x.DalvoVikWorkflowID == workflowId);
        }

        /// <summary>
        /// Deletes every item from the database, as XpoHelper.ClearCollection.
        /// </summary>
        public static void ClearCollection<T>(this XPCollection<T> collection)
        {
            XpoHelper.ClearCollection(collection);
        }
    }
}
