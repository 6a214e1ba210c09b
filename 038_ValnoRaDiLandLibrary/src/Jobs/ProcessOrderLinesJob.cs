using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Processes the lines again: for each order they belong to, a new numbered order with a copy
    /// of its images and of those lines (detached from their envelopes) is created and processed.
    /// </summary>
    public class ProcessOrderLinesJob : Job
    {
        private readonly ICollection<OrderLine> orderLines;

        public ProcessOrderLinesJob(ICollection<OrderLine> orderLines)
        {
            this.orderLines = orderLines;
        }

        protected override void OnExecute()
        {
            var createdOrders = new List<Guid>();
            using (var uow = new UnitOfWork())
            {
                foreach (var group in orderLines.GroupBy(x => x.Order.Oid).ToList())
                {
                    var source = uow.GetObjectByKey<Order>(group.Key);
                    var newOrder = new Order(uow)
                    {
                        DailyNumber = DomainHelper.GenerateNewDailyOrderNumber(),
                        PriceList = source.PriceList,
                        Status = OrderStatus.Pending,
                        EndUserName = source.EndUserName,
                        EndUserPhone = source.EndUserPhone,
                        EndUserEmail = source.EndUserEmail,
                        MediaInput = source.MediaInput,
                        Date = DateTime.Now,
                        Number = DomainHelper.GenerateNewOrderNumber()
                    };
                    if (source.FullImagesDirectory.Exists)
                    {
                        source.FullImagesDirectory.CopyTo(newOrder.FullImagesDirectory.FullName);
                    }

                    foreach (var line in group)
                    {
                        var copiedLine = (OrderLine)uow.GetObjectByKey<OrderLine>(line.Oid).Clone(true);
                        copiedLine.PrepareToReprocess();
                        newOrder.Lines.Add(copiedLine);
                    }

                    // Committed before Process and again after it, so processing runs on a stored
                    // order.
                    uow.CommitChanges();
                    newOrder.Process();
                    uow.CommitChanges();
                    createdOrders.Add(newOrder.GlobalUniqueId);
                }
            }

            Result = new ProcessOrderLinesJobResult(createdOrders);
        }
    }
}
