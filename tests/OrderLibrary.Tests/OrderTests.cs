using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Common;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;
using ValnoRa.DiLand.OutputProfiles;
using Xunit;
using OrderInfo = ValnoRa.DiLand.Domain.OrderInfo;
using OutputProfile = ValnoRa.DiLand.Domain.OutputProfile;

namespace OrderLibrary.Tests
{
	/// <summary>
	/// The host's part, once for all tests here: a SQLite database through the XPO replacement,
	/// the Folder output profile (found by its OutputProfileAttribute) and a 10x15 product.
	/// </summary>
	public class OrderDatabase
	{
		public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		public readonly string Output;

		public OrderDatabase()
		{
			Output = Path.Combine(Root, "out");
			XpoDefault.DataLayer = XpoDefault.GetDataLayer(SQLiteConnectionProvider.GetConnectionString(Path.Combine(Root, "db.sqlite")), AutoCreateOption.DatabaseAndSchema);
			SystemDB.UpdateSchema();
			Settings.Current.OrderFolder = Path.Combine(Root, "Orders");
			Settings.Current.TemplateFolder = Path.Combine(Root, "Templates");
			Settings.Current.OrdersRemoteFolder = Path.Combine(Root, "rtp");
			Settings.Current.Save();

			OutputProfile profile = NewProfile("Folder", Output);
			profile.CustomProperties["Pattern"] = Path.Combine("%data%", "%numa%-%nome%", "%desclavo%");
			profile.Save();
			Product product = Product.CreateProductByProfile(profile, new ProfileProductInfo("10x15", 300, 300, 102, 152));
			product.Code = "10x15";
			product.Save();
			// A Durst profile whose 10x15 prints are filled, so each line gets a prepared print file.
			OutputProfile durst = NewProfile("Durst", Path.Combine(Root, "durst"));
			durst.Save();
			Product durstPrint = Product.CreateProductByProfile(durst, new ProfileProductInfo("D10x15", 300, 300, 102, 152));
			durstPrint.Code = "D10x15";
			durstPrint.PrintType = PrintType.FillImage;
			durstPrint.Save();

			// A one-page template: a 400x400 image slot at 100,100 on a 1000x1000 white page.
			string template = Directory.CreateDirectory(Path.Combine(Root, "Templates", "BOOK")).FullName;
			Template t = new Template();
			t.MaxWidth = t.MaxHeight = 1000;
			t.Pages = new Page[] { new Page() };
			t.Pages[0].PageTemplateId = "P1";
			CommonHelper.SerializeToXmlFile(t, Path.Combine(template, "Template.xml"));
			TemplateStyle style = new TemplateStyle();
			style.PageTemplates = new PageTemplate[] { new PageTemplate() };
			style.PageTemplates[0].PageTemplateId = "P1";
			style.PageTemplates[0].Width = style.PageTemplates[0].Height = 1000;
			style.PageTemplates[0].Images = new PageImage[] { new PageImage() };
			style.PageTemplates[0].Images[0].ItemId = "I1";
			style.PageTemplates[0].Images[0].X = style.PageTemplates[0].Images[0].Y = 100;
			style.PageTemplates[0].Images[0].Width = style.PageTemplates[0].Images[0].Height = 400;
			CommonHelper.SerializeToXmlFile(style, Path.Combine(template, "TemplateStyle.xml"));
			Product book = Product.CreateProductByProfile(profile, new ProfileProductInfo("Book", 254, 254, 100, 100));
			book.Code = "BOOK";
			book.PrintType = PrintType.Composition;
			book.CompositionTemplate = "BOOK";
			book.Save();

			// A postcard sent to the RTP lab, its page with two photo slots side by side.
			t.OutputProfile = "7dab6900-ade9-431f-987a-fc124f1972e5";
			t.OutputProfileCompositionType = OutputProfileCompositionType.Postcard;
			string postcard = Directory.CreateDirectory(Path.Combine(Root, "Templates", "CARD")).FullName;
			CommonHelper.SerializeToXmlFile(t, Path.Combine(postcard, "Template.xml"));
			style.PageTemplates[0].Images = new PageImage[] { style.PageTemplates[0].Images[0], new PageImage() };
			style.PageTemplates[0].Images[1].ItemId = "I2";
			style.PageTemplates[0].Images[1].X = 500;
			style.PageTemplates[0].Images[1].Y = 100;
			style.PageTemplates[0].Images[1].Width = style.PageTemplates[0].Images[1].Height = 400;
			CommonHelper.SerializeToXmlFile(style, Path.Combine(postcard, "TemplateStyle.xml"));
			OutputProfile rtp = NewProfile("RTP", null);
			rtp.Save();
			Product card = Product.CreateProductByProfile(rtp, new ProfileProductInfo("Card", 254, 254, 100, 100));
			card.Code = "CARD";
			card.PrintType = PrintType.Composition;
			card.CompositionTemplate = "CARD";
			card.Save();
			// The same two-slot page for the LuminSys lab.
			t.OutputProfile = "f68ae151-6b00-462a-84c4-f06c9454ca4e";
			string lumin = Directory.CreateDirectory(Path.Combine(Root, "Templates", "LCARD")).FullName;
			CommonHelper.SerializeToXmlFile(t, Path.Combine(lumin, "Template.xml"));
			CommonHelper.SerializeToXmlFile(style, Path.Combine(lumin, "TemplateStyle.xml"));
			OutputProfile luminSys = NewProfile("LuminSys", null);
			luminSys.Save();
			Product luminCard = Product.CreateProductByProfile(luminSys, new ProfileProductInfo("LCard", 254, 254, 100, 100));
			luminCard.Code = luminCard.CompositionTemplate = "LCARD";
			luminCard.PrintType = PrintType.Composition;
			luminCard.Save();
		}

