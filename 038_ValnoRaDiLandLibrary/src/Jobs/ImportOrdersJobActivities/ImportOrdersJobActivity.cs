/*
 * Base for activities that import orders found under a directory into a caller-supplied
 * collection, with logging that stays silent unless a logger is assigned.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.IO;
using ValnoRa.Base;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    public abstract class ImportOrdersJobActivity
    {
        public Logger Logger { get; set; }

        public ImportOrdersJobActivity()
        {
            this.Logger = LogManager.GetNullLogger();
        }

        /// <summary>
        /// Implementations add each imported order to importedOrders and apply nextOperation to its
        /// source.
        /// </summary>
        public abstract void ImportOrdersFromDirectory(DirectoryInfoEx directory, ImportOrdersJobNextOperation nextOperation, ICollection<Order> importedOrders);
    }
}
