// Example host of the order libraries: opens a SQLite database through the XPO replacement,
// imports an order folder (NAME.COM with Order.xml) into Order and exports it with one output
// profile plug-in, found in ValnoRa.DiLand.OutputProfiles by its OutputProfileAttribute.
// Usage: OrderExport.exe DATABASE ORDER_FOLDER OUTPUT_FOLDER [PROFILE_NAME (default Folder)]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;
using ValnoRa.DiLand.OutputProfiles;
using OrderInfo = ValnoRa.DiLand.Domain.OrderInfo;
using OutputProfile = ValnoRa.DiLand.Domain.OutputProfile;

namespace OrderExport
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("Usage: OrderExport.exe DATABASE ORDER_FOLDER OUTPUT_FOLDER [PROFILE_NAME]");
				return 2;
			}
			string profileName = args.Length > 3 ? args[3] : "Folder";

			XpoDefault.DataLayer = XpoDefault.GetDataLayer(SQLiteConnectionProvider.GetConnectionString(args[0]), AutoCreateOption.DatabaseAndSchema);
			SystemDB.UpdateSchema();
			Settings.Current.OrderFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "Orders");
			Settings.Current.Save();

			OutputProfile profile = GetOutputProfile(profileName, Path.GetFullPath(args[2]));
			OrderInfo orderInfo = (OrderInfo)ValnoRa.Common.SerializationHelper.DeserializeFromXmlFile(typeof(OrderInfo), Path.Combine(args[1], "Order.xml"));
			foreach (OrderLineInfo line in orderInfo.OrderLines)
			{
				if (Product.FindProductByCodeOrAlias(line.Product) == null)
				{
					Product product = Product.CreateProductByProfile(profile, new ProfileProductInfo(line.Product, 300, 300, 102, 152));
					product.Code = line.Product;
					product.Save();
				}
			}

			GetOrdersResult result = new GetOrdersResult();
			Order.LoadFromFolder(args[1], LoadFromFolderPostOperation.SetAsImported, result);
			foreach (Order order in result.ImportedOrders)
			{
				order.Process(OrderProcessType.Sync, null);
				Console.WriteLine("Order {0} ({1} lines): {2}", order.OrderNumber, order.OrderLines.Count, order.Status);
			}
			foreach (string file in Directory.GetFiles(args[2], "*", SearchOption.AllDirectories))
			{
				Console.WriteLine(file);
			}
			return result.ImportedOrders.Count > 0 ? 0 : 1;
		}

		/// <summary>
		/// The stored profile of that name, else one made from the plug-in whose descriptor has that
		/// name, writing to the output folder.
		/// </summary>
		private static OutputProfile GetOutputProfile(string name, string outputFolder)
		{
			foreach (OutputProfile stored in OutputProfile.GetOutputProfiles())
			{
				if (stored.Name == name)
					return stored;
			}
			OutputProfileDescriptor descriptor = Assembly.Load("ValnoRa.DiLand.OutputProfiles").GetTypes()
				.Select(t => t.GetCustomAttribute<OutputProfileAttribute>())
				.Where(a => a != null)
				.Select(a => (OutputProfileDescriptor)Activator.CreateInstance(a.OutputProfileDescriptorType))
				.First(d => d.Name == name);
			OutputProfileType type = Session.DefaultSession.GetObjectByKey<OutputProfileType>(descriptor.UniqueId) ?? new OutputProfileType(descriptor);
			OutputProfile profile = new OutputProfile();
			profile.Name = name;
			profile.OutputProfileType = type;
			profile.CustomProperties["Folder"] = outputFolder;
			profile.Save();
			return profile;
		}
	}
}
