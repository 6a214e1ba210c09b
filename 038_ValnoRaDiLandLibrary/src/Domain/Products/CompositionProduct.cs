using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	/// <summary>
	/// Abstract base for products built from a composition: creation mode is always Composition,
	/// graphics are never offered and prices per order line are enabled.
	/// </summary>
	[NonPersistent]
	public abstract class CompositionProduct : Product
	{
		public CompositionProduct(Session session)
			: base(session)
		{
		}

		public override ProductCreationMode CreationMode
		{
			get
			{
				return ProductCreationMode.Composition;
			}
		}

		public override bool SupportsGraphics
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsPricesPerOrderLine
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// With only even pages accepted on a product of variable length the count must be even;
		/// otherwise it must be a multiple of pageMultiplicity.
		/// </summary>
		public bool IsValidNoOfPages(int noOfPages, bool acceptOnlyEvenPages, int pageMultiplicity)
		{
			if (acceptOnlyEvenPages && IsLengthVariable())
				return noOfPages % 2 == 0;
			return noOfPages % pageMultiplicity == 0;
		}
	}
}
