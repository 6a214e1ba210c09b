/*
 * Base for jobs that act on a fixed set of transfer order keys. Each key is loaded in a unit of
 * work, and only orders still in Transferible status are kept. CanExecute reports true when at
 * least one such order exists, and subclasses supply the transfer mode.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public abstract class TransferOrdersJob : Job
    {
        #region Fields

        private readonly ICollection<object> transferOrderKeys;

        #endregion

        #region Constructors and Destructors

        public TransferOrdersJob(ICollection<object> transferOrderKeys)
        {
            this.transferOrderKeys = transferOrderKeys;
        }

        #endregion

        #region Public Methods

        #region CanExecute

        public override bool CanExecute()
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                TransferOrder transferOrder = GetTransferibleOrders(uow).FirstOrDefault();
                return transferOrder != null;
            }
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// A lazy iterator: orders are loaded only during enumeration, so it must be consumed while
        /// uow is alive. Keys with no matching object are skipped.
        /// </summary>
        protected IEnumerable<TransferOrder> GetTransferibleOrders(UnitOfWork uow)
        {
            foreach (object transferOrderKey in this.transferOrderKeys)
            {
                TransferOrder order = uow.GetObjectByKey<TransferOrder>(transferOrderKey);
                if ((order != null) && (order.Status == TransferOrderStatus.Transferible))
                {
                    yield return order;
                }
            }
        }

        #endregion

        protected abstract TransferOrderMode GetTransferOrderMode();

    }
}
