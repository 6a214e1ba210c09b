using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Job per l'aggiornamento del repository esterno
    /// </summary>
    public class UpdateExternalRepositoryJob : Job
    {
        /// <summary>
        /// Spostamento ordini nel repository esterno
        /// </summary>
        /// <param name="externalRepository"></param>
        private void MoveOrders(ExternalRepository externalRepository)
        {
            //Leggo tutti gli ordini completati con attesa di 1 giorno
            using (Session session = new Session())
            {
                // Only orders already completed for at least a day are read; the wait comes from
                // the TimeSpan passed to the query.
                foreach (Order item in DomainHelper.GetOrdersOlderThan(session, OrderStatus.Completed, TimeSpan.FromDays(1)))
                {
                    // Called before each order so the job can stop between orders rather than
                    // partway through a copy.
                    CheckStatus();
                    // A failure on one order is logged and the loop goes on, so one bad directory
                    // never blocks the rest.
                    try
                    {
                        //Se tutti gli envelope sono stati stampati
                        if (item.Envelopes.All(x => x.Status == OrderEnvelopeStatus.Processed))
                        {
                            // The order's current location is compared with its target so an order
                            // already in the repository is left alone.
                            DirectoryInfoEx orderDir = item.Directory;
                            DirectoryInfoEx newOrderDir = externalRepository.OrdersDirectory.GetChildDirectory(item.DirectoryName);

                            //Se le directory sono diverse
                            if (!orderDir.FullName.Equals(newOrderDir.FullName, StringComparison.OrdinalIgnoreCase))
                            {
                                //Copio la directory
                                orderDir.CopyTo(newOrderDir.FullName);

                                //Cancello la directory sorgente
                                orderDir.SafeDelete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }

        protected override void OnExecute()
        {
            // When no external repository is configured the job does nothing at all.
            ExternalRepository externalRepository = DiLandRepository.Current.GetExternalRepository();
            if (externalRepository != null)
            {
                MoveOrders(externalRepository);
            }
        }
    }
}
