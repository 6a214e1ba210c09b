/*
 * Collects the outcome of an order import: the imported orders plus lists of unknown products and
 * shops, invalid orders and invalid hot folders.
 */
using System.Collections;

namespace ValnoRa.DiLand.Domain
{
	public class GetOrdersResult
	{
		private IList importedOrders = new ArrayList();
		public IList ImportedOrders
		{
			get { return importedOrders; }
		}

		private IList unknownProducts = new ArrayList();
		public IList UnknownProducts
		{
			get { return unknownProducts; }
		}

		private IList unknownShops = new ArrayList();
		public IList UnknownShops
		{
			get { return unknownShops; }
		}

		private IList invalidOrders = new ArrayList();
		public IList InvalidOrders
		{
			get { return invalidOrders; }
		}

		private IList invalidHotFolders = new ArrayList();
		public IList InvalidHotFolders
		{
			get { return invalidHotFolders; }
		}

		public bool HasErrors
		{
			// Imported orders do not count; any entry in the other four lists means errors.
			get { return (UnknownShops.Count > 0 || UnknownProducts.Count > 0 || InvalidOrders.Count > 0 || InvalidHotFolders.Count > 0); }
		}
	}
}
