/*
 * Wraps the orders an import produced as a read-only job result; ToList copies them, so later
 * changes to the caller's collection don't show.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ImportOrdersJobResult : JobResult
    {
        public ImportOrdersJobResult(ICollection<Order> importedOrders)
        {
            ImportedOrders = new ReadOnlyCollection<Order>(importedOrders.ToList());
        }

        public ReadOnlyCollection<Order> ImportedOrders { get; private set; }
    }
}
