/*
 * Base job that either registers an order envelope as a transfer order or writes it straight into
 * a destination folder; the folder layout is left to the abstract CreateOrderDirectory. A null or
 * empty destination selects the transfer-order path, which tracks the order's status in its own
 * unit of work around the write. Otherwise, a MultiDir.txt inside the destination can spread
 * orders over several folders.
 */
using System;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using System.Linq.Expressions;
using ValnoRa.Base.Collections;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    abstract class TransferOrderCreationProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        private readonly String destinationDirectory;

        public TransferOrderCreationProcessOrderEnvelopeJob(Object orderEnvelopeKey, String destinationDirectory = null)
            : base(orderEnvelopeKey)
        {
            this.destinationDirectory = destinationDirectory;
        }

        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            if (String.IsNullOrEmpty(this.destinationDirectory))
            {
                using (var uow = new UnitOfWork())
                {
                    Settings settings = Settings.GetSettings(uow);
                    TransferOrder transferOrder = orderEnvelope.CreateTransferOrder(uow);

                    // Creating is committed before any file is written, and the final status is
                    // set only after CreateOrderDirectory returns: Suspended when manual
                    // confirmation is required, Transferible otherwise.
                    transferOrder.Status = TransferOrderStatus.Creating;
                    uow.CommitChanges();

                    CreateOrderDirectory(orderEnvelope, transferOrder.Directory);

                    transferOrder.Status = (settings.RequiresManualConfirmationBeforeOrderTransfer ?
                                                TransferOrderStatus.Suspended :
                                                TransferOrderStatus.Transferible);
                    transferOrder.UpdateSizeInMB();
                    uow.CommitChanges();
                }
            }
            else
            {
                var destinationDirectory = this.destinationDirectory;
                var multiDir = PathUtils.CombinePaths(new [] { this.destinationDirectory , "MultiDir.txt"});
                if (File.Exists(multiDir))
                {
                    // Blank or whitespace-only lines are skipped and exact duplicates are removed.
                    // Lines are not trimmed, so any surrounding spaces remain part of the path.
                    var candidates = File.ReadAllLines(multiDir)
                        .Where(x => !String.IsNullOrEmpty(((x ?? String.Empty).Trim())))
                        .Distinct()
                        .ToList();

                    if (candidates.Count() > 0)
                    {
                        // Picks the existing folder with the fewest subdirectories and breaks ties
                        // at random; for example, folder A with 3, folder B with 1 and a missing
                        // folder C gives B.
                        String candidateDirectory = candidates
                            .Where(x => DirectoryUtils.Exists(x))
                            .OrderBy(x => Directory.GetDirectories(x).Count())
                            .ThenBy(x => Guid.NewGuid())
                            .FirstOrDefault();

                        if (candidateDirectory != null)
                        {
                            destinationDirectory = candidateDirectory;
                        }
                        else
                        {
                            // This is reached when the file lists folders but none of them exists;
                            // an empty or blank file falls back to the configured destination
                            // instead.
                            throw new ApplicationException("MultiDir: nessuna cartella valida!");
                        }
                    }
                }

                CreateOrderDirectory(orderEnvelope, new DirectoryInfoEx(destinationDirectory, true));
            }
        }

        protected abstract void CreateOrderDirectory(OrderEnvelope orderEnvelope, DirectoryInfoEx directory);
    }
}