		private static OutputProfile NewProfile(string name, string folder)
		{
			OutputProfileDescriptor descriptor = typeof(ValnoRa.DiLand.OutputProfiles.Folder.FolderOutputProfile).Assembly.GetTypes()
				.Select(t => t.GetCustomAttribute<OutputProfileAttribute>()).Where(a => a != null)
				.Select(a => (OutputProfileDescriptor)Activator.CreateInstance(a.OutputProfileDescriptorType))
				.Single(d => d.Name == name);
			OutputProfile profile = new OutputProfile();
			profile.Name = name;
			profile.OutputProfileType = new OutputProfileType(descriptor);
			profile.CustomProperties["Folder"] = folder;
			return profile;
		}

		/// <summary>
		/// An order folder as the kiosk writes it: images and Order.xml.
		/// </summary>
		public string MakeOrderFolder(string name, string product)
		{
			string folder = Directory.CreateDirectory(Path.Combine(Root, "in", name + ".COM")).FullName;
			OrderInfo info = NewOrderInfo(name);
			info.OrderLines = new OrderLineInfo[2];
			for (int i = 0; i < 2; i++)
			{
				using (Bitmap bitmap = new Bitmap(i == 0 ? 600 : 400, i == 0 ? 400 : 600))
				{
					bitmap.Save(Path.Combine(folder, "img" + i + ".jpg"), ImageFormat.Jpeg);
				}
				info.OrderLines[i] = new OrderLineInfo();
				info.OrderLines[i].FileName = "img" + i + ".jpg";
				info.OrderLines[i].OriginalFileName = "photo" + i + ".jpg";
				info.OrderLines[i].Product = product;
				info.OrderLines[i].Quantity = i + 2;
			}
			CommonHelper.SerializeToXmlFile(info, Path.Combine(folder, "Order.xml"));
			return folder;
		}

		public static OrderInfo NewOrderInfo(string name)
		{
			OrderInfo info = new OrderInfo();
			info.Oid = Guid.NewGuid();
			info.OrderNumber = 7;
			info.OrderDate = new DateTime(2026, 12, 13, 12, 0, 0);
			info.OrderName = name;
			return info;
		}
	}

	public class OrderTests : IClassFixture<OrderDatabase>
	{
		private readonly OrderDatabase db;

		public OrderTests(OrderDatabase db)
		{
			this.db = db;
		}

