using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

using System.Windows.Forms;

using Org.Mentalis.Files;

using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for LabHelper.
	/// </summary>
	public class LabHelper
	{
		private LabHelper()
		{
		}

		/// <summary>
		/// Purge order list and gets rid of the selected order items.
		/// </summary>
		/// <param name="iniFilePath">Ini file path.</param>
		/// <param name="orders">Order names to be gotten rid of.</param>
		public static void PurgeOrderList(string iniFilePath, ArrayList orders)
		{
			// In spite of its summary, this method keeps only the sections named in orders,
			// together with their lines, and drops every other section. Any lines before the first
			// section are dropped too. A header is assumed to be a bare "[name]" with no trailing
			// characters.
			if(File.Exists(iniFilePath))
			{
				StringCollection cache = new StringCollection();
				using(StreamReader sr = new StreamReader(iniFilePath))
				{
					string line = null;
					bool lastPurged = false;
					do
					{
						line = sr.ReadLine();
						if(line != null)
						{
							if(line.StartsWith("["))
							{
								string order = line.Substring(1, line.Length - 2);
								lastPurged = orders.Contains(order);
							}
							if(lastPurged) cache.Add(line);
						}
					} while(line != null);
				}

				using(StreamWriter sw = new StreamWriter(iniFilePath, false))
				{
					foreach(string line in cache) sw.WriteLine(line);
				}
			}
		}

		#region Purge order methods

		/// <summary>
		/// The lock serialises only callers inside this process; RTP.ini itself is not locked
		/// against other processes.
		/// </summary>
		private static object getNewRTPOrderNumberSyncObject = new object();
		/// <summary>
		/// Gets a new RTP Order number.
		/// </summary>
		/// <param name="startOrderNumber">Start order counter.</param>
		/// <returns>New RTP Order number.</returns>
		public static string GetNewRTPOrderNumber(int startOrderNumber)
		{
			lock(getNewRTPOrderNumberSyncObject)
			{
				string iniPath = CommonHelper.CombinePaths(Application.StartupPath, "Data", "RTP.ini");
				IniReader ini = new IniReader(iniPath);
				// The stored counter runs 1..99999 and then wraps to 0. The start offset is added
				// afterwards and the sum is reduced modulo 99999. Example: last 99999 gives 0;
				// with start 5 the result is "00005". Start 100 with counter 99950 gives 50
				// ("00050").
				int lastOrderNumber = ini.ReadInteger("RTP", "LastOrderNumber", 0);
				int newOrderNumber = lastOrderNumber + 1;
				if(newOrderNumber > 99999) newOrderNumber = 0;
				ini.Write("RTP", "LastOrderNumber", newOrderNumber);
				newOrderNumber += startOrderNumber;
				newOrderNumber = newOrderNumber % 99999;

				return Convert.ToString(newOrderNumber).PadLeft(5, '0');
			}
		}

		/// <summary>
		/// Updates a node of xml file with new order number.
		/// </summary>
		/// <param name="path">Xml file path.</param>
		/// <param name="xpath">Xml path to be updated.</param>
		/// <param name="newNumber">New order number.</param>
		private static void UpdateOrderNumber(string path, string xpath, string newNumber)
		{
			// A missing file or node is skipped without error. The document is re-saved even when
			// no node matched.
			if(File.Exists(path))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				XmlNode node = doc.SelectSingleNode(xpath);
				if(node != null)
					node.InnerText = newNumber;
				doc.Save(path);
			}
		}

		/// <summary>
		/// Updates a job file.
		/// </summary>
		/// <param name="restoredOrderPath">Restored order path.</param>
		/// <param name="ini">Ini.</param>
		/// <param name="jobFilePath">Job file path.</param>
		private static void UpdateJobFile(string restoredOrderPath, IniReader ini, string jobFilePath)
		{
			// update Job file
			IniReader jobIni = new IniReader(jobFilePath);
			int envelope = jobIni.ReadInteger("General", "Envelope", 0);
			if(envelope != 0)
			{
				// Adds 100000 to the envelope and replaces "_<old>" with "_<new>" in both the job
				// file name and the order folder name. Example: envelope 123 becomes 100123, so
				// "Order_123" becomes "Order_100123".
				int newEnvelope = envelope + 100000;
				jobIni.Write("General", "Envelope", newEnvelope);
				jobIni.Write("General", "WEBENVELOPE", newEnvelope);
                
				string directoryName = new DirectoryInfo(restoredOrderPath).Name;
				string newDirectoryName = directoryName.Replace("_" + envelope.ToString(), "_" + newEnvelope.ToString());

				// move job file
				string newJobFilePath = Path.Combine(Path.GetDirectoryName(jobFilePath), Path.GetFileName(jobFilePath).Replace("_" + envelope.ToString(), "_" + newEnvelope.ToString()));
				File.Move(jobFilePath, newJobFilePath);
				// move directory
				Directory.Move(restoredOrderPath, Path.Combine(Path.GetDirectoryName(restoredOrderPath), newDirectoryName));
                
				// save ini data
				ini.Write(directoryName, "OrderNumber", newEnvelope);
				CommonHelper.RenameIniSection(ini.Filename, directoryName, newDirectoryName);
			}
		}

		/// <summary>
		/// Gives a restored order a fresh OrderId. If a number pattern is configured, it also
		/// assigns a new order number, writes it into the XML files, renames the folder with an "x"
		/// suffix and renames its INI section to match.
		/// </summary>
		public static void UpdateRestoredOrder(string restoredOrderPath, IniReader ini)
		{
			if(Directory.Exists(restoredOrderPath))
			{
				// new order id
				string directoryName = new DirectoryInfo(restoredOrderPath).Name;
				ini.Write(directoryName, "OrderId", Convert.ToString(Guid.NewGuid()));

				string orderFile = Path.Combine(restoredOrderPath, "order.xml");
				string gadgetFile = Path.Combine(restoredOrderPath, "gadget.xml");
				string gadgetOrderFile = Path.Combine(restoredOrderPath, "gadgetorder.xml");
				string jobFile = Path.Combine(restoredOrderPath, Path.GetFileNameWithoutExtension(restoredOrderPath) + ".job");

				bool updateOrder = File.Exists(orderFile);
				bool updateGadgetOrder = File.Exists(gadgetFile) && File.Exists(gadgetOrderFile);

				if(updateOrder || updateGadgetOrder)
				{
					// create a new order number
					string orderNumberPattern = ini.ReadString(directoryName, "RTPOrderNumberPattern", string.Empty);
					int startOrderNumber = ini.ReadInteger(directoryName, "RTPStartOrderNumber", 0);
					// With no pattern configured, the order keeps its number and folder. The
					// job-file branch below is not tried in that case either.
					if(CommonHelper.IsValidString(orderNumberPattern))
					{
						// The pattern must contain a {0} placeholder, which receives the
						// five-digit RTP number.
						string newOrderNumber = string.Format(
							orderNumberPattern,
							GetNewRTPOrderNumber(startOrderNumber));

						string newDirectoryPath = CommonHelper.AppendSuffixToFileName(restoredOrderPath, "x");
						string newDirectoryName = new DirectoryInfo(newDirectoryPath).Name;

						// update ini data
						ini.Write(directoryName, "OrderNumber", newOrderNumber);

						// update order data
						if(updateOrder)
						{
							UpdateOrderNumber(orderFile, "/order/order_info/order_number", newOrderNumber);
						}
						else if(updateGadgetOrder)
						{
							UpdateOrderNumber(gadgetFile, "/gadget/order_info/number", newOrderNumber);
							UpdateOrderNumber(gadgetOrderFile, "/order/order_info/order_number", newOrderNumber);
						}

						// save new ini section for order
						CommonHelper.RenameIniSection(ini.Filename, directoryName, newDirectoryName);

						// The folder is moved last, after all files inside it have been updated
						// through the old path.
						Directory.Move(restoredOrderPath, newDirectoryPath);
						return;
					}
				}
				// optionally: update lab software from version 1.6.6 and lower.
				else if(File.Exists(jobFile))
				{
					UpdateJobFile(restoredOrderPath, ini, jobFile);
				}
			}
		}
		#endregion

		/// <summary>
		/// Return true if there is any recordable CD or DVD media in the burner writer.
		/// </summary>
		/// <returns>True if there is data no record in burner writter.</returns>
		public static bool BurnerHasData()
		{
			ArrayList drives = DriveHelper.GetDrivesByType(ValnoRa.Common.DriveType.CompactDisc);
			foreach(string drive in drives)
			{
				// A drive root answers Directory.Exists only when media is inserted, so any loaded
				// disc counts here.
				if(Directory.Exists(drive)) return true;
			}
			return false;
		}

		/// <summary>
		/// Returns a list of orders.
		/// </summary>
		/// <param name="srcPath">Src path to get the orders.</param>
		/// <param name="onlyCompressed">Only compressed orders?</param>
		/// <param name="delay">Delay in minutes since last modification of the entire order.</param>
		/// <returns>A list of order info class.</returns>
		public static ArrayList GetOrders(string srcPath, bool onlyCompressed, int delay)
		{
			ArrayList orders = new ArrayList();
			if(Directory.Exists(srcPath))
			{
				string iniPath = Path.Combine(srcPath, "Orders.ini");
				IniReader ini = new IniReader(iniPath);
				string[] paths = Directory.GetDirectories(srcPath);
				foreach(string path in paths)
				{
					OrderInfo orderInfo = new OrderInfo(path, ini);
					// The OrderInfo is built before this check, so INI values are read even for
					// temporary download folders that are then skipped.
					if(new DirectoryInfo(path).Extension == ".TMP") continue;
					if(orderInfo.Confirmed)
					{
						bool include = true;
						if(onlyCompressed)
						{
							include = orderInfo.Compressed;
						}
						if(include)
						{
							if(delay > 0)
							{
								// ProcessedOn falls back to DateTime.MinValue when it cannot be
								// parsed. Such orders always pass the delay check. Elapsed minutes
								// are rounded, so 4.6 minutes counts as 5.
								TimeSpan elapsed = DateTime.Now - orderInfo.ProcessedOn;
								if(Convert.ToInt32(elapsed.TotalMinutes) < delay)
								{
									continue;
								}
							}
							orders.Add(orderInfo);
						}
					}
				}
			}
			return orders;
		}

		/// <summary>
		/// Returns a list of orders.
		/// </summary>
		/// <param name="srcPath">Src path to get all orders.</param>
		/// <returns>A list of order info class.</returns>
		public static ArrayList GetAllOrders(string srcPath)
		{
			return GetOrders(srcPath, false, 0);
		}

		/// <summary>
		/// Set transfer mode to the order specified.
		/// </summary>
		/// <param name="orderPath">Order path.</param>
		/// <param name="transferredMode">Transfered mode.</param>
		public static void SetTransferredMode(string orderPath, int transferredMode)
		{
			if(Directory.Exists(orderPath))
			{
				string[] jobFiles = Directory.GetFiles(orderPath, "*.job");
				// Only written when exactly one .job file exists; no file or several files are
				// ignored.
				if(jobFiles != null && jobFiles.Length == 1)
				{
					string jobFile = jobFiles[0];
					IniReader ini = new IniReader(jobFile);
					ini.Write("General", "OnLineReg", transferredMode);
				}
			}
		}

		#region Transferred orders

		private static string GetTransferredOrdersFilePath()
		{
			return ValnoRa.Common.CommonHelper.CombinePaths(Application.StartupPath, "Data", "TransferredOrders.txt");
		}

		/// <summary>
		/// Appends the OrderId to a shared text file. Orders without an id are not recorded, and
		/// duplicates are not checked.
		/// </summary>
		public static void SetOrderTransferred(OrderInfo orderInfo)
		{
			if(CommonHelper.IsValidString(orderInfo.OrderId))
			{
				string path = GetTransferredOrdersFilePath();
				using(StreamWriter sw = new StreamWriter(path, true))
				{
					sw.WriteLine(orderInfo.OrderId);
				}
			}
		}

		public static bool IsOrderTransferred(OrderInfo orderInfo)
		{
			if(CommonHelper.IsValidString(orderInfo.OrderId))
			{
				string path = GetTransferredOrdersFilePath();
				if(File.Exists(path))
				{
					using(StreamReader reader = new StreamReader(path))
					{
						while(true)
						{
							string order = reader.ReadLine();

							if(order != null)
							{
								// The lookup is a case-insensitive linear scan over the whole
								// file.
								if(string.Compare(order, orderInfo.OrderId, true) != 0) continue;
								return true;
							}

							break;
						}
					}
				}
			}
			return false;
		}

		#endregion
	}
}
