using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Org.Mentalis.Files;
using ValnoRa.Common;
using ValnoRa.DiLand;
using Xunit;

namespace OrderLibrary.Tests
{
	public class ImageEncryptionTests
	{
		// Records the image as the work reads it.
		class ReadingWorker : IterateOrdersWorkerThread
		{
			public byte[] Read;

			public ReadingWorker(string srcPath) : base(srcPath, false, 0)
			{
			}

			protected override void ExecuteOrder(OrderInfo orderInfo)
			{
				Read = File.ReadAllBytes(Path.Combine(orderInfo.OrderPath, "a.jpg"));
			}
		}

		[Fact]
		public void OrderWorkerReadsTheImagesDecryptedAndLeavesThemEncrypted()
		{
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string orders = Directory.CreateDirectory(Path.Combine(root, "orders")).FullName;
			string order = Directory.CreateDirectory(Path.Combine(orders, "A.COM")).FullName;
			string archived = Directory.CreateDirectory(Path.Combine(root, "history", "B.COM", "pages")).FullName;
			string image = Path.Combine(order, "a.jpg"), archivedImage = Path.Combine(archived, "b.jpg");
			using (Bitmap bitmap = new Bitmap(20, 10))
			{
				bitmap.Save(image, ImageFormat.Jpeg);
				bitmap.Save(archivedImage, ImageFormat.Jpeg);
			}
			File.WriteAllText(Path.Combine(order, "order.xml"), "<Order/>");
			byte[] plain = File.ReadAllBytes(image);
			new IniReader(Path.Combine(orders, "Orders.ini")).Write("A.COM", "Confirmed", true);
			// The order was encrypted when it was handed over; a second encryption changes nothing.
			CommonHelper.EncryptImagesDirectory(order);
			byte[] encrypted = File.ReadAllBytes(image);
			Assert.NotEqual(plain, encrypted);
			CommonHelper.EncryptImagesDirectory(order);
			Assert.Equal(encrypted, File.ReadAllBytes(image));

			ReadingWorker worker = new ReadingWorker(orders) { HistoryPath = Path.Combine(root, "history") };
			worker.Start();
			Assert.True(worker.WaitHandle.WaitOne(60000));
			Assert.Null(worker.ThrownException);

			Assert.Equal(plain, worker.Read);
			Assert.Equal(encrypted, File.ReadAllBytes(image));
			Assert.Equal(encrypted, File.ReadAllBytes(archivedImage));
			Assert.Equal("<Order/>", File.ReadAllText(Path.Combine(order, "order.xml")));
			CommonHelper.DecryptImagesDirectory(root);
			Assert.Equal(plain, File.ReadAllBytes(archivedImage));
		}
	}
}
