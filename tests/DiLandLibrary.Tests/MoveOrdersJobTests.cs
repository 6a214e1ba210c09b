using System.Collections.Generic;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Jobs;
using Xunit;

namespace DiLandLibrary.Tests
{
	[Collection("DiLand domain")]
	public class MoveOrdersJobTests
	{
		static MoveOrdersJobTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>The free space check asks Windows (GetDiskFreeSpaceEx), which Mono lacks.</summary>
		private class MoveOrdersJobHere : MoveOrdersJob
		{
			public MoveOrdersJobHere(string destination, ICollection<object> keys) : base(destination, keys) { }
			protected override void CheckOrderTransferability(TransferOrder order) { }
		}

		[Fact]
		public void MoveOrdersJobReportsProgressByTheSizeCopied()
		{
			TestRepository.Connect();
			object key;
			using (var uow = new UnitOfWork())
			{
				var order = new TransferOrder(uow) { OutputProfile = new DiLandOutputProfile(uow), Status = TransferOrderStatus.Transferible };
				Directory.CreateDirectory(order.Directory.FullName);
				File.WriteAllBytes(Path.Combine(order.Directory.FullName, "a.jpg"), new byte[1 << 20]);
				File.WriteAllBytes(Path.Combine(order.Directory.FullName, "b.jpg"), new byte[1 << 20]);
				uow.CommitChanges();
				key = order.Oid;
			}
			string destination = TestRepository.NewFolder();
			var job = new MoveOrdersJobHere(destination, new[] { key });
			var percentages = new List<int>();
			job.ProgressChanged += (sender, e) => percentages.Add(e.ProgressPercentage);

			Assert.Null(job.Execute().ThrownException);
			Assert.True(File.Exists(Path.Combine(destination, "b.jpg")));
			// Two files of 1 MB: the first is half of the order.
			Assert.Contains(50, percentages);
		}
	}
}
