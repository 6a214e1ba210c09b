using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ValnoRa.DiLand;
using Xunit;

namespace OrderLibrary.Tests
{
	public class PhotoManagerTests
	{
		[Fact]
		public void LoadingAFolderRaisesOrderLoadedOnce()
		{
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string photos = Directory.CreateDirectory(Path.Combine(root, "photos")).FullName;
			using (Bitmap bitmap = new Bitmap(40, 30))
				foreach (string name in new[] { "a.jpg", "b.jpg" })
					bitmap.Save(Path.Combine(photos, name), ImageFormat.Jpeg);

			PhotoManager manager = new PhotoManager(Directory.CreateDirectory(Path.Combine(root, "work")).FullName);
			manager.TinyImageSize = new Size(20, 15);
			manager.ThumbImageSize = new Size(10, 8);
			int orderLoaded = 0;
			manager.OrderLoaded += delegate { Interlocked.Increment(ref orderLoaded); };
			manager.BeginSession();
			manager.BeginLoad(new FileSystemSource(photos));

			// Each loader thread raises OrderLoaded as it ends: wait for the first, then give a second one time to show.
			Assert.True(SpinWait.SpinUntil(() => orderLoaded > 0, 30000));
			SpinWait.SpinUntil(() => orderLoaded > 1, 3000);
			Assert.Equal(1, orderLoaded);
			Assert.True(manager.LoadCompleted);
		}
	}
}
