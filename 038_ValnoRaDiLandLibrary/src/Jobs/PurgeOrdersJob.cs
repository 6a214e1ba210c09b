/*
 * Finds the orders and transfer orders to remove within the unit of work supplied by the base job,
 * then deletes them all after every query has run. Trashed and created orders older than one
 * second and drafts older than twelve hours are removed. Completed orders go once past their
 * retention interval, if CanArchive permits it. Transfer orders are picked using the normal
 * interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.Base.Logging;

using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs {
    public class PurgeOrdersJob : UnitOfWorkJob {
        private readonly TimeSpan normalOrdersInterval;
        private readonly TimeSpan solnovexOrdersInterval;

        public PurgeOrdersJob(TimeSpan normalOrdersInterval, TimeSpan solnovexOrdersInterval) {
            this.normalOrdersInterval = normalOrdersInterval;
            this.solnovexOrdersInterval = solnovexOrdersInterval;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow) {
            Logger.Info("ExecuteIntoUnitOfWork", LogParams.Add("normalOrdersInterval", normalOrdersInterval).And("solnovexOrdersInterval", solnovexOrdersInterval));

            // Deletion is deferred until all queries are done, so no object is deleted while a
            // query result is being enumerated.
            var objects = new List<XPBaseObject>();

            // A one-second age removes nearly all trashed and created orders, sparing only those
            // from the last second.
            foreach (Order order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Trashed, TimeSpan.FromSeconds(1))) {
                objects.Add(order);
            }

            foreach (Order order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Created, TimeSpan.FromSeconds(1))) {
                objects.Add(order);
            }

            // Drafts are kept for twelve hours.
            foreach (Order order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Draft, TimeSpan.FromHours(12))) {
                objects.Add(order);
            }

            // Completed orders are deleted only after their retention interval and only when
            // CanArchive allows it; orders from Solnovex follow their own interval.
            foreach (Order order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Completed, normalOrdersInterval).Where(x => !x.FromSolnovex)) {
                if (order.CanArchive()) {
                    objects.Add(order);
                }
            }

            // Passing TimeSpan.MaxValue keeps completed Solnovex orders forever.
            if (solnovexOrdersInterval < TimeSpan.MaxValue) {
                foreach (Order order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Completed, solnovexOrdersInterval).Where(x => x.FromSolnovex)) {
                    if (order.CanArchive()) {
                        objects.Add(order);
                    }
                }
            }

            // Transfer orders use the normal interval, with no Solnovex distinction.
            foreach (TransferOrder transferOrder in DomainHelper.GetTransferOrdersToPurge(uow, normalOrdersInterval)) {
                objects.Add(transferOrder);
            }

            objects.ForEach(obj => {
                                obj.Delete();
                            });
        }
    }
}
