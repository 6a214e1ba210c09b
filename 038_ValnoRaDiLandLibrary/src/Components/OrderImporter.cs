using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Imports the orders the kiosk's clients send: each wake-up imports the order directories
    /// (.COM, with their Order.xml) of the repository's orders directory, marks them imported and
    /// reports the imported orders. In a demo no order is imported.
    /// </summary>
    public class OrderImporter : JobProcessor
    {
        private readonly Func<bool> isDemo;

        public OrderImporter(Func<bool> isDemo)
        {
            this.isDemo = isDemo;
        }

        public event EventHandler<ParameterEventArgs<Guid>> DiLandWebOrderImported;

        public event EventHandler OrdersImported;

        public event EventHandler<ParameterEventArgs<Guid>> SolnovexOrderImported;

        public void WakeUp()
        {
            if (isDemo())
                return;
            var directories = new[] { DiLandRepository.Current.OrdersDirectory };
            var activities = new List<ImportOrdersJobActivity> { new GenericXmlOrdersImportOrdersJobActivity(), new DiLandV1OrdersImportOrdersJobActivity() };
            var job = new ImportOrdersJob(directories, false, ImportOrdersJobNextOperation.MarkAsImported, () => Status == Base.Workers.WorkerStatus.Stopped, activities) { Logger = Logger };
            job.Executed += (sender, e) =>
            {
                var result = e.JobExecution.Result as ImportOrdersJobResult;
                if (result == null || result.ImportedOrders.Count == 0)
                    return;
                foreach (var order in result.ImportedOrders.Where(x => x.FromSolnovex))
                {
                    var handler = SolnovexOrderImported;
                    if (handler != null)
                        handler(this, new ParameterEventArgs<Guid>(order.GlobalUniqueId));
                }
                var ordersImported = OrdersImported;
                if (ordersImported != null)
                    ordersImported(this, EventArgs.Empty);
            };
            Enqueue(job);
        }
    }
}
