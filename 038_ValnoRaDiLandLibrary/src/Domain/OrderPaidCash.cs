/*
 * Stores one cash payment on an order as an XPO persistent object: an amount, a device string and
 * an associated Order, each read and written by property name through the session-bound base
 * class.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	public class OrderPaidCash : DomainObject
	{
		#region Constructors

		public OrderPaidCash(Session session) : base(session)
		{
		}

		#endregion


		#region Properties

		public decimal Amount
		{
			get { return GetPropertyValue<decimal>("Amount"); }
			set { SetPropertyValue("Amount", value); }
		}

		public string Device
		{
			get { return GetPropertyValue<string>("Device"); }
			set { SetPropertyValue("Device", value); }
		}

		[Association]
		public Order Order
		{
			get { return GetPropertyValue<Order>("Order"); }
			set { SetPropertyValue("Order", value); }
		}

		#endregion
	}
}