		[Fact]
		public void OrderFolderIsImportedOnce()
		{
			string folder = db.MakeOrderFolder("Rossi", "10x15");
			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(folder, LoadFromFolderPostOperation.SetAsImported, result);

			Order order = Assert.IsType<Order>(Assert.Single(result.ImportedOrders));
			Assert.Equal("Rossi", order.OrderName);
			Assert.Equal(new[] { 2, 3 }, order.GetOrderLines().Cast<OrderLine>().Select(l => l.Quantity).OrderBy(q => q));
			Assert.All(order.GetOrderLines().Cast<OrderLine>(), l => Assert.True(File.Exists(l.FileName)));
			Assert.True(File.Exists(Path.Combine(folder, "IMPORTED")));

			// A folder marked IMPORTED is no candidate any more.
			GetOrdersResult again = new GetOrdersResult();
			Order.LoadFromFolder(folder, LoadFromFolderPostOperation.SetAsImported, again);
			Assert.Empty(again.ImportedOrders);
		}

		[Fact]
		public void OrderWithUnknownProductIsLeftForLater()
		{
			string folder = db.MakeOrderFolder("Bianchi", "13x18"), second = db.MakeOrderFolder("Gialli", "13x18");
			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(folder, LoadFromFolderPostOperation.SetAsImported, result);
			// A second order of the same run with the same unknown product is left as well.
			Order.LoadFromFolder(second, LoadFromFolderPostOperation.SetAsImported, result);

			Assert.Empty(result.ImportedOrders);
			Assert.Equal(new object[] { "13x18" }, result.UnknownProducts.Cast<object>());
			Assert.False(File.Exists(Path.Combine(folder, "IMPORTED")));
			Assert.False(File.Exists(Path.Combine(second, "IMPORTED")));
		}

		[Fact]
		public void RowWrittenTwiceIsStoredOnceUnderItsOid()
		{
			Guid oid = Guid.NewGuid();
			DataSet ds = new DataSet();
			DataTable table = ds.Tables.Add(Session.DefaultSession.Dictionary.GetClassInfo(typeof(Customer)).TableName);
			table.Columns.Add("OID", typeof(Guid));
			table.Columns.Add("Code", typeof(string));
			table.Rows.Add(oid, "W-1");

			XpoHelper.WriteDataSetToSession(Session.DefaultSession, ds, false);
			XpoHelper.WriteDataSetToSession(Session.DefaultSession, ds, false);

			Customer stored = Assert.IsType<Customer>(Session.DefaultSession.GetObjectByKey(typeof(Customer), oid));
			Assert.Equal("W-1", stored.Code);
			Assert.Single(new XPCollection(typeof(Customer)).Cast<Customer>(), c => c.Code == "W-1");
		}

		/// <summary>Imports a new order of one product and processes it, which must succeed.</summary>
		private Order ProcessNewOrder(string name, string product)
		{
			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(db.MakeOrderFolder(name, product), LoadFromFolderPostOperation.SetAsImported, result);
			Order order = (Order)result.ImportedOrders[0];
			order.Process(OrderProcessType.Sync, null);
			Assert.Equal(OrderStatus.Processed, order.Status);
			return order;
		}

