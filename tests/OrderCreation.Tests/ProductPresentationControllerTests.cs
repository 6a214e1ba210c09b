using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Misc.PresentationControllers;
using Xunit;

namespace OrderCreation.Tests
{
	public class ProductPresentationControllerTests
	{
		static ProductPresentationControllerTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>On a system with 3D products, the product list's add item offers a 3D product.</summary>
		[Fact]
		public void On3dSystemsA3dProductCanBeAdded()
		{
			var core = TestKiosk.Core;
			core.SystemSettings.SupportsProduct3d = true;
			try
			{
				using (var uow = new UnitOfWork())
					Assert.Contains(new ProductPresentationController().GetCreableTypes(), x => x.Value(uow) is Product3d);
			}
			finally
			{
				core.SystemSettings.SupportsProduct3d = false;
			}
		}
	}
}
