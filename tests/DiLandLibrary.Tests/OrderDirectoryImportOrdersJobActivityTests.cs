using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities;
using Xunit;

namespace DiLandLibrary.Tests
{
	[Collection("DiLand domain")]
	public class OrderDirectoryImportOrdersJobActivityTests
	{
		static OrderDirectoryImportOrdersJobActivityTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>Each folder is an order; while Clash is set it comes with a barcode already stored, so its commit fails.</summary>
		private class FolderActivity : OrderDirectoryImportOrdersJobActivity
		{
			public bool Clash = true;

			protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
			{
				return true;
			}

			protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
			{
				if (Clash)
					new GeneratedBarcode(session) { Barcode = "1" };
				return new Order(session) { EndUserName = directory.Name };
			}
		}

		[Fact]
		public void AnOrderFolderWhoseCommitFailedIsImportedOnTheNextRun()
		{
			TestRepository.Connect();
			using (var uow = new UnitOfWork())
			{
				new GeneratedBarcode(uow) { Barcode = "1" };
				uow.CommitChanges();
			}
			string folder = TestRepository.NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, "Rossi"));
			var activity = new FolderActivity();
			var directories = new[] { new DirectoryInfoEx(folder, false) };

			Assert.Null(new ImportOrdersJob(directories, false, ImportOrdersJobNextOperation.Ignore, () => false, new[] { activity }).Execute().ThrownException);
			activity.Clash = false;
			Assert.Null(new ImportOrdersJob(directories, false, ImportOrdersJobNextOperation.Ignore, () => false, new[] { activity }).Execute().ThrownException);

			using (var uow = new UnitOfWork())
				Assert.Equal("Rossi", new XPCollection<Order>(uow).Single().EndUserName);
		}
	}
}