		[Fact]
		public void FolderProfileWritesTheOrderImages()
		{
			Order order = ProcessNewOrder("Verdi", "10x15");
			// The quantity goes before the original name.
			string folder = Path.Combine(db.Output, "2026-12-13", order.OrderNumber + "-Verdi", "10x15");
			Assert.Equal(new[] { "002-photo0.jpg", "003-photo1.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
			using (Image image = Image.FromFile(Path.Combine(folder, "002-photo0.jpg")))
			{
				Assert.True(image.Width > 0);
			}
		}

		[Fact]
		public void DurstProfileCopiesThePreparedPrintFiles()
		{
			ProcessNewOrder("Neri", "D10x15");
			// Each line's print file goes out under its own name with the quantity before the extension.
			string[] files = Directory.GetFiles(Path.Combine(db.Root, "durst")).OrderBy(f => f).ToArray();
			Assert.Equal(2, files.Length);
			foreach (string file in files)
			{
				using (Image image = Image.FromFile(file))
				{
					Assert.Equal(1795, Math.Max(image.Width, image.Height));
				}
			}
		}

		/// <summary>Imports a composition order of one two-photo page.</summary>
		private Order ImportCardOrder(string name, string product)
		{
			string folder = Directory.CreateDirectory(Path.Combine(db.Root, "in", name + ".COM")).FullName;
			OrderInfo info = OrderDatabase.NewOrderInfo(name);
			info.OrderType = OrderType.Composition;
			info.Product = product;
			info.Quantity = 1;
			OrderLineInfo page = new OrderLineInfo();
			page.FileName = "page1.jpg";
			page.Product = product;
			page.PageTemplateId = "P1";
			page.PageImages = new OrderPageImageInfo[2];
			for (int i = 0; i < 2; i++)
			{
				using (Bitmap photo = new Bitmap(300, 300))
					photo.Save(Path.Combine(folder, "photo" + i + ".jpg"), ImageFormat.Jpeg);
				page.PageImages[i] = new OrderPageImageInfo();
				page.PageImages[i].PageItemId = "I" + (i + 1);
				page.PageImages[i].FileName = "photo" + i + ".jpg";
			}
			info.OrderLines = new OrderLineInfo[] { page };
			CommonHelper.SerializeToXmlFile(info, Path.Combine(folder, "Order.xml"));
			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(folder, LoadFromFolderPostOperation.SetAsImported, result);
			return (Order)Assert.Single(result.ImportedOrders);
		}

		[Fact]
		public void RtpPostcardShipsEveryPhotoThatGadgetXmlLists()
		{
			Order order = ImportCardOrder("Card", "CARD");

			order.Process(OrderProcessType.Sync, null);

			string orderFolder = Assert.Single(Directory.GetDirectories(Path.Combine(db.Root, "rtp")));
			System.Xml.XmlDocument gadget = new System.Xml.XmlDocument();
			gadget.Load(Path.Combine(orderFolder, "gadget.xml"));
			System.Xml.XmlNodeList names = gadget.SelectNodes("//files/file/name");
			Assert.Equal(2, names.Count);
			Assert.All(names.Cast<System.Xml.XmlNode>(), n => Assert.True(File.Exists(Path.Combine(orderFolder, n.InnerText)), n.InnerText));
		}

		[Fact]
		public void LuminSysPageOfTwoPhotosPutsNoEmptyImageInTheOrderFolder()
		{
			ImportCardOrder("Luca", "LCARD").Process(OrderProcessType.Sync, null);

			// The LuminSys folder (.COR) is removed once read: the RTP case wants its own alone there.
			string orderFolder = Assert.Single(Directory.GetDirectories(Path.Combine(db.Root, "rtp"), "*.COR"));
			long[] lengths = Directory.GetFiles(orderFolder).Select(f => new FileInfo(f).Length).ToArray();
			Directory.Delete(orderFolder, true);
			Assert.DoesNotContain(0L, lengths);
		}
	
		[Fact]
		public void CompositionPageIsComposedFromItsTemplate()
		{
			// A composition order: one page on template P1 with a red photo in its image item.
			string folder = Directory.CreateDirectory(Path.Combine(db.Root, "in", "Book.COM")).FullName;
			using (Bitmap photo = new Bitmap(300, 300))
			{
				using (Graphics g = Graphics.FromImage(photo))
					g.Clear(Color.Red);
				photo.Save(Path.Combine(folder, "photo.jpg"), ImageFormat.Jpeg);
			}
			OrderInfo info = OrderDatabase.NewOrderInfo("Book");
			info.OrderType = OrderType.Composition;
			info.Product = "BOOK";
			OrderLineInfo page = new OrderLineInfo();
			page.FileName = "page1.jpg";
			page.Product = "BOOK";
			page.PageTemplateId = "P1";
			page.PageImages = new OrderPageImageInfo[] { new OrderPageImageInfo() };
			page.PageImages[0].PageItemId = "I1";
			page.PageImages[0].FileName = "photo.jpg";
			info.OrderLines = new OrderLineInfo[] { page };
			CommonHelper.SerializeToXmlFile(info, Path.Combine(folder, "Order.xml"));
			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(folder, LoadFromFolderPostOperation.SetAsImported, result);
			Order order = (Order)Assert.Single(result.ImportedOrders);

			OrderComposer.ComposeOrder(order, null);

			OrderLine line = (OrderLine)order.GetOrderLines()[0];
			using (Bitmap composed = new Bitmap(line.FileName))
			{
				Assert.Equal(new Size(1000, 1000), composed.Size);
				Color inSlot = composed.GetPixel(300, 300), outside = composed.GetPixel(800, 800);
				Assert.True(inSlot.R > 200 && inSlot.G < 60 && inSlot.B < 60, inSlot.ToString());
				Assert.True(outside.R > 200 && outside.G > 200 && outside.B > 200, outside.ToString());
			}
		}
	}
}
