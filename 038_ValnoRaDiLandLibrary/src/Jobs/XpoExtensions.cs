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
        /// Removes every item; with DeleteObjectOnRemove set, each removed item is deleted too.
        /// </summary>
        public static void ClearCollection<T>(this XPCollection<T> collection)
        {
            foreach (var item in collection.ToList())
            {
                collection.Remove(item);
            }
        }
    }
}
