using System;
using System.IO;
using ValnoRa.DiLand.SocialNetworks;
using Xunit;

namespace SocialSignage.Tests
{
	public class SocialSignageTests
	{
		// GetAlbums can't run under Mono: SocialNetworkAlbum holds a WPF ImageSource, and the
		// signage resources override GetElement(Stretch) returning a WPF FrameworkElement.
		[Fact]
		public void CalmeLioLogsInOnlyWithTheUsersPassword()
		{
			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "anna_secret", "Holiday"));

			var network = new CalmeLioSocialNetwork(root);
			Assert.False(network.Login("anna", "wrong"));
			Assert.True(network.Login("anna", "secret"));
			Directory.Delete(root, true);
		}
	}
}
