/*
 * Scans each subdirectory of a directory as a possible order folder and leaves the format to
 * subclasses: AcceptOrderDirectory decides whether a folder is an order, and ImportOrderDirectory
 * builds the Order inside a fresh UnitOfWork. After a successful commit an Imported.txt marker is
 * written and the folder is deleted, renamed with a .OLD extension, or left as it is, according to
 * nextOperation. Folders that already hold the marker are skipped, so a folder left in place is
 * not imported twice.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System.Windows;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    public abstract class OrderDirectoryImportOrdersJobActivity : ImportOrdersJobActivity
    {
        public override void ImportOrdersFromDirectory(DirectoryInfoEx directory, ImportOrdersJobNextOperation nextOperation, ICollection<Order> importedOrders)
        {
            foreach (var orderDirectory in directory.GetDirectories("*"))
            {
                try
                {
                    var importMarkerFile = orderDirectory.GetChildFile("Imported.txt");

                    if (importMarkerFile.Exists) continue;

                    if (!AcceptOrderDirectory(orderDirectory)) continue;

                    Logger.Info("Importazione directory", LogParams.Add("Directory", orderDirectory.Name));

                    // Each folder gets its own unit of work, so a failure in one folder discards
                    // only that folder's changes.
                    using (var session = new UnitOfWork())
                    {
                        var order = ImportOrderDirectory(session, orderDirectory);
                        // A null order commits nothing and leaves the folder unmarked, so it is
                        // looked at again on the next run.
                        if (order != null)
                        {

                            importedOrders.Add(order);

                            // The marker is written after the commit. If the commit fails, the
                            // directory is not marked and is retried on the next run.
                            session.CommitChanges();
                            FileUtils.CreateEmptyFile(importMarkerFile.FullName);

                            if (nextOperation == ImportOrdersJobNextOperation.Delete)
                                orderDirectory.SafeDelete();
                            else if (nextOperation == ImportOrdersJobNextOperation.MarkAsImported)
                                orderDirectory.Rename(orderDirectory.GetNameWithChangedExtension(".OLD"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    continue;
                }
            }
        }

        protected abstract bool AcceptOrderDirectory(DirectoryInfoEx directory);
        protected abstract Order ImportOrderDirectory(Session session, DirectoryInfoEx directory);
    }
}
