using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Noritsu;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>The channels the Noritsu profile generates from a minilab's channel export.</summary>
	[Collection("DiLand domain")]
	public class NoritsuOutputProfileTests
	{
		private readonly string root = TestRepository.NewFolder();

		static NoritsuOutputProfileTests()
		{
			WpfStandIn.Install();
		}

		public NoritsuOutputProfileTests()
		{
			OutputProfilesTests.Connect(root);
		}

		[Fact]
		public void GeneratedChannelTakesTheSizeAsHeightByWidth()
		{
			string file = Path.Combine(root, "ch_data.csv");
			File.WriteAllText(file, "QSS-30\nheader\n12\tGlossy 89x127\tx\tx\tx\tx\t89x127\n");
			using (var uow = new UnitOfWork())
			{
				var profile = new NoritsuOutputProfile(uow);
				profile.GenerateChannels(new FileInfoEx(file));

				var channel = (NoritsuOutputProfileChannel)profile.Channels.Single();
				Assert.Equal("12", channel.GlossyChannel);
				Assert.Equal(new[] { 89d, 89d, 127d, 127d }, new[] { channel.MinHeightInMm, channel.MaxHeightInMm, channel.MinWidthInMm, channel.MaxWidthInMm });
			}
		}
	}
}
