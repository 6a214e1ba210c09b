/*
 * Imports orders from folders whose extension is ".solnovex". It reads order.json and logs it with
 * the password masked. It then deserializes the JSON into an OrderModel and builds a completed
 * Order in the given XPO Session. Items are grouped by BaseProductID into one OrderLine each, and
 * every group resolves a product and output channel through the three lookups below. Each copy of
 * each image URL then becomes one line image, pointing at a file in the same folder named by the
 * URL's Hash() plus ".jpg".
 */
using System;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
	/// <summary>
	/// Handles order folders ending in ".solnovex" (any case). Each one holds an order.json file
	/// and the image files it names.
	/// </summary>
	class SolnovexOrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
	{
		/// <summary>
		/// Only the extension is checked here; a folder without order.json passes and then fails
		/// when File.ReadAllText throws.
		/// </summary>
		protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
		{
			if (directory.Extension.Equals(".solnovex", StringComparison.OrdinalIgnoreCase))
				return true;

			return false;
		}

		protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
		{
			var orderJsonFile = directory.GetChildFile("order.json");

			var json = File.ReadAllText(orderJsonFile.FullName);

			Logger.Info("ImportOrderDirectory");
			// If the JSON cannot be parsed, an empty string is logged and the DeserializeObject
			// call below throws.
			Logger.Info(WithoutPassword(json));

			var model = JsonConvert.DeserializeObject<OrderModel>(json);

			// Total and SubTotal arrive in hundredths, so 1250 becomes 12.50. SolnovexProducts
			// lists each distinct product name once.
			var order = new Order(session)
											{
												SolnovexPaid = model.PaymentType == PaymentType.Paid,
												MediaInput = "Solnovex",
												SolnovexPassword = model.Password,
												FromSolnovex = true,
												EndUserName = "Solnovex",
												Date = DateTime.Now,
												PriceList = Settings.GetSettings(session).DefaultPriceList,
												Status = OrderStatus.Completed,
												Number = model.OrderID,
												SolnovexBarcode = model.Barcode,
												SolnovexOrderID = model.OrderID.ToString(),
												SolnovexTotal = model.Total/100,
												SolnovexSubTotal = model.SubTotal/100,
												SolnovexProducts = string.Join(", ", (model.OrderItems.Select(x=>x.ProductName)).Distinct())
											};

			// Both original price fields take the already converted Solnovex total.
			order.OriginalOrderPrice = order.SolnovexTotal;
			order.OriginalPrice = order.SolnovexTotal;

			// GroupBy keeps first-appearance order, so items with IDs A, B, A yield two lines, A
			// then B.
			foreach (var productLines in model.OrderItems.GroupBy(x => x.BaseProductID))
			{
				var baseProductID = productLines.Key;

				// Lookup order: a SolnovexProduct mapped to a print product key, then a
				// SolnovexProduct mapped to a channel (which uses the general print product), then
				// the descriptor. If none match, the import fails.
				var product = GetCustomProductByID(session, baseProductID);
				OutputProfileChannel customChannel = null;

				if (product==null)
				{
					customChannel = GetCustomChannelByID(session, baseProductID);

					if (customChannel!=null)
					{
						product = Settings.GetSettings(session).GeneralPrintProduct;
					}
				}

				if (product == null)
					product = GetProductByID(session, baseProductID);
				

				if (product==null)
					throw new ApplicationException("No product found!");

				// A channel from a SolnovexProduct mapping wins over the product's default
				// channel.
				OutputProfileChannel outputProfileChannel = customChannel;

				if (outputProfileChannel==null)
					outputProfileChannel = product.DefaultOutputProfileChannel;

				// This is null when the channel has no paper types.
				var paperType = outputProfileChannel.GetPaperTypes().FirstOrDefault();

				// The first item's name stands for the whole group.
				var firstLine = productLines.First();

				Logger.Info("Line", LogParams.Add("BaseProductID", baseProductID).And("Product.Name", product.Name).And("Product.GetType()", product.GetType().ToString()));

				var line = new OrderLine(session)
										{
											 Product = product,
											 SolnovexProductName = firstLine.ProductName,
											 PaperType = paperType,
											 OutputProfileChannel = outputProfileChannel,
											 Position = DomainHelper.GetNewOrderLinePriority(),
											 SolnovexTotal = productLines.Sum(x => x.Quantity * x.ItemPrice)
										};

				order.Lines.Add(line);

				// Example: X (qty 2, urls a,b), Y (qty 2, url c), Z (qty 1, url d). In duplex this
				// gives a,b,c,a,b,c,d. Otherwise it gives a,b,a,b,c,c,d.
				if (outputProfileChannel.IsDuplex)
				{
					// per quantity, print all files of that quantity once per copy, file after file.
					foreach (var choldproducts in productLines.GroupBy(x => x.Quantity))
					{
						var copies = choldproducts.Key;

						for (int i = 0; i < copies; i++)
						{
							foreach (var orderItemModel in choldproducts)
							{
								foreach (var url in orderItemModel.ImageURLs)
								{
									Logger.Info("Image", LogParams.Add("Url", url));

									// Every image is added with count 1, so copies appear as
									// repeated entries rather than a higher count.
									var fileInDirectory = directory.GetChildFile(url.Hash() + ".jpg");

									line.AddSolnovexOrderLineImage(fileInDirectory.FullName, 1);
								}
							}
						}
					}
				}
				else
				{
					// print every file with count amount of copies

					foreach (var orderItemModel in productLines)
					{
						// A quantity of zero or less adds no images for that item.
						for (int i = 0; i < orderItemModel.Quantity; i++)
						{
							foreach (var url in orderItemModel.ImageURLs)
							{
								Logger.Info("Image", LogParams.Add("Url", url));

								var fileInDirectory = directory.GetChildFile(url.Hash() + ".jpg");

								line.AddSolnovexOrderLineImage(fileInDirectory.FullName, 1);
							}
						}
					}
				}
			}

			order.EnsureBarcode();

			return order;
		}

		/// <summary>
		/// Masks only top-level properties named Password, in any case. Nested values stay as they
		/// are, and unparseable JSON yields an empty string.
		/// </summary>
		private static string WithoutPassword(string json)
		{
			try
			{
				var orderJson = JObject.Parse(json);

				foreach (var property in orderJson.Properties().Where(x => string.Equals(x.Name, "Password", StringComparison.OrdinalIgnoreCase)).ToList())
					property.Value = "***";

				return orderJson.ToString();
			}
			catch (JsonException)
			{
				return string.Empty;
			}
		}

		private OutputProfileChannel GetCustomChannelByID(Session session, string id)
		{
			// Both custom lookups take the first SolnovexProduct whose ProductID equals the
			// Solnovex BaseProductID.
			var customProduct = session.FindObject<SolnovexProduct>(CriteriaOperator.Parse("ProductID = ?", id));

			if (customProduct!=null)
			{
				if (customProduct.OutputProfileChannel!=null)
					return customProduct.OutputProfileChannel;
			}
			
			return null;
		}

		private Product GetCustomProductByID(Session session,string id)
		{
			
			var customProduct = session.FindObject<SolnovexProduct>(CriteriaOperator.Parse("ProductID = ?", id));

			// PrintProduct holds an integer object key as text; int.Parse throws if the text is
			// not numeric.
			if (customProduct != null && customProduct.PrintProduct.HasContent())
			{
				return session.GetObjectByKey<Product>(int.Parse(customProduct.PrintProduct));
			}

			return null;
		}

		private Product GetProductByID(Session session, string id)
		{
			var descriptor = SolnovexHelper.GetDescriptor();

			// The ID match is exact and case-sensitive; the matched element's Channel attribute
			// names the wanted channel.
			var product = descriptor.Descendants("Product").Where(x => x.Attribute("ID").Value == id).FirstOrDefault();

			if (product == null)
				return null;

			var channel = product.Attribute("Channel").Value;

			// Only the first output profile is searched. Cast throws if a profile is not a
			// IxvonoOutputProfile.
			var profile = DomainHelper.GetOutputProfiles(session).Cast<IxvonoOutputProfile>().FirstOrDefault();

			if (profile == null)
				return null;

			foreach (var item in profile.Channels.ToList())
			{
				var channelName = item.NameInInches;

				// The first channel whose NameInInches matches returns at once, even if it yields
				// no product.
				if (string.Equals(channelName, channel, StringComparison.OrdinalIgnoreCase))
				{
					var products = item.ProductsWhereThisIsTheDefaultOutputProfileChannel.ToList();

					// Keeps non-system products whose exact type is PrintProduct, not a subclass.
					// It prefers one named like the channel and otherwise takes the first.
					products = products.Where(x => !x.IsSystem).ToList();
					products = products.Where(x => x.IsExactInstanceOf(typeof(PrintProduct))).ToList();

					var defaultProduct = products.FirstOrDefault(x => string.Equals(x.Name, item.Name, StringComparison.OrdinalIgnoreCase)) ??
															 products.FirstOrDefault();

					return defaultProduct;
				}
			}

			return null;
		}

		
	}
}
