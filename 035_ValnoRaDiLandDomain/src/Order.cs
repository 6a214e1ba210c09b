/*
 * Models an order as an XPO persistent object with two roles: an acquisition order with no
 * ParentOrder, and the working orders split off from it, one per output profile group. Static
 * members hand out order numbers and codes through Settings.Current, with the last number mirrored
 * in the registry. They also query orders by status and by this machine's host name, purge old
 * orders and folders, and import orders from folders that hold an Order.xml. Instance members
 * price the order; every save recalculates TotalPrice and assigns a missing number. Processing
 * splits the acquisition order first (ProcessAcquisitionOrder), then sends each working order
 * through an output profile adapter or exports it to a folder. Finally it can append a
 * tab-separated line to the lab orders file. State is shared through Settings.Current, the default
 * XPO session, per-order folders named by Oid under Settings.Current.OrderFolder, and two static
 * locks for folder import and lab export.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Net;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Collections;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using Microsoft.Win32;
using ValnoRa.Common;
using ValnoRa.Extensions.Atalasoft.DotImage;
using ValnoRa.DiLand.OutputProfiles;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Domain
{
	/// <summary>
	/// Every piece of order state lives here. A line belongs to its acquisition order through
	/// AcquisitionOrderLines and, after splitting, also to one working order through
	/// WorkingOrderLines.
	/// </summary>
	public class Order : ComplexObject
	{
		/// <summary>
		/// Key under HKEY_LOCAL_MACHINE that mirrors the last issued order number and the flag
		/// asking for it to be restored. CreateSubKey creates the key if absent, so every registry
		/// helper needs write access to that hive.
		/// </summary>
		private const string RegistryKeyName = @"SOFTWARE\Fit Engineering\DiLand";
		private const string OrderNumberValueName = "OrderNumber";
		private const string ResumeOrderNumberValueName = "ResumeOrderNumber";
		/// <summary>
		/// Marks an order that has not been numbered yet; NeedOrderNumber tests for it.
		/// CalcDonePrints also compares DonePrints against this same -1.
		/// </summary>
		private const int UNKNOWN_ORDER_NUMBER = -1;

		/// <summary>
		/// Serializes LoadFromFolder across threads, so two callers cannot import the same
		/// candidate folder at once.
		/// </summary>
		private static object LoadFromFolderLockObject = new Object();
		/// <summary>
		/// Serializes appends to the lab orders file and the flush to the shared folder.
		/// ExportOrderToFotoLab holds it while calling FlushFotoLabOrdersToSharedFolder, which
		/// locks it again; Monitor locks are re-entrant, so this does not block.
		/// </summary>
		private static object ExportToFotoLabLockObject = new Object();
		private const string ProcessedOrdersFileName = "ProcessedOrders.xml";
		private int orderCode = 0;
		/// <summary>
		/// Per-instance guard taken by GetOrderLines, InsertPage, RemovePage and
		/// AcceptPagePositions while they enumerate or renumber OrderLines.
		/// </summary>
		private object orderLinesLockObject = new object();

		#region Registry

		/// <summary>
		/// Opens the key for writing and creates it when missing. Each caller disposes the returned
		/// key with a using block.
		/// </summary>
		private static RegistryKey RegistryGetKey()
		{
			return Registry.LocalMachine.CreateSubKey(RegistryKeyName);
		}

		private static void RegistrySaveOrderNumber(int orderNumber)
		{
			using(RegistryKey key = RegistryGetKey())
			{
				// An int passed to SetValue is stored as a DWORD value.
				key.SetValue(OrderNumberValueName, orderNumber);
			}
		}

		private static bool RegistryNeedResumeOrderNumber()
		{
			using(RegistryKey key = RegistryGetKey())
			{
				// A missing value reads as false, so no resume happens until
				// RegistrySetResumeOrderNumber(true) has been called.
				return Convert.ToBoolean(key.GetValue(ResumeOrderNumberValueName, false));
			}
		}

		/// <summary>
		/// Raising this flag makes the next ResumeOrderNumberIfNeed compare Settings with the
		/// registry copy of the last order number.
		/// </summary>
		public static void RegistrySetResumeOrderNumber(bool value)
		{
			using(RegistryKey key = RegistryGetKey())
			{
				key.SetValue(ResumeOrderNumberValueName, value);
			}
		}

		private static int RegistryGetOrderNumber()
		{
			using(RegistryKey key = RegistryGetKey())
			{
				// Reading the number clears the flag, so a flag that was set once causes one
				// reconciliation only.
				RegistrySetResumeOrderNumber(false);
				// A missing value is null, and Convert.ToInt32(null) gives 0. An empty registry
				// therefore never moves Settings forward.
				return Convert.ToInt32(key.GetValue(OrderNumberValueName));
			}
		}

		#endregion

		#region OrderNumber

		/// <summary>
		/// Returns the next multiple of 10 strictly above the last number. For 1234: 1234+10=1244,
		/// then 1245…1250 gives 1250. For 1240 the result is 1250. For -25: -15, Abs gives 15,
		/// which rounds up to 20. The units digit stays free for working-order numbers, which
		/// ProcessAcquisitionOrder builds as base plus an offset.
		/// </summary>
		private static int FindNextOrderNumber(int lastOrderNumber)
		{
			int result = lastOrderNumber + 10;
			result = Math.Abs(result);
			while ((result % 10) > 0)
			{
				result++;
			}
			return result;
		}

		/// <summary>
		/// Only acts when the resume flag is set. Settings is reloaded first, so the comparison
		/// uses stored values. The larger of the two numbers wins: settings 1200 and registry 1250
		/// make Settings 1250, and the next number issued is 1260. A registry value that is lower
		/// or equal leaves Settings alone.
		/// </summary>
		public static void ResumeOrderNumberIfNeed()
		{
			if(RegistryNeedResumeOrderNumber())
			{
				Settings settings = Settings.Current;

				settings.Reload();
				int settingsOrderNumber = settings.LastOrderNumber;
				int regOrderNumber = RegistryGetOrderNumber();
				if(regOrderNumber > settingsOrderNumber)
				{
					settings.LastOrderNumber = regOrderNumber;
					settings.Save();
				}
			}
		}

		/// <summary>
		/// Get NewOrderNumber
		/// </summary>
		/// <returns>Increment LastOrderNumber</returns>
		public static int GetCandidateNewOrderNumber()
		{
			// Reload picks up numbers saved by other processes. Nothing is locked or saved, so a
			// later GetNewOrderNumber can return a different value than this preview.
			Settings.Current.Reload();
			return FindNextOrderNumber(Settings.Current.LastOrderNumber);
		}
		
		
		public static int GetNewOrderNumber()
		{
			// The type lock serializes numbering inside this process. The registry is written
			// before Settings, so if the Settings save throws, the issued number is already in the
			// registry for ResumeOrderNumberIfNeed to restore.
			lock(typeof(Order))
			{
				Settings settings = Settings.Current;

				settings.Reload();
				int result = FindNextOrderNumber(settings.LastOrderNumber);
				RegistrySaveOrderNumber(result);
				settings.LastOrderNumber = result;
				settings.Save();
				return settings.LastOrderNumber;
			}
		}

		#endregion

		#region OrderCode

		/// <summary>
		/// Get NewOrderCode
		/// </summary>
		/// <returns>Increment OrderCodeCounter</returns>
		public static int GetNewOrderCode()
		{
			// Takes the same type lock as numbering. The counter is reloaded, incremented, saved
			// and returned, so with a stored 0 the first call returns 1. AfterConstruction calls
			// this, so every newly constructed Order uses up one code.
			lock(typeof(Order))
			{
				Settings settings = Settings.Current;

				settings.Reload();
				settings.OrderCodeCounter += 1;
				settings.Save();
				return settings.OrderCodeCounter;
			}
		}

		#endregion

		#region GetByStatus

		/// <summary>
		/// Acquisition orders are those whose ParentOrder is null, returned in no particular order.
		/// Explode clears ParentOrder on the orders it splits off, so those orders also appear
		/// here.
		/// </summary>
		public static XPCollection GetAcquisitionOrders()
		{
			CriteriaOperator criteria = new NullOperator("ParentOrder");
			return new XPCollection(typeof(Order), criteria, new SortProperty[0]);
		}

		/// <summary>
		/// Removes dated order folders from the history and local export folders. Neither branch
		/// runs when its folder does not exist.
		/// </summary>
		private static void PurgeExportedOrders(int noOfDays)
		{
			// History folders shall be removed as plain folders (they don't contain an order masterfolder)
			string ordersHistoryFolder = Settings.Current.OrdersHistoryFolder;
			if(Directory.Exists(ordersHistoryFolder))
			{
				// Each subfolder of the history folder is treated as a parent whose dated child
				// folders are pruned by age.
				foreach(string orderFolder in Directory.GetDirectories(ordersHistoryFolder))
				{
					DeleteOrderFolderByNoOfDays(orderFolder, noOfDays);
				}
			}

			// Local folders shall be removed only once an order master folder contains a valid IMPORTED file
			string ordersLocalFolder = Settings.Current.OrdersLocalFolder;
			if(Directory.Exists(ordersLocalFolder))
			{
				foreach(string orderFolder in Directory.GetDirectories(ordersLocalFolder))
				{
					// A local folder marked as imported is deleted whatever its age.
					if(DomainHelper.IsOrderImported(orderFolder))
						CommonHelper.ForceDeleteDirectory(orderFolder);
				}
				// the same checks are performed in the called method
				DeleteOrderFolderByNoOfDays(ordersLocalFolder, noOfDays);
			}
		}

		/// <summary>
		/// Expects child folder names that start with yyyy_MM_dd, the prefix
		/// GetExportableFolderName writes. A noOfDays of zero or less disables deletion. A child
		/// folder is removed once its date is more than noOfDays days before now; with 30 days, a
		/// folder dated 31 days ago goes and one dated 30 days ago stays.
		/// </summary>
		private static void DeleteOrderFolderByNoOfDays(string orderFolder, int noOfDays)
		{
			if(Directory.Exists(orderFolder) && noOfDays > 0)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(orderFolder);

				foreach(DirectoryInfo orderDirInfo in directoryInfo.GetDirectories())
				{
					if(orderDirInfo.Name.Length >= 10)
					{
					string checkOrderDate = orderDirInfo.Name.Substring(0, 10);
					
					string[] checkOrderDateSplitted = checkOrderDate.Split("_".ToCharArray());
						// Names whose first ten characters do not split on underscores into
						// exactly three parts are skipped. A non-numeric part makes
						// Convert.ToInt32 throw, and an impossible date makes the DateTime
						// constructor throw. Nothing here catches either exception.
						if(checkOrderDateSplitted.Length == 3)
						{
							int year = Convert.ToInt32(checkOrderDateSplitted[0]);
							int month = Convert.ToInt32(checkOrderDateSplitted[1]);
							int day = Convert.ToInt32(checkOrderDateSplitted[2]);

							DateTime orderDate = new DateTime(year, month, day);
							TimeSpan dayDif = DateTime.Now - orderDate;

							// The folder date has no time of day, so the age counts from midnight
							// of that date. TotalDays is fractional and the comparison is strict.
							if(dayDif.TotalDays > noOfDays)
							{
								CommonHelper.ForceDeleteDirectory(orderDirInfo.FullName);
							}
						}
					}
				}
			}
		}

		public static XPCollection GetPendingOrders()
		{
			// Pending orders are top-level, Completed orders of type Prints or Composition, in
			// ascending number order.
			CriteriaOperator criteria1 = new BinaryOperator("OrderType", ValnoRa.DiLand.Domain.OrderType.Prints);
			CriteriaOperator criteria2 = new BinaryOperator("OrderType", ValnoRa.DiLand.Domain.OrderType.Composition);
			CriteriaOperator criteria3 = new GroupOperator(GroupOperatorType.Or, criteria1, criteria2);
			CriteriaOperator criteria4 = new BinaryOperator("Status", OrderStatus.Completed);
			CriteriaOperator criteria5 = new NullOperator("ParentOrder");
			CriteriaOperator criteria = new GroupOperator(GroupOperatorType.And, criteria4, criteria3, criteria5);
			return new XPCollection(typeof(Order), criteria, new SortProperty("OrderNumber", SortingDirection.Ascending));
		}

		/// <summary>
		/// Filters in memory. Every acquisition order is loaded and tested with HasError.
		/// </summary>
		public static ArrayList GetErrors()
		{
			ArrayList orders = new ArrayList();
			foreach(Order order in GetAcquisitionOrders())
			{
				if(order.HasError)
				{
					orders.Add(order);
				}
			}
			return orders;
		}

		public static void PurgeOrders(int noOfDays)
		{
			// Default purge deletes rather than archives, and covers Processed, Delivered and
			// Archived orders.
			PurgeOrders(noOfDays, false, true, true, true);
		}

		public static void CancelPendingBurnOrders()
			{
			// Cancels top-level burn and video orders still in Completed state. Each ChangeStatus
			// saves its order on its own.
			XPCollection orders = GetAcquisitionOrders();

			foreach(Order order in orders)
			{
				if(order.Status == OrderStatus.Completed)
				{
					if(order.OrderType == OrderType.Burn || order.OrderType == OrderType.Video)
					{
						order.ChangeStatus(OrderStatus.Canceled);
					}
				}
			}
		}

		/// <summary>
		/// Works in two passes. It first collects orders to archive or delete, then acts on them,
		/// so the XPCollection is not changed while it is enumerated. Canceled orders without an
		/// error are always deleted, regardless of age or flags. Other orders qualify only when
		/// their status flag is set and IsOlderThan(noOfDays) holds. Errors on one order are
		/// swallowed, so the rest still go. Afterwards, order folders with no matching Order are
		/// removed and the export folders are pruned.
		/// </summary>
		public static void PurgeOrders(int noOfDays, bool archive, bool incProcessed, bool incDelivered, bool incArchived)
		{
			XPCollection purgedOrders = GetAcquisitionOrders();
			ArrayList ordersToDelete = new ArrayList();
			ArrayList ordersToArchive = new ArrayList();

			foreach(Order order in purgedOrders)
			{
				// A Canceled order that reports HasError falls to the switch, which has no
				// Canceled case, so it is never purged.
				if((order.Status == OrderStatus.Canceled) && (!order.HasError))
				{
					ordersToDelete.Add(order);
				}
				else
				{
					bool toPurge = false;
					switch(order.Status)
					{
						case OrderStatus.Delivered:
							toPurge = incDelivered;
							break;
						case OrderStatus.Archived:
							toPurge = incArchived;
							break;
						case OrderStatus.Processed:
							toPurge = incProcessed;
							break;
					}

					if(toPurge)
					{
						if(order.IsOlderThan(noOfDays))
						{
							// With archive set, matching orders are archived, which deletes their
							// folders but keeps their records. Otherwise they are deleted
							// outright.
							if(archive)
							{
								ordersToArchive.Add(order);
							}
							else
							{
								ordersToDelete.Add(order);
							}
						}
					}
				}
			}
			foreach(Order order in ordersToArchive)
			{
				try
				{
					order.Archive();
				}
				catch
				{
				}
			}
			foreach(Order order in ordersToDelete)
			{
				try
				{
					// The folder is removed before the persistent object. If folder removal
					// throws, the catch skips Delete and the record stays.
					order.DeleteFolder();
					order.Delete();
				}
				catch
				{
				}
			}
			// Remove folders not referenced by orders
            foreach(string orderFolder in Directory.GetDirectories(Settings.Current.OrderFolder))
            {
                try
                {
                    DirectoryInfo dirOrderFolder = new DirectoryInfo(orderFolder);
                    string orderFolderName = dirOrderFolder.Name;
                    // A folder name that is not a GUID makes the Guid constructor throw. The empty
                    // catch then keeps that folder. Only GUID-named folders with no matching Order
                    // are deleted.
                    Order assocOrder = Session.DefaultSession.GetObjectByKey(typeof(Order), new Guid(orderFolderName)) as Order;
                    if(assocOrder == null)
                    {
                        CommonHelper.ForceDeleteDirectory(orderFolder);
                    }
                }
                catch
                {
                }
            }

			// Runs outside any try block, so an exception from date parsing in the export folders
			// reaches the caller.
			PurgeExportedOrders(noOfDays);
		}

		#endregion

		#region WorkingOrders

		public static XPCollection GetWorkingOrders()
		{
			// The constant's text equals the OrderNumber property name, so it also works as the
			// sort property here.
			CriteriaOperator criteria = GetWorkingOrderBaseCriteria();
			return new XPCollection(typeof(Order), criteria, new SortProperty(OrderNumberValueName, SortingDirection.Ascending));
		}

		public static bool ExistsQueuedWorkingOrders()
		{
			// Runs the full queued-order query and only looks at the count.
			ICollection orders = GetQueuedWorkingOrders();

			return orders.Count > 0;
		}

		public static XPCollection GetWorkingOrdersByStatus(OrderStatus status)
		{
			// Matches every order with this status and this machine's host name, top-level or not.
			// ProcessAcquisitionOrder stamps working orders with Dns.GetHostName().
			CriteriaOperator statusCriteria = new BinaryOperator("Status", status);
			CriteriaOperator computerNameCriteria = new BinaryOperator("ComputerName", Dns.GetHostName());
			// A GroupOperator built from operands alone combines them with And.
			CriteriaOperator mainCriteria = new GroupOperator(statusCriteria, computerNameCriteria);

			return new XPCollection(typeof(Order), mainCriteria, new SortProperty(OrderNumberValueName, SortingDirection.Ascending));
		}

		public static ICollection GetQueuedWorkingOrders()
		{
			return GetWorkingOrdersByStatus(OrderStatus.Queued);
		}

		public static void EnqueueProcessingWorkingOrders()
		{
			// Turns this machine's Processing orders back into Queued so they can be picked up
			// again. DoProcessWorkingOrder can leave an order in Processing when it stops early.
			foreach(Order order in GetWorkingOrdersByStatus(OrderStatus.Processing))
			{
				order.ChangeStatus(OrderStatus.Queued);
			}
		}

		public static void CancelPendingWorkingOrders()
		{
			// Cancels both Processing and Queued orders on this machine; each status change is
			// saved separately.
			foreach(Order order in GetWorkingOrdersByStatus(OrderStatus.Processing))
			{
				order.ChangeStatus(OrderStatus.Canceled);
			}
			foreach(Order order in GetWorkingOrdersByStatus(OrderStatus.Queued))
			{
				order.ChangeStatus(OrderStatus.Canceled);
			}
		}

		public static void CancelErrorWorkingOrders()
		{
			foreach(Order order in GetWorkingOrdersByStatus(OrderStatus.Error))
			{
				// Notes are cleared first, so ChangeStatus persists the blank notes in the same
				// save.
				order.Notes = string.Empty;
				order.ChangeStatus(OrderStatus.Canceled);
			}
		}

		public static CriteriaOperator GetWorkingOrderBaseCriteria()
		{
			// An order counts as working when it is in one of four active states and belongs to
			// this host name.
			CriteriaOperator criteria1 = new BinaryOperator("Status", OrderStatus.Processing);
			CriteriaOperator criteria2 = new BinaryOperator("Status", OrderStatus.Queued);
			CriteriaOperator criteria3 = new BinaryOperator("Status", OrderStatus.Paused);
			CriteriaOperator criteria4 = new BinaryOperator("Status", OrderStatus.Error);
			GroupOperator criteria5 = new GroupOperator(GroupOperatorType.Or, criteria1, criteria2, criteria3, criteria4);
			CriteriaOperator criteria6 = new BinaryOperator("ComputerName", Dns.GetHostName());
			return new GroupOperator(criteria5, criteria6);
		}

		#endregion

		#region OrderNumber

		public static Order FindByOrderNumber(int orderNumber)
		{
			// Only top-level orders are searched, so working orders that share a number with their
			// parent's range are not returned.
			CriteriaOperator criteria1 = new NullOperator("ParentOrder");
			CriteriaOperator criteria2 = new BinaryOperator(OrderNumberValueName, orderNumber);
			GroupOperator criteria = new GroupOperator(criteria1, criteria2);
			return Session.DefaultSession.FindObject(typeof(Order), criteria) as Order;
		}

		public static void DeleteOrderFromFotoLab(int orderNumber)
		{
			Order order = FindByOrderNumber(orderNumber);
			// Only Completed orders are deleted. A missing number or any other status is ignored
			// without error.
			if(order != null && order.Status == OrderStatus.Completed)
			{
				order.Delete();
			}
		}

		#endregion

		#region FotoLab

		public static string PurgeOrderName(string name)
		{
            // Used by the OrderName and PhoneNumber setters. The name goes through
            // CommonHelper.PurgeString with a space and these four characters, then loses leading
            // and trailing whitespace.
            char[] charsToCheck = new char[]{' ', '-', '.', '@'};
            
            name = CommonHelper.PurgeString(name, ' ', charsToCheck);
            
			name = name.Trim();
			
			return name;
		}

		/// <summary>
		/// Moves the local lab orders file into the shared Ordini.txt by appending it. The shared
		/// file is first renamed to Ordini.tmp, the local content is appended to that temp file,
		/// the local file is deleted, and the temp file is renamed back. Nothing happens unless the
		/// lab feature is on and the local file exists.
		/// </summary>
		public static void FlushFotoLabOrdersToSharedFolder()
		{
			lock(ExportToFotoLabLockObject)
			{
				if(Settings.Current.FotoLabEnabled)
				{
					string orderPath = Settings.Current.FotoLabOrdersPath;
					if(File.Exists(orderPath))
					{
						string dilandOrdersPath = DomainHelper.GetSharedFile(@"Ordini.txt");
						string dilandTempPath = DomainHelper.GetSharedFile(@"Ordini.tmp");

						// An existing Ordini.tmp means another flush is under way or stopped
						// halfway. Skipping leaves the local file in place for a later call.
						if(!File.Exists(dilandTempPath))
						{
							if(File.Exists(dilandOrdersPath))
							{
								// With no shared file yet, the StreamWriter below creates
								// Ordini.tmp fresh.
								File.Move(dilandOrdersPath, dilandTempPath);
							}
							string content = string.Empty;
							using(StreamReader reader = new StreamReader(orderPath))
							{
								content = reader.ReadToEnd();
							}
							using(StreamWriter writer = new StreamWriter(dilandTempPath, true))
							{
								writer.Write(content);
								writer.Flush();
							}
							// The local file is removed only after its content has been written to
							// the temp file.
							CommonHelper.ForceDeleteFile(orderPath);
							File.Move(dilandTempPath, dilandOrdersPath);
						}
					}
				}
			}
		}

		#endregion



		#region GetTotalFixFeeByProducts

		/// <summary>
		/// Maps each Product key to its quantity, asks the product for the fixed fee at that
		/// quantity and order type, and keeps the sum, minimum and maximum.
		/// Settings.Current.FixFeeType picks which one is returned. With fees 2, 5 and 3: Sum gives
		/// 10, Min gives 2, and any other type gives 5. An empty table returns 0.
		/// </summary>
		public static decimal GetTotalFixFeeByProducts(Hashtable prods, ProductType productType)
		{
			decimal minFixFee = 0;
			decimal maxFixFee = 0;

			decimal totFixFee = 0;
			// Despite the name, this becomes true after the first product. The first fee seeds all
			// three totals.
			bool firstIteration = false;

			foreach(Product product in prods.Keys)
			{
				int quantity = Convert.ToInt32(prods[product]);
				decimal fixFee = product.GetFixFeeByQuantity(quantity, productType);
				if(!firstIteration)
				{
					firstIteration = true;
					minFixFee = fixFee;
					maxFixFee = fixFee;
					totFixFee = fixFee;
				}
				else
				{
					totFixFee += fixFee;
					if(minFixFee > fixFee)
					{
						minFixFee = fixFee;
					}
					if(maxFixFee < fixFee)
					{
						maxFixFee = fixFee;
					}
				}
			}
			// Every fee type other than Sum and Min returns the maximum.
			switch(Settings.Current.FixFeeType)
			{
				case FixFeeType.Sum:
					return totFixFee;
				case FixFeeType.Min:
					return minFixFee;
				default:
					return maxFixFee;
			}
		}

		#endregion

		#region FindOrderByOrigOid

		public static Order FindOrderByOrigOid(Guid origOid)
		{
			// The true argument asks XPO to include objects marked deleted, so an order deleted
			// after import still matches its OrigOid.
			return Session.DefaultSession.FindObject(typeof(Order), new BinaryOperator("OrigOid", origOid), true) as Order;
		}

		#endregion

		#region GetOrdersInternetProcessingStatus

		/// <summary>
		/// Builds a one-table DataSet named OrderData with one row per non-archived top-level
		/// order. Each row holds the order's OrigOid and the code from GetInternetProcessingStatus:
		/// 3 for Delivered, 1 for Deliverable, 0 otherwise.
		/// </summary>
		public static DataSet GetOrdersInternetProcessingStatus()
		{
			DataSet result = new DataSet();
			DataTable table = result.Tables.Add("OrderData");
			table.Columns.Add("IDOrdine", typeof(Guid));
			table.Columns.Add("status", typeof(int));

			foreach(Order order in Order.GetAcquisitionOrders())
			{
				if(order.CanUpdateInternetProcessingStatus())
				{
					DataRow row = table.NewRow();
					row["IDOrdine"] = order.OrigOid;
					row["status"] = order.GetInternetProcessingStatus();
					table.Rows.Add(row);
				}
			}

			return result;
		}

		#endregion



		#region Common Properties

		#region OrderCode

		public int OrderCode
		{
			get { return orderCode; }
			set { orderCode = value; }
		}

		#endregion

		#region ParentOrder

		private Order parentOrder = null;
		/// <summary>
		/// Paired with the WorkingOrders collection through the shared "Order-Order" association
		/// name. Setting a parent makes this order a working order: OrderLines and GetImagesFolder
		/// switch to the working-order behaviour.
		/// </summary>
		[Association("Order-Order")]
		public Order ParentOrder
		{
			get { return parentOrder; }
			set { parentOrder = value; }
		}

		#endregion

		#region Customer

		private Customer customer = null;
		[Association("Customer-Order")]
		public Customer Customer
		{
			get { return customer; }
			set { customer = value; }
		}

		#endregion

		#region Product

		private Product product = null;
		[Association("Product-Order")]
		public Product Product
		{
			get { return product; }
			set { product = value; }
		}

		public string ProductCode
		{
			// Empty when no product is set; ProductInvoiceCode and ProductDescription below follow
			// the same rule.
			get
			{
				if(product == null)
					return string.Empty;
				else
					return product.Code;
			}
		}

		public string ProductInvoiceCode
		{
			get
			{
				if(product == null)
					return string.Empty;
				else
					return product.InvoiceCode;
			}
		}

		public string ProductDescription
		{
			get
			{
				if(product == null)
					return string.Empty;
				else
					return product.Description;
			}
		}

		public int TotalPrints
		{
			// Recomputed on each read. CalcTotalPrints reloads OrderLines every time.
			get { return CalcTotalPrints(); }
		}

		#endregion

		#region Composition

		public string ProductTemplateName
		{
			// Empty when there is no product or the product has no template manager.
			get
			{
				if(product != null)
				{
					TemplateManager templateManager = product.GetTemplateManager();
					if(templateManager != null)
						return templateManager.Template.Name;
				}

				return string.Empty;
			}
		}

		public int CompositionNoOfPages
		{
			get
			{
				// Each order line is one page of a composition.
				if(OrderLines != null)
					return OrderLines.Count;
				else
					return 0;
			}
		}

		#endregion

		#region Shop

		private Shop shop = null;
		[Association("Shop-Order")]
		public Shop Shop
		{
			get { return shop; }
			set { shop = value; }
		}

		#endregion

		#region AcquisitionOrderNumber
		
		public int AcquisitionOrderNumber
		{
			get
			{
				// A working order reports its parent's number. An acquisition order reports its
				// own.
				return IsWorkingOrder() ? parentOrder.OrderNumber : OrderNumber;
			}
		}

		#endregion

		#region OrderNumber

		/// <summary>
		/// Starts at -1, so OnSaving assigns a number on the first save unless one was set before.
		/// </summary>
		private int orderNumber = UNKNOWN_ORDER_NUMBER;
		[Indexed()]
		public int OrderNumber
		{
			get { return orderNumber; }
			set { orderNumber = value; }
		}

		/// <summary>
		/// During splitting this is set from the output profile adapter, or from the plain number
		/// when a line has no profile. UpdateOrdersFile and the sample print header use it.
		/// </summary>
		private string displayedNumber = string.Empty;
		public string DisplayedNumber
		{
			get { return displayedNumber; }
			set { displayedNumber = value; }
		}

		#endregion

		#region Card

		private string card = string.Empty;
		public string Card
		{
			get { return card; }
			set { card = value; }
		}

		#endregion

		#region OrderName

		private string orderName = string.Empty;
		public string OrderName
		{
			get { return orderName; }
			// The setter stores the purged value, so reading back may not return exactly what was
			// assigned.
			set { orderName = PurgeOrderName(value); }
		}

		#endregion

		#region PhoneNumber

		private string phoneNumber = string.Empty;
		public string PhoneNumber
		{
			get { return phoneNumber; }
			// Phone numbers go through the same purge as order names.
			set { phoneNumber = PurgeOrderName(value); }
		}

		#endregion

		#region Email
		
		private string email = string.Empty;
		public string Email
		{
			get { return email; }
			set { email = value; }
		}
		
		#endregion

		#region OrderDate

		/// <summary>
		/// Set when the object is built. Purging by age, export folder names and the lab export
		/// line all read it.
		/// </summary>
		private DateTime orderDate = DateTime.Now;
		public DateTime OrderDate
		{
			get { return orderDate; }
			set { orderDate = value; }
		}

		#endregion

		#region Quantity

		/// <summary>
		/// Copies count used when IgnorePrice holds: Recalc prices this quantity, and
		/// ProcessAcquisitionOrder copies it into every line.
		/// </summary>
		private int quantity = 1;
		public int Quantity
		{
			get { return quantity; }
			set { quantity = value; }
		}

		#endregion

		#region Description

		private string description = String.Empty;
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		#endregion

		#region ApplyAutoCorrection

		private bool applyAutoCorrection = false;
		public bool ApplyAutoCorrection
		{
			get { return applyAutoCorrection; }
			set { applyAutoCorrection = value; }
		}

		#endregion

		#region PrintType

		private PrintType printType = PrintType.Default;
		public PrintType PrintType
		{
			get { return printType; }
			set { printType = value; }
		}

		private OutputProfile outputProfile;

		public OutputProfile OutputProfile
		{
			get { return outputProfile; }
			set { outputProfile = value; }
		}

		public string OutProfName
		{
			get 
			{
				if(this.OutputProfile == null)
					return String.Empty;
				
				return this.OutputProfile.Name;
			}
		}

		#endregion

		#region Status

		/// <summary>
		/// New orders start as Completed.
		/// </summary>
		private OrderStatus status = OrderStatus.Completed;
		public OrderStatus Status
		{
			get { return status; }
			set { status = value; }
		}

		#endregion

		#region DeliveryDate

		/// <summary>
		/// MaxValue means not delivered yet. Deliver sets the real time.
		/// </summary>
		private DateTime deliveryDate = DateTime.MaxValue;
		public DateTime DeliveryDate
		{
			get { return deliveryDate; }
			set { deliveryDate = value; }
		}

		#endregion

		#region FixFee

		private decimal fixFee = 0;
		public decimal FixFee
		{
			get { return fixFee; }
			set { fixFee = value; }
		}

		#endregion

		#region TotalPrice

		private decimal totalPrice = 0;
		public decimal TotalPrice
		{
			get { return totalPrice; }
			set { totalPrice = value; }
		}

		public int TotalPriceInCents
		{
			// Convert.ToInt32 on a decimal rounds to the nearest even integer: 12.345 becomes
			// 1234.5 cents, which gives 1234. Values beyond int range throw OverflowException.
			get { return Convert.ToInt32(TotalPrice * 100); }
		}

		#endregion

		#endregion

		#region Calulated virtual properties

		#region OrderQuantity

		/// <summary>
		/// Orders priced by order quantity (IgnorePrice) report Quantity. Others report the summed
		/// line quantities.
		/// </summary>
		private int GetOrderQuantity()
		{
			if(IgnorePrice)
				return quantity;
			else
				return CalcTotalPrints();
		}

		#endregion

		#region CalcTotalPrints

		/// <summary>
		/// Reloads OrderLines from the session first. Only Prints and Composition orders count
		/// lines; Burn and Video orders return 0.
		/// </summary>
		public int CalcTotalPrints()
		{
			OrderLines.Reload();
			int result = 0;
			if(PrintsProcess)
			{
				foreach(OrderLine line in GetOrderLines(null))
				{
					result += line.Quantity;
				}
			}
			return result;
		}

		#endregion

		#region CalcTotalFiles

		/// <summary>
		/// Counts lines with a positive quantity. Quantities 2, 0 and 1 give 2 files but 3 prints.
		/// </summary>
		public int CalcTotalFiles()
		{
			OrderLines.Reload();
			int result = 0;
			if(PrintsProcess)
			{
				foreach(OrderLine line in GetOrderLines(null))
				{
					if(line.Quantity > 0)
					{
						result += 1;
					}
				}
			}
			return result;
		}

		#endregion

		#region CalcTotalFilesByProduct

		/// <summary>
		/// Compares products by reference. Only Prints and Composition orders are counted.
		/// </summary>
		public int CalcTotalFilesByProduct(Product product)
		{
			int result = 0;
			if(PrintsProcess)
			{
				OrderLines.Reload();
				foreach(OrderLine line in GetOrderLines())
				{
					if(line.Product == product && line.Quantity > 0)
					{
						result += 1;
					}
				}
			}
			return result;
		}

		#endregion

		#region Folder

		public string Folder
		{
			get
			{
				// The path is the order folder root plus this order's Oid. Every read creates the
				// folder if it is missing, so merely reading Folder has a side effect on disk.
				string result = Path.Combine(Settings.Current.OrderFolder, Oid.ToString());
				if(!Directory.Exists(result))
				{
					Directory.CreateDirectory(result);
				}
				return result;
			}
		}

		public string BurnFolder
		{
			// GetWorkingFolder creates the BURN subfolder on first access.
			get { return GetWorkingFolder("BURN"); }
		}

		#endregion

		#region NeedOrderNumber

		private bool NeedOrderNumber
		{
			// Canceled orders never receive a number, even when unnumbered.
			get { return (Status != OrderStatus.Canceled && orderNumber == UNKNOWN_ORDER_NUMBER); }
		}

		#endregion

		#region WorkingOrders

		/// <summary>
		/// Children that point to this order through ParentOrder. XPO treats aggregated children as
		/// part of this order.
		/// </summary>
		[Association("Order-Order", typeof(Order)), Aggregated()]
		public XPCollection WorkingOrders
		{
			get { return GetCollection("WorkingOrders"); }
		}

		#endregion

		#region OrderLines

		public XPCollection OrderLines
		{
			get
			{
				// Acquisition and working orders keep their lines in different associations. A
				// line can sit in both at once: ProcessAcquisitionOrder adds it to a working order
				// without removing it from the acquisition order.
				return 
					IsAcquisitionOrder() 
					?
					AcquisitionOrderLines
					:
					WorkingOrderLines;
			}
		}

		[Association("AcquisitionOrder-OrderLine", typeof(OrderLine)), Aggregated()]
		private XPCollection AcquisitionOrderLines
		{
			get { return GetCollection("AcquisitionOrderLines"); }
		}

		[Association("WorkingOrder-OrderLine", typeof(OrderLine)), Aggregated()]
		private XPCollection WorkingOrderLines
		{
			get { return GetCollection("WorkingOrderLines"); }
		}

		#endregion

		#region DonePrints

		/// <summary>
		/// -1 means no done count has been reported. CalcDonePrints then assumes all prints of that
		/// working order are done.
		/// </summary>
		private int donePrints = -1;
		public int DonePrints
		{
			get { return donePrints; }
			set { donePrints = value; }
		}

		#endregion

		#region CalcDonePrints

		/// <summary>
		/// An acquisition order sums its working orders: a working order with DonePrints 40 and one
		/// with -1 and 25 prints give 65. A working order returns its own field, which may still be
		/// -1.
		/// </summary>
		private int CalcDonePrints()
		{
			if(IsAcquisitionOrder())
			{
				int result = 0;
				foreach(Order order in WorkingOrders)
				{
					if(order.DonePrints == UNKNOWN_ORDER_NUMBER)
					{
						result += order.CalcTotalPrints();
					}
					else
					{
						result += order.DonePrints;
					}
				}
				return result;
			}
			else
			{
				return donePrints;
			}
		}

		#endregion

		#region CalcDonePrice

		/// <summary>
		/// Prorates TotalPrice by finished prints. A price of 30 with 60 prints and 40 done gives
		/// 30/60*40 = 20. With all prints done, or zero prints, the full price is returned, which
		/// also avoids dividing by zero.
		/// </summary>
		private decimal CalcDonePrice()
		{
			int totalPrints = CalcTotalPrints();
			int donePrints = CalcDonePrints();
			if(totalPrints == donePrints || totalPrints == 0)
			{
				return TotalPrice;
			}
			else
			{
				return (TotalPrice / totalPrints) * donePrints;
			}
		}

		#endregion

		#region DonePrice

		public decimal DonePrice
		{
			get { return CalcDonePrice(); }
		}

		#endregion

		#region OrigPrice

		private decimal origPrice = 0;
		public decimal OrigPrice
		{
			get { return origPrice; }
			set { origPrice = value; }
		}

		#endregion

		#region ServicePrice

		private decimal servicePrice = 0;
		public decimal ServicePrice
		{
			get { return servicePrice; }
			set { servicePrice = value; }
		}

		#endregion

		#region HasProcessError

		public bool HasProcessError
		{
			get
			{
				// A negative done count means unknown and is never reported as an error.
				int donePrints = CalcDonePrints();
				if(donePrints < 0)
					return false;
				return donePrints < CalcTotalPrints();
			}
		}

		#endregion

		#region HideErrors
		
		private bool hideErrors = false;
		public bool HideErrors
		{
			get { return hideErrors; }
			set { hideErrors = value; }
		}
		
		#endregion

		#region Caption

		public override string Caption
		{
			get
			{
				// Unsaved objects show fixed placeholder text; saved ones show their number.
				if(IsNewObject)
				{
					return "Senza nome";
				}
				else
				{
					return Convert.ToString(OrderNumber);
				}
			}
		}

		#endregion

		#region StatusDescription

		public string StatusDescription
		{
			get
			{
				// Maps each status to its display text. Statuses not listed give an empty string.
				switch(status)
				{
					case OrderStatus.Created:
						return "Da completare";
					case OrderStatus.Completed:
						return "Completato";
					case OrderStatus.Processing:
						return "In processo";
					case OrderStatus.Queued:
						return "In coda";
					case OrderStatus.Paused:
						return "In pausa";
					case OrderStatus.Error:
						return "In errore";
					case OrderStatus.Adjust:
						return "Da correggere";
					case OrderStatus.Processed:
						return "Processato";
					case OrderStatus.Delivered:
						return "Consegnato";
					case OrderStatus.Canceled:
						return "Annullato";
					case OrderStatus.Archived:
						return "Archiviato";
					case OrderStatus.Deliverable:
						return "Da consegnare";
					default:
						return string.Empty;
				}
			}
		}

		#endregion

		#region ProductType

		private ProductType productType = ProductType.Normal;
		public ProductType ProductType
		{
			get { return productType; }
			set { productType = value; }
		}

		public bool FromInternet
		{
			// Both Internet product types count as coming from the internet. FillOrderByOrderInfo
			// uses this to look up or create a customer.
			get { return ProductType == ProductType.Internet || ProductType == ProductType.InternetEvents; }
		}

		public string ProductTypeDescription
		{
			get
			{
				// Display text per product type; unlisted types give an empty string.
				switch(productType)
				{
					case ProductType.Normal:
						return "Normale";
					case ProductType.Event:
						return "Evento";
					case ProductType.Frame:
						return "Cornice/Calendario";
					case ProductType.Internet:
						return "Internet";
					case ProductType.InternetEvents:
						return "Eventi da Internet";
					default:
						return string.Empty;
				}
			}
		}

		#endregion

		#region OrderType

		private OrderType orderType = OrderType.Prints;
		public OrderType OrderType
		{
			get { return orderType; }
			set { orderType = value; }
		}

		public string OrderTypeDescription
		{
			get
			{
				// Display text per order type; unlisted types give an empty string.
				switch(orderType)
				{
					case OrderType.Prints:
						return "Stampa";
					case OrderType.Burn:
						return "Masterizzazione";
					case OrderType.Video:
						return "Video";
					case OrderType.Composition:
						return "Composizione";
					default:
						return string.Empty;
				}
			}
		}

		public bool PrintsProcess
		{
			// Prints and compositions are the only types whose lines are counted as prints.
			get { return IsPrints || IsComposition; }
		}

		public bool IsPrints
		{
			get { return orderType == OrderType.Prints; }
		}

		public bool IsComposition
		{
			get { return orderType == OrderType.Composition; }
		}

		#endregion

		#region ShopCode

		private string shopCode = string.Empty;
		public string ShopCode
		{
			get { return shopCode; }
			set { shopCode = value; }
		}

		public string ShopName
		{
			get
			{
				if(shop != null)
				{
					return this.shop.Name;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public string ShopZone
		{
			get
			{
				if(shop != null)
				{
					return this.shop.Zone;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		#endregion

		#region Local

		private bool local = true;
		public bool Local
		{
			get { return local; }
			set { local = value; }
		}

		#endregion

		#region VideoDuration

		private int videoDuration = 0;
		public int VideoDuration
		{
			get { return videoDuration; }
			set { videoDuration = value; }
		}

		#endregion

		#region VideoTransitionType
		
		private string videoTransitionType = null;
		public string VideoTransitionType
		{
			get { return videoTransitionType; }
			set { videoTransitionType = value; }
		}
		
		#endregion

		#region IgnorePrice

		public bool IgnorePrice
		{
			// Composition orders with a resolvable product follow the product's per-page pricing
			// flag. Every other case returns !IsPrints: prints are priced per line, while burn,
			// video and product-less compositions are priced by order quantity. GetOrderProduct
			// falls back to the first line's product when none is set.
			get 
			{
				if(IsComposition)
				{
					Product product = GetOrderProduct();
					if(product != null)
					{
						return !product.CompositionCalcPriceByPage;
					}
				}
				return !IsPrints; 
			}
		}

		public OrderPriceMode PriceMode
		{
			// Order quantity wins whenever IgnorePrice holds. Otherwise compositions price by
			// pages and prints by prints.
			get 
			{
				if(IgnorePrice)
				{
					return OrderPriceMode.OrderQuantity;
				}
				if(IsComposition)
				{
					return OrderPriceMode.OrderPages;
				}
				return OrderPriceMode.OrderPrints;
			}
		}

		#endregion

		#region ComputerName

		private string computerName = string.Empty;
		/// <summary>
		/// Stamped with the host name when a working order is created. The working-order queries
		/// filter on it, so each machine only sees its own.
		/// </summary>
		public string ComputerName
		{
			get { return computerName; }
			set { computerName = value; }
		}

		#endregion

		#region IncludeIndexPrint

		private bool includeIndexPrint = false;
		public bool IncludeIndexPrint
		{
			get { return includeIndexPrint; }
			set { includeIndexPrint = value; }
		}

		#endregion

		#region PaymentMode

		private string paymentMode = string.Empty;
		public string PaymentMode
		{
			get { return paymentMode; }
			set { paymentMode = value; }
		}

		#endregion

		#region ShippingMode

		private string shippingMode = string.Empty;
		public string ShippingMode
		{
			get { return shippingMode; }
			set { shippingMode = value; }
		}

		#endregion

		#region Composition Properties

		#region Structure

		#region CompositionStyleName

		private string compositionStyleName = string.Empty;
		public string CompositionStyleName
		{
			get
			{ 
				return compositionStyleName; 
			}
			set 
			{
				compositionStyleName = value; 
			}
		}

		#endregion

		#region CompositionCover

		private string compositionCover = string.Empty;
		public string CompositionCover
		{
			get
			{ 
				return compositionCover; 
			}
			set 
			{
				compositionCover = value; 
			}
		}

		#endregion
		
		#region CompositionBackground

		private string compositionBackground = string.Empty;
		public string CompositionBackground
		{
			get
			{ 
				return compositionBackground; 
			}
			set 
			{ 
				compositionBackground = value; 
			}
		}

		#endregion

		#endregion

		#region Visual effects

		#region CompositionGadgetColor

		private string compositionGadgetColor = string.Empty;
		public string CompositionGadgetColor
		{
			get
			{ 
				return compositionGadgetColor; 
			}
			set 
			{ 
				compositionGadgetColor = value; 
			}
		}

		#endregion
		
		#region CompositionGadgetSize

		private string compositionGadgetSize = string.Empty;
		public string CompositionGadgetSize
		{
			get
			{ 
				return compositionGadgetSize; 
			}
			set 
			{ 
				compositionGadgetSize = value; 
			}
		}

		#endregion

		#region CompositionGadgetGraphics

		private string compositionGadgetGraphics = string.Empty;
		public string CompositionGadgetGraphics
		{
			get
			{ 
				return compositionGadgetGraphics; 
			}
			set 
			{ 
				compositionGadgetGraphics = value; 
			}
		}

		#endregion
		
		#region CompositionGadgetEffect

		private string compositionGadgetEffect = string.Empty;
		public string CompositionGadgetEffect
		{
			get { return compositionGadgetEffect; }
			set { compositionGadgetEffect = value; }
		}

		#endregion

		#endregion
		
		#endregion
		
		#region NotifyProcessToFotoLab

		private bool notifyProcessToFotoLab = true;
		/// <summary>
		/// Not stored, so it is back to true whenever an order is loaded. ProcessWorkingOrder reads
		/// the parent's value before notifying the lab.
		/// </summary>
		[NonPersistent()]
		public bool NotifyProcessToFotoLab
		{
			get { return notifyProcessToFotoLab; }
			set { notifyProcessToFotoLab = value; }
		}

		#endregion

		#region CreditInserted

		private decimal creditInserted = 0;
		public decimal CreditInserted
		{
			get { return creditInserted; }
			set { creditInserted = value; }
		}

		#endregion

		#region MoneyToRelease

		private decimal moneyToRelease = 0;
		public decimal MoneyToRelease
		{
			get { return moneyToRelease; }
			set { moneyToRelease = value; }
		}

		#endregion

		#region ReleasedMoney

		private decimal releasedMoney = 0;
		public decimal ReleasedMoney
		{
			get { return releasedMoney; }
			set { releasedMoney = value; }
		}

		#endregion

		#region TerminationCause

		private OrderTerminationCause terminationCause = OrderTerminationCause.None;
		public OrderTerminationCause TerminationCause
		{
			get { return terminationCause; }
			set { terminationCause = value; }
		}

		public string TerminationCauseDescription
		{
			get
			{
				switch(terminationCause)
				{
					case OrderTerminationCause.CanceledByUser:
						return "Annullato dall'utente";
					case OrderTerminationCause.Completed:
						return "Completato";
					case OrderTerminationCause.ServiceError:
						return "Servizio non erogato";
					case OrderTerminationCause.SystemFailure:
						return "Errore di sistema";
					case OrderTerminationCause.Timeout:
						return "Timeout";
					default:
						return string.Empty;
				}
			}
		}

		#endregion

		#region HasError
		
		public bool HasError
		{
			// Checked in this order: hidden errors and orders with no termination cause never
			// report an error. Money still to release that differs from released money always
			// does, as does a service error. A timeout or system failure counts only when credit
			// was inserted. A Timeout with credit 2 and balanced money returns true; a user cancel
			// with balanced money returns false.
			get
			{
				if(HideErrors)
				{
					return false;
				}
				if(terminationCause == OrderTerminationCause.None)
				{
					return false;
				}
				if(MoneyToRelease != ReleasedMoney)
				{
					return true;
				}
				if(TerminationCause == OrderTerminationCause.ServiceError)
				{
					return true;
				}
				if(TerminationCause == OrderTerminationCause.Timeout || TerminationCause == OrderTerminationCause.SystemFailure)
				{
					if(CreditInserted > 0)
					{
						return true;
					}
				}
				return false;
			}
		}
		
		#endregion

		#endregion




		#region Methods

		#region RequestProcess

		public bool IsAcquisitionOrder()
		{
			return parentOrder == null;
		}

		public bool IsWorkingOrder()
		{
			return parentOrder != null;
		}

		#endregion

		#region Process

		/// <summary>
		/// Marks the order as read. An acquisition order is split into Queued working orders. In
		/// Sync mode the queued ones are processed right away on this thread; otherwise they wait
		/// for whoever polls the queue. A working order processes itself.
		/// </summary>
		public void Process(OrderProcessType processType, WaitHandle stopEvent)
		{
			Unread = false;
			if(IsAcquisitionOrder())
			{
				ProcessAcquisitionOrder(OrderStatus.Queued);
				if(processType == OrderProcessType.Sync)
				{
					// Reload makes the working orders created by the split visible in the
					// collection.
					WorkingOrders.Reload();
					foreach(Order order in WorkingOrders)
					{
						if(order.status == OrderStatus.Queued)
						{
							order.DoProcessWorkingOrder(stopEvent);
						}
					}
				}
			}
			else
			{
				DoProcessWorkingOrder(stopEvent);
			}
		}

		#endregion

		#region ComposeSamplePrintOrder

		/// <summary>
		/// Renders the lines' images onto sample print pages with a SamplePrintBuilder. The pages
		/// are turned into a shallow clone of this order with a fresh Oid and one line per page.
		/// Each page image is copied into the parent's folder under a GUID name, the builder's
		/// temporary pages are deleted, and the clone is saved. The parent order must exist and
		/// have at least one line, because that first line supplies the output profile.
		/// </summary>
		private Order ComposeSamplePrintOrder()
		{
			using(SamplePrintBuilder builder = new SamplePrintBuilder())
			{
				string pageTitle = product.SamplePrintHeaderText;
				// The product's header template falls back to a default. The %num%, %nome%, %desc%
				// and %data% placeholders are replaced; %data% uses the short date pattern of the
				// current culture.
				if(!CommonHelper.IsValidString(pageTitle))
					pageTitle = "#%num% - %data% - %nome%";
				pageTitle = pageTitle.Replace("%num%", displayedNumber);
				pageTitle = pageTitle.Replace("%nome%", OrderName);
				pageTitle = pageTitle.Replace("%desc%", description);
				pageTitle = pageTitle.Replace("%data%", this.OrderDate.ToString("d"));

				builder.PageTitle = pageTitle;
				builder.PageSize = new Size(product.PixelWidth, product.PixelHeight);
				builder.SingleImageSize = new Size(product.SamplePrintPixelWidth, product.SamplePrintPixelHeigth);
				builder.PageTopMargin = product.SamplePrintPixelPageTopMargin;
				builder.PageBottomMargin = product.SamplePrintPixelPageBottomMargin;
				builder.PageLeftMargin = product.SamplePrintPixelPageLeftMargin;
				builder.PageRightMargin = product.SamplePrintPixelPageRightMargin;
                builder.VerticalDistance = product.SamplePrintPixelVeDistance;
                builder.HorizontalDistance = product.SamplePrintPixelHoDistance;
				if(product.SamplePrintCaptionFontSize > 0)
				{			
					// The caption font is changed only for a positive size; otherwise the
					// builder's own default stays.
					builder.CaptionFont = new Font("Arial", product.SamplePrintCaptionFontSize);
				}
				builder.LogoPath = Settings.Current.GetLogoPath();
				if(product.SamplePrintOverlayImage)
					builder.SamplePrintOverlayPath = Settings.Current.GetSamplePrintOverlayPath();

				foreach(OrderLine orderLine in GetOrderLines())
				{
					builder.Files.Add(new SamplePrintBuilder.SamplePrintFile(orderLine.FileName, orderLine.OrigFileName));
				}
				builder.BuildPrints();

				Order hckOrder = (Order)XpoHelper.Clone(this, false);    // no deep copy
				// A fresh Oid keeps the clone from sharing this order's key.
				hckOrder.Oid = Guid.NewGuid();
				string destFolder = GetImagesFolder();
				OrderLine templateOrderLine = parentOrder.OrderLines[0] as OrderLine;
				int i = 0;
				foreach(string print in builder.Prints)
				{
					i++;
					// Page files are named with a three-digit counter starting at 001.
					string printFileName = "SamplePrint_" + i.ToString("000") + ".jpg";
					string localFileName = System.Convert.ToString(Guid.NewGuid()) + ".jpg";
					string itemFileName = Path.Combine(destFolder, localFileName);
					File.Copy(print, itemFileName, true);
					OrderLine item = new OrderLine();
					item.Oid = Guid.NewGuid();
					// Each generated line is attached to the parent acquisition order and added to
					// the clone's lines.
					item.AcquisitionOrder = parentOrder;
					item.LocalFileName = localFileName;
					item.OrigFileName = printFileName;
					item.Quantity = 1;
					item.Product = product;
					item.ProductOutputProfile = templateOrderLine.ProductOutputProfile;
					hckOrder.OrderLines.Add(item);
				}

				builder.DeletePrints();
				hckOrder.Save();
				
				return hckOrder;
			}
		}

		#endregion

		#region ComposeMultiOrder

		/// <summary>
		/// Repeats each line's file once per copy, so a line with quantity 3 fills three cells.
		/// DotImageHelper.CreateMultiPrint lays the cells out on pages of the product's pixel size,
		/// with the product's row and column counts. Each returned page is copied into the parent's
		/// folder under a GUID name, given its own line, and its temporary file deleted; the
		/// shallow clone holding these lines is saved and returned.
		/// </summary>
		private Order ComposeMultiOrder()
		{
			ArrayList images = new ArrayList();

			foreach(OrderLine orderLine in GetOrderLines())
			{
				for(int i = 0; i < orderLine.Quantity; i++)
				{
					images.Add(orderLine.FileName);
				}
			}

			ArrayList prints = DotImageHelper.CreateMultiPrint(
				images,
				new Size(Product.PixelWidth, Product.PixelHeight),
				product.MultiNoOfRows,
				product.MultiNoOfColumns,
				product.MultiDrawLines,
				product.MultiFillImages);

			Order hckOrder = (Order)XpoHelper.Clone(this, false);    // no deep copy

			hckOrder.Oid = Guid.NewGuid();
			string destFolder = GetImagesFolder();
			// The parent's first line supplies the output profile for every generated line.
			OrderLine templateOrderLine = parentOrder.OrderLines[0] as OrderLine;
			int printIndex = 0;
			foreach(string print in prints)
			{
				printIndex++;
				string printFileName = "Multi_" + printIndex.ToString("000") + ".jpg";
				string localFileName = System.Convert.ToString(Guid.NewGuid()) + ".jpg";
				string itemFileName = Path.Combine(destFolder, localFileName);
				File.Copy(print, itemFileName, true);
				OrderLine item = new OrderLine();
				item.Oid = Guid.NewGuid();
				item.AcquisitionOrder = parentOrder;
				item.LocalFileName = localFileName;
				item.OrigFileName = printFileName;
				item.Quantity = 1;
				item.Product = product;
				item.ProductOutputProfile = templateOrderLine.ProductOutputProfile;

				hckOrder.OrderLines.Add(item);
				
				CommonHelper.ForceDeleteFile(print);
			}
			hckOrder.Save();
			
			return hckOrder;
		}

		#endregion

		#region GetCompositeOrder

		private Order GetCompositeOrder()
		{
			// Sample print takes precedence over multi. When neither flag is set, the result is
			// null.
			if(product.SamplePrint)
			{
				return ComposeSamplePrintOrder();
			}
			else if(product.Multi)
			{
				return ComposeMultiOrder();
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region HasToPrepareCompositionOrderByTemplateAndOutputProfile
		
		/// <summary>
		/// Returns false only when the template names an output profile whose UniqueId matches this
		/// order's profile descriptor (case-insensitive) and the template's composition type is
		/// All. Every other case returns true, meaning OrderComposer must prepare the order.
		/// </summary>
		private bool HasToPrepareCompositionOrderByTemplateAndOutputProfile()
		{
			TemplateManager templateManager = product.GetTemplateManager();
			if(templateManager != null && this.OutputProfile != null && CommonHelper.IsValidString(templateManager.Template.OutputProfile))
			{
				string uniqueId = this.OutputProfile.OutputProfileType.OutputProfileDescriptor.UniqueId;
				if(String.Compare(uniqueId, templateManager.Template.OutputProfile, true) == 0)
				{
					return templateManager.Template.OutputProfileCompositionType != OutputProfileCompositionType.All;
				}
			}
			return true;
		}
		
		#endregion

		#region PrepareOrder

		/// <summary>
		/// Composition products are composed by OrderComposer unless
		/// HasToPrepareCompositionOrderByTemplateAndOutputProfile returns false. Other products
		/// prepare each line up front when the profile descriptor asks for it. The non-composition
		/// branch reads outputProfile without a null check, so callers run this only when
		/// ExistsOutProf holds.
		/// </summary>
		private void PrepareOrder(WaitHandle stopEvent)
		{
			if(this.Product.PrintType == PrintType.Composition)
			{
				bool prepareOrder = HasToPrepareCompositionOrderByTemplateAndOutputProfile();
				if(prepareOrder)
				{
					OrderComposer.ComposeOrder(this, stopEvent);
				}
			}
			else
			{
				bool prepareAllLinesBeforeProcess = this.outputProfile.OutputProfileType.OutputProfileDescriptor.PrepareAllLinesBeforeProcess();
				if(prepareAllLinesBeforeProcess)
				{
					// Iterates a copy so line preparation can touch OrderLines safely. The stop
					// event is polled before each line.
					ArrayList orderLines = new ArrayList(this.OrderLines);
					foreach(OrderLine orderLine in orderLines)
					{
						if(IsProcessTerminating(stopEvent))
							return ;

						orderLine.Prepare();
					}
				}
			}
		}

		#endregion

		#region IsProcessTerminating

		private bool IsProcessTerminating(WaitHandle stopEvent)
		{
			// WaitOne with a zero timeout polls without blocking. A null handle means the process
			// never stops.
			if(stopEvent != null && stopEvent.WaitOne(0, false))
			{
				return true;
			}
			return false;
		}

		#endregion
		
		#region PrepareAllImagesFromCommandFiles
		
		/// <summary>
		/// Runs the command file of each image returned by GetOrderImages, checking for a stop
		/// request before each one.
		/// </summary>
		public void PrepareAllImagesFromCommandFiles(WaitHandle stopEvent)
		{
			foreach(string fileName in GetOrderImages())
			{
				if(IsProcessTerminating(stopEvent))
					return ;

				PhotoCommandHelper.PrepareImageFromCommandsFile(fileName);
			}
		}
		
		#endregion

		#region DoProcessWorkingOrder

		/// <summary>
		/// Does nothing when no product is set, and the status stays as it was. Otherwise the order
		/// goes to Processing, optional index prints are created, and then one of two paths runs.
		/// The composite path processes a temporary sample or multi order. The plain path prepares
		/// the order and exports it through ProcessWorkingOrder.
		/// </summary>
		private void DoProcessWorkingOrder(WaitHandle stopEvent)
		{
			if(product != null)
			{
				if(IsProcessTerminating(stopEvent))
					return ;

				ChangeStatus(OrderStatus.Processing);

				if(IncludeIndexPrint)
				{
					PrepareAllImagesFromCommandFiles(stopEvent);
					// Returning here leaves the order in Processing.
					// EnqueueProcessingWorkingOrders moves such orders back to Queued.
					if(IsProcessTerminating(stopEvent))
						return ;

					CreateIndexPrints();
				}

				if(product.NeedComposition && ExistsOutProf)
				{
					Order order = GetCompositeOrder();
					bool genRes = false;
					try
					{
						// The order's status is Processed only when the temporary composite order
						// reached Processed. Any other outcome, including an exception, puts it
						// back in Queued. The finally block also deletes the temporary order; an
						// exception still propagates after it.
						order.ProcessWorkingOrder(stopEvent);
						genRes = (order.Status == OrderStatus.Processed);
					}
					finally
					{
						order.Delete();
						if(!genRes)
						{
							ChangeStatus(OrderStatus.Queued);
						}
						else
						{
							ChangeStatus(OrderStatus.Processed);
						}
					}
				}
				else
				{
					if(ExistsOutProf)
					{
						PrepareOrder(stopEvent);
					}
					// A stop requested during preparation puts the order back in Queued before any
					// export starts.
					if(IsProcessTerminating(stopEvent))
					{
						ChangeStatus(OrderStatus.Queued);
						return ;
					}
					ProcessWorkingOrder(stopEvent);
				}
			}
		}

		#endregion
		
		#region GetProductsInOrder
		
		/// <summary>
		/// Distinct products in line order, compared by reference. A line without a product adds a
		/// single null entry.
		/// </summary>
		public ArrayList GetProductsInOrder()
		{
			ArrayList products = new ArrayList();
			foreach(OrderLine orderLine in GetOrderLines(null))
			{
				if(!products.Contains(orderLine.Product))
				{
					products.Add(orderLine.Product);
				}
			}
			return products;			
		}

		#endregion

		#region AddPrintsIfNeed

		/// <summary>
		/// Only runs when index prints are requested. For each product that can generate index
		/// prints, the product decides how many pages its file count needs. Each page is an empty
		/// placeholder image copied into the images folder, plus a line with quantity 1. Totals are
		/// then recalculated, OrigPrice is set to the new TotalPrice, and the order is saved.
		/// </summary>
		private void AddPrintsIfNeed()
		{
			if(IncludeIndexPrint)
			{
				ArrayList products = GetProductsInOrder();
				foreach(Product product in products)
				{
					if(product.CanGenerateIndexPrints())
					{
						int noOfIndexPrints = product.CalcNoOfIndexPrints(CalcTotalFilesByProduct(product));
						for(int i = 0; i < noOfIndexPrints; i++)
						{
							string indexPrintLineFileName = DomainHelper.GetIndexPrintLineFileName(product, i);
							string dstFileName = Path.Combine(GetImagesFolder(), indexPrintLineFileName);
							System.IO.File.Copy(Settings.Current.EmptyImagePath, dstFileName, true);
							OrderLine orderLine = new OrderLine();
							orderLine.LocalFileName = indexPrintLineFileName;
							orderLine.OrigFileName = indexPrintLineFileName;
							orderLine.Product = product;
							orderLine.Quantity = 1;
							OrderLines.Add(orderLine);
							orderLine.Save();
						}
					}
				}
				RecalcTotal();
				// Recalc runs RecalcTotal again internally before summing.
				Recalc();
				origPrice = totalPrice;
				Save();
			}
		}

		#endregion

		#region ProcessAcquisitionOrder

		/// <summary>
		/// Groups every line that must be processed into working orders. The grouping key is the
		/// printer's OutputProfile Oid when the adapter supports several products, the
		/// ProductOutputProfile Oid otherwise, and the product Oid when the line has no profile.
		/// Lines with neither a profile nor a product are skipped. Each group is a shallow clone
		/// numbered from this order's number. Finally all working orders get workingOrderStatus,
		/// and this order is marked Processed and saved.
		/// </summary>
		private void ProcessAcquisitionOrder(OrderStatus workingOrderStatus)
		{
			AddPrintsIfNeed();
			SetDefaultProductOutputProfileForLines();
			Hashtable hckOrders = new Hashtable();

			foreach(OrderLine line in GetOrderLines(null))
			{
				if(line.HasToProcess())
				{
					Order order = null;
					Product product = line.Product;
					ProductOutputProfile productOutputProfile = line.ProductOutputProfile;

					Guid hckKey = Guid.Empty;
					if(productOutputProfile != null)
					{
						// A multi-product adapter lets lines of different products on the same
						// printer share one working order.
						bool supportsMultiProduct = productOutputProfile.OutputProfile.GetOutputProfileAdapter().SupportsMultiProduct();
						
						if(supportsMultiProduct)
						{
							hckKey = productOutputProfile.OutputProfile.Oid;
						}
						else
						{
							hckKey = productOutputProfile.Oid;
						}
					}
					else
					{
						if(product == null)
						{
							continue;
						}
						hckKey = product.Oid;
					}
						
					order = hckOrders[hckKey] as Order;
					if(IgnorePrice)
					{
						// Orders priced by order quantity copy Quantity into each line. A burn
						// order of quantity 3 sends every file with quantity 3.
						line.Quantity = quantity;
					}
						
					if(order == null)
					{
						order = (Order)XpoHelper.Clone(this, false);    // no deep copy
						// Only the first working order keeps the fixed fee and service price, so
						// they are charged once.
						if(hckOrders.Count != 0)
						{
							order.FixFee = 0;
							order.ServicePrice = 0;
						}
						WorkingOrders.Add(order);
						// Numbers are the base number plus the group index plus the configured
						// increment. With base 1250 and increment 1, the groups get 1251, 1252 and
						// so on.
						order.OrderNumber = this.OrderNumber + hckOrders.Count + Settings.Current.IncWorkingOrderNumber;
						if(line.ProductOutputProfile != null)
						{
							order.OutputProfile = line.ProductOutputProfile.OutputProfile;
							order.DisplayedNumber = order.OutputProfile.GetOutputProfileAdapter().GetDisplayedNumber(order.OrderNumber);
						}
						else
						{
							order.DisplayedNumber = Convert.ToString(order.OrderNumber);
						}
						order.Local = product.Local;
						order.Product = product;
						// Paused keeps a half-built working order out of GetQueuedWorkingOrders
						// until the loop ends.
						order.Status = OrderStatus.Paused;
						order.TerminationCause = OrderTerminationCause.None;
						order.ComputerName = Dns.GetHostName();
						order.Save();
						hckOrders.Add(hckKey, order);
					}
					order.OrderLines.Add(line);
				}
			}

			foreach(Order order in WorkingOrders)
			{
				order.Status = workingOrderStatus;
			}
			Status = OrderStatus.Processed;
			Save();
		}

		#endregion

		#region ExistsOutProf

		private bool ExistsOutProf
		{
			get { return this.OutputProfile != null; }
		}

		#endregion        

		#region CreateIndexPrints

		/// <summary>
		/// OrderIndexPrint adds the index prints for each product that supports them.
		/// </summary>
		private void CreateIndexPrints()
		{
			foreach(Product product in GetProductsInOrder())
			{
				if(product.CanGenerateIndexPrints())
				{
					OrderIndexPrint.AddIndexPrints(this, product);
				}
			}
		}

		#endregion

		#region ProcessWorkingOrder

		/// <summary>
		/// With an output profile, the adapter is opened, refreshed, given the stop event, and
		/// asked to export this order by Oid; Close runs even on exceptions. Without a profile, the
		/// order is exported to a folder, and a false return from Export counts as halted. A halted
		/// export puts the order back in Queued. Otherwise it becomes Processed, its temporary
		/// files are removed, and the lab can be notified.
		/// </summary>
		private void ProcessWorkingOrder(WaitHandle stopEvent)
		{
			bool existsOutputProfile = ExistsOutProf;
			bool result = false;

			if(existsOutputProfile)
			{
				ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfile = this.OutputProfile.GetOutputProfileAdapter();
				outputProfile.Open();
				string orderId = Convert.ToString(this.Oid);
				try
				{
					outputProfile.Refresh();
					outputProfile.RegisterStopEvent(stopEvent);
					// The halted flag is reset before each export, so a halt from an earlier run
					// is not read back.
					outputProfile.IsExportOrderHalted = false;
					outputProfile.ExportOrder(Session.DefaultSession, orderId);
					result = outputProfile.IsExportOrderHalted;
				}
				finally
				{
					outputProfile.Close();
				}
			}
			else
			{
				result = !Export(stopEvent);
			}

			// unrecoverable error
			if(result)
			{
				ChangeStatus(OrderStatus.Queued);
				return;
			}

			// deletes temp image if any
			ChangeStatus(OrderStatus.Processed);
			// Print orders delete each line's print file; compositions delete each line's rendered
			// page file.
			foreach(OrderLine line in OrderLines)
			{
				if(IsPrints)
				{
					string fileName = line.GetPrintFileName();
					ValnoRa.Common.CommonHelper.ForceDeleteFile(fileName);
				}
				else if(IsComposition)
				{
					ValnoRa.Common.CommonHelper.ForceDeleteFile(line.FileName);
				}
			}
			// Reads the flag on parentOrder, so this path expects a working order.
			if(parentOrder.NotifyProcessToFotoLab && Settings.Current.FotoLabEnabled)
			{
				ExportOrderToFotoLab(true);
			}
		}

		#endregion

		#region GetAdditionalUnitPrice

		/// <summary>
		/// Only compositions with a product, lines and a template manager can have an extra price.
		/// The graphics name comes from the order, or else from the template for the style and
		/// first page. It is looked up in PrezziGrafiche.ini under the base folder, with the purged
		/// template name as section and the purged graphics name as key. The value is read in
		/// cents, defaults to 0, and is converted with ConvertCentsToEuro.
		/// </summary>
		public decimal GetAdditionalUnitPrice()
		{
			if(IsComposition)
			{
				if(this.product != null && this.OrderLines != null && this.OrderLines.Count > 0)
				{
					TemplateManager templateManager = this.product.GetTemplateManager();
					if(templateManager != null)
					{
						OrderLine firstPage = (OrderLine)this.OrderLines[0];
						string graphics;
						if(CommonHelper.IsValidString(this.CompositionGadgetGraphics))
							graphics = this.CompositionGadgetGraphics;
						else
							graphics = templateManager.GetGraphics(this.CompositionStyleName, firstPage.PageTemplateId);
						
						if(CommonHelper.IsValidString(graphics))
						{
							string prodFileName = System.IO.Path.Combine(Settings.Current.BaseFolder, "PrezziGrafiche.ini");
							if(System.IO.File.Exists(prodFileName))
							{
								IniReader iniProds = new IniReader(prodFileName);
										
								string check = CommonHelper.PurgeName(this.product.CompositionTemplate);
								string check2 = CommonHelper.PurgeName(graphics);
								int priceInCents = iniProds.ReadInteger(check, check2, 0);
								return CommonHelper.ConvertCentsToEuro(priceInCents);
							}
						}
					}
				}
			}
			return 0;
		}
		
		
		#endregion

		#region GetPriceByProduct

		/// <summary>
		/// Sums the quantities of all lines for product p and prices that total. With lines of 10
		/// and 15, the tier for 25 is used.
		/// </summary>
		public decimal GetPriceByProduct(Product p)
		{
			if(p == null)
				return 0;
			
			int quantity = 0;
			foreach(OrderLine line in this.OrderLines)
			{
				if(line.Product == p)
				{
					quantity += line.Quantity;
				}
			}
			return p.GetPriceByQuantity(quantity, this.productType);
		}
				
		#endregion

		#region SetDefaultProductOutputProfileForLines

		/// <summary>
		/// Assigns an output profile to each line that has a product but no profile, picking one
		/// per product and caching it. The load of each output profile is the number of prints in
		/// this machine's Processing and Queued orders. A product with several profiles and the
		/// FirstAvailable usage gets its least-loaded available profile. Anything else falls back
		/// to the product's default. With default A at 120 prints and B at 40, both available, B is
		/// chosen.
		/// </summary>
		public void SetDefaultProductOutputProfileForLines()
		{
			Hashtable hckProfiles = new Hashtable();
			ArrayList orders = new ArrayList();
			orders.AddRange(Order.GetWorkingOrdersByStatus(OrderStatus.Processing));
			orders.AddRange(Order.GetWorkingOrdersByStatus(OrderStatus.Queued));

			foreach(Order order in orders)
			{
				OutputProfile outputProfile = order.OutputProfile;
				if(outputProfile != null)
				{
					int noOfPrints = order.CalcTotalPrints();
					if(!hckProfiles.Contains(outputProfile))
					{
						hckProfiles.Add(outputProfile, noOfPrints);
					}
					else
					{
						// Several orders on the same profile add up their prints.
						hckProfiles[outputProfile] = noOfPrints + (int)hckProfiles[outputProfile];
					}
				}
			}

			Hashtable hck = new Hashtable();

			foreach(OrderLine line in GetOrderLines(null))
			{
				if(line.Product != null && line.ProductOutputProfile == null)
				{
					ProductOutputProfile productOutputProfile = 
						(ProductOutputProfile)hck[line.Product];

					if(!hck.ContainsKey(line.Product))
					{
						ProductOutputProfile defaultProductOutputProfile = line.Product.FindDefaultProductOutputProfile();
						ArrayList productOutputProfiles = new ArrayList(line.Product.ProductOutputProfiles);
						if(productOutputProfiles.Count > 1)
						{
							if(line.Product.OutputProfileUsage == OutputProfileUsage.FirstAvailableOutputProfile)
							{
								// Putting the default first means it wins ties, because a later
								// profile replaces the pick only when its load is strictly lower.
								if(defaultProductOutputProfile != null && productOutputProfiles.Contains(defaultProductOutputProfile))
								{
									productOutputProfiles.Remove(defaultProductOutputProfile);
									productOutputProfiles.Insert(0, defaultProductOutputProfile);
								}
								foreach(ProductOutputProfile productOutputProfileCheck in productOutputProfiles)
								{
									ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfileAdapter = productOutputProfileCheck.OutputProfile.GetOutputProfileAdapter();
									outputProfileAdapter.RefreshIfNeed();
									// Profiles whose adapter reports the product unavailable are
									// never chosen here.
									if(outputProfileAdapter.IsProductAvailable(line.Product.CustomProperties))
									{
										if(productOutputProfile != null)
										{
											int curPrints = DictionaryHelper.GetInteger(hckProfiles, productOutputProfileCheck.OutputProfile, 0);
											int outProfilePrints = DictionaryHelper.GetInteger(hckProfiles, productOutputProfile.OutputProfile, 0);
											if(curPrints < outProfilePrints)
											{
												productOutputProfile = productOutputProfileCheck;
											}
										}
										else
										{
											productOutputProfile = productOutputProfileCheck;
										}
									}
								}
							}
						}
						if(productOutputProfile == null)
						{
							// Used when the product has one profile, when the usage mode is
							// different, or when no adapter reported the product available.
							productOutputProfile = defaultProductOutputProfile;
						}
						hck.Add(line.Product, productOutputProfile);
					}
					line.ProductOutputProfile = productOutputProfile;
				}
			}
		}

		#endregion

		#region DeleteFolder

		public void DeleteFolder()
		{
			// Reading Folder creates the directory first if needed, so the delete call always has
			// a path to work on.
			string folder = Folder;
			CommonHelper.ForceDeleteDirectory(folder);
		}

		#endregion

		#region PurgeOrder

		/// <summary>
		/// Deletes files in the order folder ending in ".jpg" (case-sensitive) that no line
		/// references. Paths are compared as strings with those from GetOrderImages. The folder
		/// itself is removed when no files remain; subfolders are not counted.
		/// </summary>
		public void PurgeOrder()
		{
			string folder = Folder;
			
			IList orderImages = GetOrderImages();

			foreach(string fileName in Directory.GetFiles(folder))
			{
				if(Path.GetExtension(fileName) == ".jpg" && !(orderImages.Contains(fileName)))
				{
					CommonHelper.ForceDeleteFile(fileName);
				}
			}

			if(Directory.GetFiles(folder).Length == 0)
			{
				CommonHelper.ForceDeleteDirectory(folder);
			}
		}

		#endregion

		#region IsOlderThan

		/// <summary>
		/// Rounds the age in days to the nearest integer (ties to even) before comparing: 29.6 days
		/// counts as 30, so the order is older than 30 days. With noOfDays 0, every order dated up
		/// to now qualifies.
		/// </summary>
		public bool IsOlderThan(Int32 noOfDays)
		{
			TimeSpan dayDif = DateTime.Now - OrderDate;
			Int32 difDays = Convert.ToInt32(dayDif.TotalDays);
			return difDays >= noOfDays;
		}

		#endregion

		#region Recalc

		/// <summary>
		/// Recalculates lines and the fixed fee, then rebuilds totalPrice from zero in one of three
		/// ways. By quantity: (unit price + extra) × Quantity + fixed fee. Composition: (pages ×
		/// page price + extra + fixed fee) × Quantity + CompositionFixFee; 20 pages at 0.50, extra
		/// 2, fee 1 and 3 copies give 13 × 3 = 39, plus a CompositionFixFee of 5 gives 44.
		/// Otherwise the line prices are summed. The stored fixFee and servicePrice are added in
		/// the last two cases only.
		/// </summary>
		public void Recalc()
		{
			RecalcTotal();
			totalPrice = 0;

			if(IgnorePrice)
			{
				if(product != null)
				{
					totalPrice += (product.GetPriceByQuantity(quantity) + GetAdditionalUnitPrice())*quantity + product.GetFixFeeByQuantity(quantity);
				}
			}
			else
			{
				if(IsComposition)
				{
					// Needs a product; this branch does not check for null.
					totalPrice += 
						this.OrderLines.Count * product.GetPriceByQuantity(this.OrderLines.Count) 
						+ GetAdditionalUnitPrice() 
						+ product.GetFixFeeByQuantity(this.OrderLines.Count);
					this.totalPrice *= this.quantity;
					this.totalPrice += product.CompositionFixFee;
				}
				else if(OrderLines != null)
				{
					foreach(OrderLine line in GetOrderLines(null))
					{
						totalPrice += line.LinePrice;
					}
				}
				totalPrice += fixFee + servicePrice;
			}
		}

		#endregion

		#region DeletePartialData

		/// <summary>
		/// Removes the order folder before the base class deletes the persistent data.
		/// </summary>
		protected override void DeletePartialData()
		{
			DeleteFolder();
			base.DeletePartialData();
		}

		#endregion

		#region OnSaving

		/// <summary>
		/// Every save assigns a number to unnumbered, non-canceled orders and recalculates
		/// TotalPrice. A value assigned straight to TotalPrice is overwritten on the next save.
		/// </summary>
		protected override void OnSaving()
		{
			if(NeedOrderNumber)
			{
				orderNumber = GetNewOrderNumber();
			}
			Recalc();
			base.OnSaving();
		}

		#endregion

		#region Archive

		/// <summary>
		/// Archives working orders recursively. Each order's folder is removed and its record kept
		/// with status Archived.
		/// </summary>
		public void Archive()
		{
			Status = OrderStatus.Archived;
			foreach(Order order in WorkingOrders)
			{
				order.Archive();
			}
			DeleteFolder();
			Save();
		}

		#endregion

		#region Deliver

		public void Deliver()
		{
			Status = OrderStatus.Delivered;
			// Stamps the delivery time as the current local time and saves.
			DeliveryDate = DateTime.Now;
			Save();
		}

		#endregion

		#region AfterConstruction

		/// <summary>
		/// XPO calls this for newly created objects, not for loaded ones. Each new order uses up
		/// one order code and takes the shop code from Settings. If Settings throws, the finally
		/// still runs the base method and the exception propagates.
		/// </summary>
		public override void AfterConstruction()
		{
			try
			{
				OrderCode = GetNewOrderCode();
				ShopCode = Settings.Current.ShopCode;
			}
			finally
			{
				base.AfterConstruction ();
			}
		}

		#endregion
		
		#region GetProductsWithEanCode
		
		/// <summary>
		/// Distinct products, compared by reference, with a non-empty EanCode, in line order.
		/// </summary>
		public ArrayList GetProductsWithEanCode()
		{
			ArrayList result = new ArrayList();
			
			foreach(OrderLine line in this.OrderLines)
			{
				Product product = line.Product;
				if(product != null)
				{
					if(product.EanCode != null && product.EanCode.Length > 0)
					{
						if(!result.Contains(product))
						{
							result.Add(product);
						}					
					}
				}
			}
			
			return result;
		}
		
		#endregion

		#region GetOrderSummary

		/// <summary>
		/// Builds a per-product price table. LinePrice = Quantity × UnitPrice and Price = LinePrice
		/// + FixFee are computed by the DataTable itself. A quantity-priced order gives one row for
		/// the order's product. A print order aggregates its lines by product. A composition gives
		/// one row whose UnitPrice is the whole per-copy price.
		/// </summary>
		public DataTable GetOrderSummary()
		{
			DataSet ds = new DataSet();
			DataTable dt = ds.Tables.Add();
			dt.Columns.Add("Product", typeof(Guid));
			dt.Columns.Add("Code", typeof(string));
			dt.Columns.Add("Description", typeof(string));
			dt.Columns.Add("Quantity", typeof(int));
			dt.Columns.Add("UnitPrice", typeof(decimal));
			dt.Columns.Add("FixFee", typeof(decimal));
			dt.Columns.Add("LinePrice", typeof(decimal), "Quantity * UnitPrice");
			dt.Columns.Add("Price", typeof(decimal), "Quantity * UnitPrice + FixFee");

			if(IgnorePrice)
			{
				if(product != null)
				{
					DataRow row = dt.NewRow();
					row["Product"] = product.Oid;
					row["Code"] = product.Code;
					row["Description"] = product.Description;
					row["Quantity"] = quantity;
					row["UnitPrice"] = product.GetPriceByQuantity(quantity, productType) + GetAdditionalUnitPrice();
					row["FixFee"] = product.GetFixFeeByQuantity(quantity, productType);
					dt.Rows.Add(row);
				}
			}
			else
			{
				if(!IsComposition)
				{
					foreach(OrderLine line in GetOrderLines(null))
					{
						Product product = line.Product;

						// Lines flagged IgnorePrice, such as the receipt line, are left out.
						if(product != null && !(line.IgnorePrice))
						{
							DataRow row = null;
							foreach(DataRow checkRow in dt.Rows)
							{
								Guid checkProduct = (Guid)checkRow["Product"];
								if(checkProduct == product.Oid)
								{
									row = checkRow;
									break;
								}
							}
							if(row == null)
							{
								row = dt.NewRow();
								row["Product"] = product.Oid;
								row["Code"] = product.Code;
								row["Description"] = product.Description;
								row["Quantity"] = 0;
								row["UnitPrice"] = 0;
								row["FixFee"] = 0;
								dt.Rows.Add(row);
							}
							// Unit price and fee are recomputed from the running total, so tiered
							// prices apply to the product's full quantity. Lines of 10 and 15 give
							// one row with quantity 25, priced at the tier for 25.
							int quantity = Convert.ToInt32(row["Quantity"]) + line.Quantity;
							row["Quantity"] = quantity;
							row["UnitPrice"] = product.GetPriceByQuantity(quantity, productType) + GetAdditionalUnitPrice();
							row["FixFee"] = product.GetFixFeeByQuantity(quantity, productType);
						}
					}
				}
				else
				{
					if(product != null)
					{
						DataRow row = dt.NewRow();
						row["Product"] = product.Oid;
						row["Code"] = product.Code;
						row["Description"] = product.Description;
						row["Quantity"] = quantity;
						// For compositions this column holds the whole per-copy price, so Price =
						// copies × that + CompositionFixFee.
						row["UnitPrice"] = this.OrderLines.Count * product.GetPriceByQuantity(this.OrderLines.Count, productType) + GetAdditionalUnitPrice() + product.GetFixFeeByQuantity(this.OrderLines.Count, productType);
						row["FixFee"] = product.CompositionFixFee;
						dt.Rows.Add(row);
					}
				}
			}
			
			// When fees are not summed, the single fee from CalcAndGetFixFee goes on the first row
			// and every other row gets zero.
			if(Settings.Current.FixFeeType != FixFeeType.Sum && dt.Rows.Count > 0)
			{
				foreach(DataRow row in dt.Rows)
				{
					row["FixFee"] = 0;
				}
				dt.Rows[0]["FixFee"] = CalcAndGetFixFee();
			}

			return dt;
		}

		#endregion

		#region CanChangePrints

		public bool CanChangePrints()
		{
			// Only Created and Completed orders can still be edited.
			return status == OrderStatus.Completed || status == OrderStatus.Created;
		}

		#endregion

		#region CanChangeProducts

		/// <summary>
		/// Products may change only on an editable order whose number is a multiple of 10 and has
		/// no order at number + 1. Order 1250 with an existing 1251 returns false; 1251 itself
		/// always returns false.
		/// </summary>
		public bool CanChangeProducts()
		{
			if(!CanChangePrints())
			{
				return false;
			}
			if(this.OrderNumber % 10 > 0)
			{
				return false;
			}
			int newOrderNumber = this.OrderNumber + 1;
			if(FindByOrderNumber(newOrderNumber) != null)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region IsCandidateOrderFolder

		/// <summary>
		/// A candidate is an existing directory with the extension ".COM" (case-sensitive) and no
		/// IMPORTED marker file. RequestExportableFolder builds names of this form.
		/// </summary>
		public static bool IsCandidateOrderFolder(string path)
		{
			if(Directory.Exists(path))
			{
				string extension = System.IO.Path.GetExtension(path);
				string importedFile = System.IO.Path.Combine(path, "IMPORTED");
				return
					extension.Equals(".COM") && 
					!File.Exists(importedFile);
			}
			return false;
		}

		#endregion

		#region CheckOrderIntegrity
		
		/// <summary>
		/// Only checks that Order.xml exists; its content is not validated here.
		/// </summary>
		public static void CheckOrderIntegrity(string path)
		{
			string orderFileName = System.IO.Path.Combine(path, "Order.xml");
			if(!File.Exists(orderFileName))
			{
				throw new Exception("L'ordine non può essere importato perché manca il file Order.xml.");
			}
		}

		#endregion

		#region FillOrderByOrderInfo

		/// <summary>
		/// Both paths are made absolute, which resolves ".." segments. A separator is appended to
		/// the folder, so C:\a does not match C:\ab\x. The comparison ignores case. An empty folder
		/// means the current directory.
		/// </summary>
		private static bool IsFileInFolder(string folder, string filePath)
		{
			string folderFullPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if(!folderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				folderFullPath += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(filePath).StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Copies OrderInfo into the order. Shop and product codes are resolved; unresolved ones
		/// are recorded once each in result and make the return value true. Customer data overrides
		/// the file's card, name and phone, and the shop's card overrides both. The order's product
		/// comes from the file, else from the first line with a known product. Any line product
		/// flagged ImportAsAdjust puts the whole order in Adjust; otherwise the status is
		/// Completed.
		/// </summary>
		private static bool FillOrderByOrderInfo(Order order, OrderInfo orderInfo, GetOrdersResult result)
		{
			bool hasUnknown = false;
			OrderStatus finalStatus = OrderStatus.Completed;
			order.OrigOid = orderInfo.Oid;
			order.ShopCode = orderInfo.ShopCode;
			order.Shop = ValnoRa.DiLand.Domain.Shop.FindShopByCodeOrAlias(orderInfo.ShopCode);
			if(order.Shop == null && CommonHelper.IsValidString(order.ShopCode))
			{
				if(!result.UnknownShops.Contains(orderInfo.ShopCode))
				{
					result.UnknownShops.Add(orderInfo.ShopCode);
				}
				hasUnknown = true;
			}
			// The "INTERNET" shop code match is case-sensitive here. A Normal product type is
			// rewritten to Internet, changing orderInfo as well.
			if (orderInfo.ShopCode == "INTERNET" && orderInfo.ProductType == ProductType.Normal)
			{
				orderInfo.ProductType = ProductType.Internet;
			}
			order.ProductType = orderInfo.ProductType;
			if(order.FromInternet && CommonHelper.IsValidString(orderInfo.CustomerCode))
			{
				order.Customer = ValnoRa.DiLand.Domain.Customer.FindOrCreateCustomerByInternetCode(orderInfo.CustomerCode);
				// A customer found or created by internet code gets the order name only when its
				// first name field is blank.
				if(!CommonHelper.IsValidString(order.Customer.Name1))
				{
					order.Customer.Name1 = orderInfo.OrderName;
					order.Customer.Save();
				}
			}
			order.OrderNumber = orderInfo.OrderNumber;
			order.OrderDate = orderInfo.OrderDate;
			order.Quantity = orderInfo.Quantity;
			
			if(order.Customer != null)
			{
				order.Card = order.Customer.Card;
				order.OrderName = order.Customer.FullName;
				order.PhoneNumber = order.Customer.PhoneNumber;
			}
			else
			{
				order.Card = orderInfo.Card;
				order.OrderName = orderInfo.OrderName;
				order.PhoneNumber = orderInfo.PhoneNumber;
			}
			
			order.ApplyAutoCorrection = orderInfo.ApplyAutoCorrection;
			order.PrintType = orderInfo.PrintType;
			order.OrigPrice = CommonHelper.ConvertCentsToEuro(orderInfo.OrigPrice);
			order.ServicePrice = CommonHelper.ConvertCentsToEuro(orderInfo.ServicePrice);
			order.OrderType = orderInfo.OrderType;
			order.Notes = orderInfo.Notes;
			order.VideoDuration = orderInfo.VideoDuration;
			order.VideoTransitionType = orderInfo.VideoTransitionType;
			
			order.PaymentMode = orderInfo.Payment;
			order.ShippingMode = orderInfo.Shipping;

			order.CompositionBackground = orderInfo.CompositionBackground;
			order.CompositionGadgetColor = orderInfo.CompositionGadgetColor;
			order.CompositionGadgetSize = orderInfo.CompositionGadgetSize;
			order.CompositionGadgetGraphics = orderInfo.CompositionGadgetGraphics;
			order.CompositionGadgetEffect = orderInfo.CompositionGadgetEffect;
			order.CompositionCover = orderInfo.CompositionCover;
			order.CompositionStyleName = orderInfo.CompositionStyleName;

			if(order.Shop != null && CommonHelper.IsValidString(order.Shop.Card))
			{
				order.Card = order.Shop.Card;
			}

			if(CommonHelper.IsValidString(orderInfo.Product))
			{
				order.Product = Product.GetProductByCode(orderInfo.Product);
			}

			order.ShopName1 = orderInfo.ShopName1;
			order.ShopName2 = orderInfo.ShopName2;
			order.ShopAddress = orderInfo.ShopAddress;
			order.ShopPostalCode = orderInfo.ShopPostalCode;
			order.ShopCity = orderInfo.ShopCity;
			order.ShopProvince = orderInfo.ShopProvince;
			order.ShopPhoneNumber = orderInfo.ShopPhoneNumber;
			order.ShopFaxNumber = orderInfo.ShopFaxNumber;
			order.ShopWebSite = orderInfo.ShopWebSite;
			order.ShopMail = orderInfo.ShopMail;

			if(orderInfo.OrderLines != null)
			{
				foreach(OrderLineInfo orderLineInfo in orderInfo.OrderLines)
				{
                    if (orderInfo.ProductType == ProductType.InternetEvents)
                    {
                        // Internet event files are copied in from the events folder under a new
                        // GUID name, but only when the resolved path is inside that folder and
                        // exists. Otherwise the name from the file is used as is.
                        string hotEventAbsoluteFileName = Path.Combine(Settings.Current.InternetEventsFolder, orderLineInfo.FileName);
                        if (IsFileInFolder(Settings.Current.InternetEventsFolder, hotEventAbsoluteFileName) && File.Exists(hotEventAbsoluteFileName))
                        {
                            string localFileName = Convert.ToString(Guid.NewGuid()) + ".jpg";
                            File.Copy(hotEventAbsoluteFileName, Path.Combine(order.GetImagesFolder(), localFileName), true);
                            orderLineInfo.FileName = localFileName;
                        }
                    }

                    OrderLine orderLine = new OrderLine();
					// Only the file name part is kept, so the line refers to a file in the order's
					// own folder.
					orderLine.LocalFileName = Path.GetFileName(orderLineInfo.FileName);
					orderLine.OrigFileName = orderLineInfo.OriginalFileName;

					// Video lines skip product lookup, so they never add unknown products.
					if(order.OrderType != OrderType.Video)
					{
						orderLine.Product = ValnoRa.DiLand.Domain.Product.FindProductByCodeOrAlias(orderLineInfo.Product);
						if(orderLine.Product == null)
						{
							if(!result.UnknownProducts.Contains(orderLineInfo.Product))
							{
								result.UnknownProducts.Add(orderLineInfo.Product);
							}
							hasUnknown = true;
						}
						if(orderLine.Product != null)
						{
							Product product = orderLine.Product;
							if(product.ImportAsAdjust)
							{
								finalStatus = OrderStatus.Adjust;
							}
							if(order.Product == null)
							{
								order.Product = orderLine.Product;
							}
						}
					}
					orderLine.Quantity = orderLineInfo.Quantity;
					orderLine.Position = orderLineInfo.Position;
					orderLine.PageBackground = orderLineInfo.PageBackground;
					orderLine.PageTemplateId = orderLineInfo.PageTemplateId;

					if(orderLineInfo.PageImages != null)
					{
						foreach(OrderPageImageInfo pageImageInfo in orderLineInfo.PageImages)
						{
							OrderPageImage pageImage = new OrderPageImage();
							pageImage.PageItemId = pageImageInfo.PageItemId;
							pageImage.FileName = pageImageInfo.FileName;
							pageImage.Mask = pageImageInfo.Mask;
							pageImage.Angle = pageImageInfo.Angle;
							orderLine.PageImages.Add(pageImage);
						}
					}
					
					if(orderLineInfo.PageTexts != null)
					{
						foreach(OrderPageTextInfo pageTextInfo in orderLineInfo.PageTexts)
						{
							OrderPageText pageText = new OrderPageText();
							pageText.PageItemId = pageTextInfo.PageItemId;
							pageText.Content = pageTextInfo.Content;
							orderLine.PageTexts.Add(pageText);
						}
					}

					order.OrderLines.Add(orderLine);
				}
				// Runs after the lines are added; a receipt image in the order folder becomes an
				// extra line.
				order.AddReceiptIfExists();
			}
			order.Status = finalStatus;

			return hasUnknown;
		}

		#endregion

		#region LoadFromFolder

		/// <summary>
		/// Under the import lock, a candidate folder is imported only when no order with its
		/// OrigOid exists yet. Unknown shops or products discard the new order and leave the source
		/// folder untouched, so it stays a candidate for a later try. Otherwise the folder is
		/// copied under the new Oid and the order saved. If all image files exist, the source is
		/// marked or deleted, and the order is exploded, exported to the lab and reported. Any
		/// exception removes the new order and is rethrown.
		/// </summary>
		public static void LoadFromFolder(string folder, LoadFromFolderPostOperation postOperation, GetOrdersResult result)
		{
			lock(LoadFromFolderLockObject)
			{
				if(IsCandidateOrderFolder(folder))
				{
					CheckOrderIntegrity(folder);
					
					DirectoryInfo dirInfo = new DirectoryInfo(folder);
					string orderFileName = System.IO.Path.Combine(folder, "Order.xml");
					OrderInfo orderInfo = 
						(OrderInfo)CommonHelper.DeserializeFromXmlFile(typeof(OrderInfo), orderFileName);
					// The true argument also matches orders marked deleted, so a deleted import is
					// not brought back.
					Order order = Session.DefaultSession.FindObject(typeof(Order), new BinaryOperator("OrigOid", orderInfo.Oid), true) as Order;
					if(order == null)
					{
						Guid newOid = Guid.NewGuid();
						string orderOid = orderInfo.Oid.ToString();
						order = new Order();
						try
						{
							order.Oid = newOid;

							bool hasUnknown = FillOrderByOrderInfo(order, orderInfo, result);
							if(!hasUnknown)
							{
								// The copy goes to the same path that Folder returns for the new
								// Oid.
								string orderDest = System.IO.Path.Combine(Settings.Current.OrderFolder, Convert.ToString(newOid));
								CommonHelper.CopyDirectory(folder, orderDest);
								CommonHelper.ApplyFileAttributes(orderDest, FileAttributes.Normal);

								order.CalcFixFee();
								order.Unread = true;
								order.Save();
								order.Save();

								// CanProcess checks that every referenced image file exists in the
								// copied folder.
								if(order.CanProcess())
								{
									if(postOperation == LoadFromFolderPostOperation.SetAsImported)
									{
										ValnoRa.Common.CommonHelper.CreateNullFile(System.IO.Path.Combine(folder, "IMPORTED"));
									}
									else if(postOperation == LoadFromFolderPostOperation.Delete)
									{
										CommonHelper.ForceDeleteDirectory(folder);
									}

									// Explode returns the order itself, or the top-level orders
									// split from it after deleting this one.
									ArrayList orders = order.Explode();

									// Internet orders take their computed total as the original
									// price. This comparison ignores case.
									if(String.Compare(orderInfo.ShopCode, "INTERNET", true) == 0)
									{
										foreach(Order child in orders)
										{
											child.OrigPrice = child.TotalPrice;
											child.Save();
										}
									}

									
									foreach(Order parentOrder in orders)
									{
										if(ValnoRa.DiLand.Domain.Settings.Current.FotoLabEnabled)
										{
											parentOrder.ExportOrderToFotoLab(false);
										}
										result.ImportedOrders.Add(parentOrder);
									}
								}
								else
								{
									// The order is already saved at this point; the catch below
									// removes it before rethrowing.
									throw new Exception("L'ordine non può essere importato perché ci sono file mancanti.");
								}
							}
							else
							{
								order.DeleteIfNeed();
							}
						}
						catch
						{
							order.DeleteIfNeed();
							throw;
						}
					}
				}
			}
		}

		#endregion

		#region RequestExportableFolder

		/// <summary>
		/// Picks the local or remote export root and builds
		/// yyyy_MM_dd_HHmm_&lt;shop&gt;_&lt;NAME&gt;_&lt;number&gt;.COM. When that folder already
		/// exists, an underscore and a new GUID are appended through AppendSuffixToFileName.
		/// </summary>
		public string RequestExportableFolder(bool local)
		{
			string basePath = null;
			if(local)
			{
				basePath = Settings.Current.OrdersLocalFolder;
			}
			else
			{
				basePath = Settings.Current.OrdersRemoteFolder;
			}
			string result = System.IO.Path.Combine(
				basePath,
				GetExportableFolderName());
			result += ".COM";
			if(Directory.Exists(result))
			{
				result = CommonHelper.AppendSuffixToFileName(result, "_" + Guid.NewGuid().ToString());
			}
			return result;
		}

		#endregion

		#region GetPurgedOrderNameForFolder

		public string GetPurgedOrderNameForFolder()
		{
			// Purged with an underscore and no extra characters, then upper-cased for use in
			// folder names.
			return CommonHelper.PurgeString(this.OrderName, '_', new char[0]).ToUpper();
		}

		#endregion

		#region GetProductsInOrderAsString

		/// <summary>
		/// Joins product descriptions with ", " in line order.
		/// </summary>
		private string GetProductsInOrderAsString()
		{
			string result = String.Empty;
			foreach(Product product in GetProductsInOrder())
			{
				if(result.Length > 0)
				{
					result += ", ";
				}
				result += product.Description;
			}
			return result;
		}

		#endregion

		#region UpdateOrdersFile

		/// <summary>
		/// Writes one section, named after the export folder, to Orders.ini in the given folder and
		/// returns the reader. Compressed is always 0. ProcessedOn is the current time in the
		/// current culture's format. The product keys come from the first line, whose product must
		/// not be null. The OrderNumber key holds DisplayedNumber, not the numeric order number.
		/// </summary>
		public IniReader UpdateOrdersFile(string folder, string folderName, bool zipOrder)
		{
			string ordersFile = System.IO.Path.Combine(folder, "Orders.ini");
			IniReader ordersIni = new IniReader(ordersFile);
			
			ordersIni.Write(folderName, "OrderId", Convert.ToString(this.Oid));
			ordersIni.Write(folderName, "OrderDate", this.OrderDate.ToString("g"));
			ordersIni.Write(folderName, "OrderName", this.OrderName);
			ordersIni.Write(folderName, "PhoneNumber", this.PhoneNumber);
			ordersIni.Write(folderName, "Compressed", 0);
			ordersIni.Write(folderName, "ZipRequired", zipOrder);
			ordersIni.Write(folderName, "ProcessedOn", DateTime.Now.ToString());
			ordersIni.Write(folderName, "TotalFiles", this.CountOrderImages());
			ordersIni.Write(folderName, "Quantity", GetOrderQuantity());

			if(OrderLines != null && OrderLines.Count > 0)
			{
				OrderLine line = (OrderLine)OrderLines[0];
				ordersIni.Write(folderName, "Product", GetProductsInOrderAsString());
				ordersIni.Write(folderName, "ProductHeight", line.Product.CompressionHeight);
				ordersIni.Write(folderName, "ProductWidth", line.Product.CompressionWidth);
			}

			ordersIni.Write(folderName, OrderNumberValueName, DisplayedNumber);
			ordersIni.Write(folderName, "Confirmed", Settings.Current.AutoConfirm);

			return ordersIni;
		}

		#endregion

		#region GetExportableFolderName

		private string GetExportableFolderName()
		{
			string formatString = "{0:yyyy_MM_dd_HHmm}_{1}_{2}_{3}";
			// The date prefix matches the yyyy_MM_dd check that DeleteOrderFolderByNoOfDays uses
			// for pruning.
			return string.Format(formatString, this.OrderDate, Settings.Current.ShopCode, GetPurgedOrderNameForFolder(), orderNumber);
		}

		#endregion

		#region CreateOrderInfo

		/// <summary>
		/// Shop code and shop details come from this machine's Settings, not from the order's own
		/// shop fields. OrigPrice carries the current TotalPrice in cents. Lines are left empty;
		/// Export fills them in.
		/// </summary>
		private OrderInfo CreateOrderInfo()
		{
			OrderInfo result = new OrderInfo();
			
			result.Oid = this.Oid;
			result.ShopCode = Settings.Current.ShopCode;
			result.OrderNumber = orderNumber;
			result.OrderDate = orderDate;
			result.Quantity = quantity;
			result.Card = card;
			result.OrderName = orderName;
			result.PhoneNumber = phoneNumber;
			result.ApplyAutoCorrection = applyAutoCorrection;
			result.PrintType = printType;
			result.OrigPrice = CommonHelper.ConvertEuroToCents(this.TotalPrice);
			result.ProductType = productType;
			result.OrderType = orderType;
			result.VideoDuration = videoDuration;
			result.VideoTransitionType = videoTransitionType;

			result.CompositionBackground = compositionBackground;
			result.CompositionGadgetColor = this.CompositionGadgetColor;
			result.CompositionGadgetSize = this.CompositionGadgetSize;
			result.CompositionGadgetGraphics = this.CompositionGadgetGraphics;
			result.CompositionGadgetEffect = this.CompositionGadgetEffect;
			result.CompositionCover = compositionCover;
			result.CompositionStyleName = compositionStyleName;

			result.ShopName1 = Settings.Current.ShopName1;
			result.ShopName2 = Settings.Current.ShopName2;
			result.ShopAddress = Settings.Current.ShopAddress;
			result.ShopPostalCode = Settings.Current.ShopPostalCode;
			result.ShopCity = Settings.Current.ShopCity;
			result.ShopProvince = Settings.Current.ShopProvince;
			result.ShopPhoneNumber = Settings.Current.ShopPhoneNumber;
			result.ShopFaxNumber = Settings.Current.ShopFaxNumber;
			result.ShopWebSite = Settings.Current.ShopWebSite;
			result.ShopMail = Settings.Current.ShopMail;

			return result;
		}

		#endregion

		#region SavePageImageSize

		/// <summary>
		/// Records the reduced width and height under a section named after the image file in
		/// Images.ini.
		/// </summary>
		private void SavePageImageSize(OrderPageImage pageImage, string exportableFolder)
		{
			if(pageImage != null)
			{
				Rectangle imageSize = pageImage.GetReducedRect();
				IniReader iniReader = new IniReader(Path.Combine(exportableFolder, "Images.ini"));
				string section = pageImage.FileName;
				iniReader.Write(section, "W", imageSize.Width);
				iniReader.Write(section, "H", imageSize.Height);
			}
		}

		#endregion

		#region Export

		/// <summary>
		/// Command-file images are prepared first; a stop request returns false, which
		/// ProcessWorkingOrder treats as halted. Everything is written to a ".TMP" sibling and
		/// renamed to the ".COM" name at the end. IsCandidateOrderFolder only accepts ".COM", so
		/// readers never see a half-written export.
		/// </summary>
		public bool Export(WaitHandle stopEvent)
		{
            PrepareAllImagesFromCommandFiles(stopEvent);
			if(IsProcessTerminating(stopEvent))
				return false;

			OrderInfo orderInfo = CreateOrderInfo();
			ArrayList orderLines = new ArrayList();

			string exportableFolder = RequestExportableFolder(this.local);
			string tempExportableFolder = Path.ChangeExtension(exportableFolder, ".TMP");
            CommonHelper.CreateDirectoryIfNeed(tempExportableFolder);

			foreach(OrderLine orderLine in OrderLines)
			{
				OrderLineInfo orderLineInfo = new OrderLineInfo();
				orderLineInfo.Oid = orderLine.Oid;
				orderLineInfo.FileName = Path.GetFileName(orderLine.FileName);
				orderLineInfo.OriginalFileName = orderLine.OrigFileName;
				if(orderLine.Product != null)
				{
					orderLineInfo.Product = orderLine.Product.GetCodeToExport();
				}
				orderLineInfo.Quantity = orderLine.Quantity;
				orderLineInfo.Position = orderLine.Position;
				orderLineInfo.PageTemplateId = orderLine.PageTemplateId;
				orderLineInfo.PageBackground = orderLine.PageBackground;
				orderLines.Add(orderLineInfo);
				string origFile = orderLine.FileName;
				// Missing line files are skipped, but Order.xml still lists them.
				if(System.IO.File.Exists(origFile))
				{
					string destFile = System.IO.Path.Combine(tempExportableFolder, System.IO.Path.GetFileName(origFile));
				    System.IO.File.Copy(origFile, destFile, true);
				}

				if(orderLine.PageImages != null)
				{
					ArrayList pageImages = new ArrayList();
					foreach(OrderPageImage pageImage in orderLine.PageImages)
					{
						// Only valid page images are copied and listed, each with its size
						// recorded in Images.ini.
						if(pageImage.IsValid())
						{
							OrderPageImageInfo pageImageInfo = new OrderPageImageInfo();
							pageImageInfo.PageItemId = pageImage.PageItemId;
							pageImageInfo.FileName = pageImage.FileName;
							pageImageInfo.Mask = pageImage.Mask;
							pageImageInfo.Angle = pageImage.Angle;
							origFile = pageImage.FilePath;
							string destFile = System.IO.Path.Combine(tempExportableFolder, System.IO.Path.GetFileName(origFile));
							System.IO.File.Copy(origFile, destFile, true);
							SavePageImageSize(pageImage, tempExportableFolder);
							pageImages.Add(pageImageInfo);
						}
					}
					if(pageImages.Count > 0)
					{
						orderLineInfo.PageImages = (OrderPageImageInfo[])pageImages.ToArray(typeof(OrderPageImageInfo));
					}
				}

				if(orderLine.PageTexts != null)
				{
					ArrayList pageTexts = new ArrayList();
					foreach(OrderPageText pageText in orderLine.PageTexts)
					{
						if(pageText.IsValid())
						{
							OrderPageTextInfo pageTextInfo = new OrderPageTextInfo();
							pageTextInfo.PageItemId = pageText.PageItemId;
							pageTextInfo.Content = pageText.Content;
							pageTexts.Add(pageTextInfo);
						}
					}
					if(pageTexts.Count > 0)
					{
						orderLineInfo.PageTexts = (OrderPageTextInfo[])pageTexts.ToArray(typeof(OrderPageTextInfo));
					}
				}
			}

			orderInfo.OrderLines = (OrderLineInfo[])orderLines.ToArray(typeof(OrderLineInfo));

			string orderFile = System.IO.Path.Combine(tempExportableFolder, "Order.xml");
			CommonHelper.SerializeToXmlFile(orderInfo, orderFile);

			string folderName = new DirectoryInfo(exportableFolder).Name;

			// Orders.ini is always updated in the remote folder, even for a local export, in a
			// section named after the final folder name.
			UpdateOrdersFile(Settings.Current.OrdersRemoteFolder, folderName, false);

			// RequestExportableFolder has already picked an unused target name for this move.
			Directory.Move(tempExportableFolder, exportableFolder);

			return true;
		}

		#endregion

		#region CalcAndGetFixFee

		/// <summary>
		/// Compositions and quantity-priced orders carry no fixed fee. When fees are not summed, a
		/// working order gets the parent's fee only if it has the parent's own number, and zero
		/// otherwise. Every other order merges line quantities per product (P:10, P:5, Q:4 give
		/// P:15, Q:4) and passes them to GetTotalFixFeeByProducts.
		/// </summary>
		private decimal CalcAndGetFixFee()
		{
			if(IsComposition || IgnorePrice)
				return 0;
			
			if(IsWorkingOrder() && Settings.Current.FixFeeType != FixFeeType.Sum)
			{
				if(OrderNumber == parentOrder.OrderNumber)
				{
					return this.parentOrder.fixFee;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				Hashtable productsQuantities = new Hashtable();

				foreach(OrderLine line in OrderLines)
				{
					Product product = line.Product;
					if(product != null)
					{
						if(productsQuantities.Contains(product))
						{
							int quantity = Convert.ToInt32(productsQuantities[product]);
							quantity += line.Quantity;
							productsQuantities[product] = quantity;
						}
						else
						{
							productsQuantities.Add(product, line.Quantity);
						}
					}
				}

				return GetTotalFixFeeByProducts(productsQuantities, productType);
			}
		}

		#endregion
		
		#region CalcFixFee

		public void CalcFixFee()
		{
			// Stores the fee; Recalc adds it to the total where it applies.
			fixFee = CalcAndGetFixFee();
		}

		#endregion

		#region GetWorkingFolder

		public string GetWorkingFolder(string name)
		{
			// The subfolder is created under the order folder on first request.
			string folder = System.IO.Path.Combine(this.Folder, name);
			CommonHelper.CreateDirectoryIfNeed(folder);
			return folder;
		}

		#endregion

		#region CreateVideoWorkerThread

		/// <summary>
		/// Copies each line with a positive quantity into VideoImages, numbered from 1 through
		/// ComposeOrigFileName. Music files with the .msc extension are copied beside them with an
		/// .mp3 extension. The worker is then set up to write video.mpg in the BURN folder.
		/// </summary>
		public VideoWorkerThread CreateVideoWorkerThread()
		{
			string videoName = System.IO.Path.Combine(this.BurnFolder, "video.mpg");
			string imagesFolder = GetWorkingFolder("VideoImages");
			int i = 0;
			foreach(OrderLine orderLine in GetOrderLines(null))
			{
				if(orderLine.Quantity > 0)
				{
					i++;
					string origFileName = orderLine.ComposeOrigFileName(imagesFolder, i);
					File.Copy(orderLine.FileName, origFileName, true);
				}
			}
            foreach(string musicFileName in Directory.GetFiles(this.Folder, "*.msc"))
			{
				string videoMusicFileName = Path.Combine(imagesFolder, Path.GetFileName(musicFileName));
				string copiedMusicFileName = Path.ChangeExtension(videoMusicFileName, ".mp3");
				File.Copy(musicFileName, copiedMusicFileName, true);
			}

			return new VideoWorkerThread(videoName, imagesFolder, this.videoDuration, this.videoTransitionType);
		}

		#endregion
		
		#region GetOrderPageImages
		
		public ArrayList GetOrderPageImages()
		{
			// Collects all non-empty page images and sorts them by position.
			ArrayList result = new ArrayList();
			foreach(OrderLine line in GetOrderLines(null))
			{
				foreach(OrderPageImage pageImage in line.GetPageImages())
				{
					if(!pageImage.IsEmpty())
					{
						result.Add(pageImage);
					}
				}
			}
			result.Sort(new OrderPageImagePositionComparer());
			return result;
		}
		
		#endregion

		#region GetOrderImages

		/// <summary>
		/// Restituisce tutti i FileName riferiti all'ordine
		/// </summary>
		public IList GetOrderImages()
		{
			// Compositions list the file paths of non-empty page images; other orders list each
			// line's file name, zero-quantity lines included.
			IList result = new ArrayList();
			foreach(OrderLine line in GetOrderLines(null))
			{
				if(IsComposition)
				{
					foreach(OrderPageImage pageImage in line.GetPageImages())
					{
						if(!pageImage.IsEmpty())
						{
							result.Add(pageImage.FilePath);
						}
					}
				}
				else
				{
					result.Add(line.FileName);
				}
			}
			return result;
		}

		#endregion

		#region CountOrderImages

		public int CountOrderImages()
		{
			return GetOrderImages().Count;
		}

		#endregion

		#region CanProcess

		public bool CanProcess()
		{
			// An order with no lines cannot be processed, and neither can one with any referenced
			// image file missing.
			if(this.OrderLines != null && this.OrderLines.Count > 0)
			{
				foreach(string fileName in GetOrderImages())
				{
					if(!System.IO.File.Exists(fileName))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		#endregion

		#region CanProcessByStatus

		public bool CanProcessByStatus()
		{
			// Adjust and Completed are the only statuses that may be processed.
			return status == OrderStatus.Adjust || Status == OrderStatus.Completed;
		}

		#endregion

		#region ExportImages

		/// <summary>
		/// Copies every print into a folder named "&lt;number&gt; - &lt;name&gt;", or just
		/// "&lt;number&gt;" when there is no name, with a subfolder per product description. A
		/// running index numbers the copies across lines: a line of quantity 2 followed by one of
		/// quantity 1 gives files 1, 2 and 3.
		/// </summary>
		public void ExportImages(string path)
		{
			OrderLines.Reload();

			string pathName = orderNumber.ToString();
			if(CommonHelper.IsValidString(orderName))
			{
				pathName += " - " + orderName;
			}
			string orderPath = System.IO.Path.Combine(path, pathName);

			int i = 0;
			foreach(OrderLine orderLine in GetOrderLines(null))
			{
				for(int j = 0; j < orderLine.Quantity; j++)
				{
					i++;
					string destPath = orderPath;
					Product product = orderLine.Product;
					if(product != null)
					{
						destPath = Path.Combine(orderPath, product.Description);
					}
					CommonHelper.CreateDirectoryIfNeed(destPath);
					File.Copy(orderLine.FileName, orderLine.ComposeOrigFileName(destPath, i), true);
				}
			}
		}

		#endregion

		#region GetOrderCard

		private string GetOrderCard()
		{
			// The order's own card wins, then the customer's card, then an empty string.
			if(CommonHelper.IsValidString(card))
			{
				return card;
			}
			else if(customer != null && CommonHelper.IsValidString(customer.Card))
			{
				return customer.Card;
			}
			else
			{
				return string.Empty;
			}
		}

		#endregion

		#region GetOrderProductFlCode

		private string GetOrderProductFlCode()
		{
			// A burn product gives its own lab number. Otherwise the first line with a product, in
			// collection order, decides.
			if(product != null && product.IsBurn)
			{
				return product.GetFotoLabNo(productType);
			}
			else
			{
				if(OrderLines != null && OrderLines.Count > 0)
				{
					foreach(OrderLine orderLine in GetOrderLines(null))
					{
						if(orderLine.Product != null)
						{
							return orderLine.Product.GetFotoLabNo(productType);
						}
					}
				}
			}
			return string.Empty;
		}

		#endregion

		#region GetOrderProduct

		private Product GetOrderProduct()
		{
			// The order's product, else the first line product in collection order, else null.
			if(product != null)
			{
				return product;
			}
			else
			{
				if(OrderLines != null && OrderLines.Count > 0)
				{
					foreach(OrderLine orderLine in GetOrderLines(null))
					{
						if(orderLine.Product != null)
						{
							return orderLine.Product;
						}
					}
				}
			}
			return null;
		}

		#endregion

		#region ExportOrderToFotoLab

		/// <summary>
		/// Appends one tab-separated line of thirteen fields to the local lab orders file, then
		/// flushes that file to the shared folder. The first field is the number rounded down to a
		/// multiple of 10 and the second the full number: 1252 gives 1250 and 1252. The shop field
		/// holds the host name and the price is in cents. The file is closed before the flush,
		/// which moves it.
		/// </summary>
		public void ExportOrderToFotoLab(bool processed)
		{
			lock(ExportToFotoLabLockObject)
			{
				string orderPath = Settings.Current.FotoLabOrdersPath;
				StreamWriter stWriter = new StreamWriter(orderPath, true );
				try
				{
					int orderNumber = this.orderNumber - (this.orderNumber % 10);
					string cash = string.Empty;
					string shopCode = Dns.GetHostName();
					string productFlCode = GetOrderProductFlCode(); //prod
					int quantity = GetOrderQuantity();
					int price = CommonHelper.ConvertEuroToCents(TotalPrice);
					string imported = processed ? "S" : "N";
					string printNow = (PrintNow() ? "S" : "N");
					// A new DateTimeFormatInfo uses invariant settings, so the date and time text
					// does not depend on the machine's culture.
					DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
					string orderDate = this.OrderDate.ToString("yyyy/MM/dd", dateTimeFormatInfo);
					string orderTime = this.OrderDate.ToString("HH:mm:ss", dateTimeFormatInfo);
					stWriter.WriteLine(
						"{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}",
						orderNumber,
						OrderNumber,
						cash,
						GetOrderCard(),
						orderName,
						productFlCode,
						quantity,
						price,
						shopCode,
						printNow,
						imported,
						orderDate,
						orderTime);
					stWriter.Flush();
				}
				finally
				{
					stWriter.Close();
				}
				FlushFotoLabOrdersToSharedFolder();
			}
		}

		#endregion

		#region PrintNow

		private bool PrintNow()
		{
			// Burn products always print now. Otherwise the product's default output profile
			// decides, and with no product or profile the answer is false.
			if(product != null)
			{
				if(product.IsBurn)
				{
					return true;
				}
				ValnoRa.DiLand.OutputProfiles.OutputProfile outputProfile = product.FindDefaultOutputProfile();
				if(outputProfile != null)
				{
					return outputProfile.PrintNow();
				}
			}
			return false;
		}

		#endregion

		#region GetImagesFolder

		public string GetImagesFolder()
		{
			// Working orders keep their images in the parent's folder.
			if(IsAcquisitionOrder())
			{
				return this.Folder;
			}
			else
			{
				return ParentOrder.Folder;
			}
		}

		#endregion

		#region AddReceiptIfExists

		/// <summary>
		/// Looks for the receipt image in this order's folder. The line is added only when a
		/// receipt product is configured. It is flagged IgnorePrice so it adds nothing to the
		/// price.
		/// </summary>
		public void AddReceiptIfExists()
		{
			string imageFile = Path.Combine(this.Folder, "distinta_ordine.jpg");
			Product product = Settings.Current.ReceiptProduct;
			if(product != null && File.Exists(imageFile))
			{
				OrderLine orderLine = new OrderLine();
				orderLine.LocalFileName = "distinta_ordine.jpg";
				orderLine.OrigFileName = "distinta_ordine.jpg";
				orderLine.Product = product;
				orderLine.Quantity = 1;
				orderLine.IgnorePrice = true;
				this.OrderLines.Add(orderLine);
			}
		}

		#endregion

		#region RecalcLines

		public void RecalcLines()
		{
			foreach(OrderLine line in GetOrderLines(null))
			{
				line.Recalc();
			}
		}

		#endregion

		#region GenerateNewOrder

		/// <summary>
		/// Makes a reorder copy: a shallow clone with a fresh Oid and new number, set to Completed,
		/// dated now and not delivered. The folder is copied, and every line except index prints is
		/// deep-cloned. The clones are detached from the old orders and profile, so the next split
		/// chooses the profile again. Saving runs OnSaving, which reprices the copy.
		/// </summary>
		public Order GenerateNewOrder()
		{
			Order order = XpoHelper.Clone(this, false) as Order; // no deep copy
			order.Oid = Guid.NewGuid();
			order.OrderNumber = GetNewOrderNumber();
			order.Status = OrderStatus.Completed;
			order.OrderDate = DateTime.Now;
			order.DeliveryDate = DateTime.MaxValue;
			
			CommonHelper.CopyDirectory(Folder, order.Folder);

			foreach(OrderLine line in OrderLines)
			{
				if(line.IsIndexPrint)
				{
					continue;
				}
				OrderLine newLine = XpoHelper.Clone(line, true) as OrderLine;
				newLine.AcquisitionOrder = null;
				newLine.WorkingOrder = null;
				newLine.ProductOutputProfile = null;
				order.OrderLines.Add(newLine);
			}

			order.Save();

			return order;
		}

		#endregion

		#region DisposeThumbs

		public void DisposeThumbs()
		{
			foreach(OrderLine line in this.OrderLines)
			{
				line.DisposeThumb();
			}
			// Asks the helper to run garbage collection once all thumbnails are released.
			CommonHelper.CollectGC();
		}

		#endregion

		#region RefreshThumbs

		public void RefreshThumbs()
		{
			// Lines flagged for refresh have their thumbnails deleted and the flag cleared, so the
			// next use builds new ones.
			foreach(OrderLine line in GetOrderLines(null))
			{
				if(line.RefreshThumbs)
				{
					line.RefreshThumbs = false;
					line.DeleteThumbs();
				}
			}
		}

		#endregion

		#region RecalcTotal

		/// <summary>
		/// Line prices must be current before CalcFixFee reads them; Recalc relies on this order.
		/// </summary>
		public void RecalcTotal()
		{
			RecalcLines();
			CalcFixFee();
		}

		#endregion

		#region AddFile

		/// <summary>
		/// Copies the source file into the order folder as Full-&lt;guid&gt;.jpg with normal
		/// attributes. A null origFileName falls back to the source file name. The new line has
		/// quantity 1 and a thumbnail, and nothing is saved here.
		/// </summary>
		public void AddFile(string path, string origFileName, Product product)
		{
			string localName = System.Convert.ToString(Guid.NewGuid());
			string fileName = "Full-" + localName + ".jpg";
			string filePath = Path.Combine(this.Folder, fileName);
			System.IO.File.Copy(path, filePath, true);
			CommonHelper.SetFileNormal(filePath);
			OrderLine line = new OrderLine();
			
			if(origFileName == null)
			{
				line.OrigFileName = System.IO.Path.GetFileName(path);
			}
			else
			{
				line.OrigFileName = origFileName;
			}

			line.LocalFileName = fileName;
			line.Product = product;
			line.Quantity = 1;
			this.OrderLines.Add(line);
			line.GenerateThumb();
		}

		#endregion

		#region ChangeStatus
		
		/// <summary>
		/// Evita problemi di lock da parte delle istanze
		/// </summary>
		public void ChangeStatus(OrderStatus newStatus)
		{
			// Locks on the instance so concurrent status changes to the same object are applied
			// and saved one at a time.
			lock(this)
			{
				this.status = newStatus;
				this.Save();	
			}
		}

		#endregion

		#region CalcSize

		/// <summary>
		/// Sums file sizes of the lines that must be processed. FileInfo.Length throws
		/// FileNotFoundException for a missing file.
		/// </summary>
		public long CalcSize()
		{
			long result = 0;
			foreach(OrderLine orderLine in OrderLines)
			{
				if(orderLine.HasToProcess())
				{
					result += new System.IO.FileInfo(orderLine.FileName).Length;
				}
			}
			return result;
		}

		#endregion

		#region CanExplode

		public bool CanExplode()
		{
			// Requires both an allowed status and all image files on disk.
			return CanProcessByStatus() && CanProcess();
		}

		#endregion

		#region NeedExplosion

		/// <summary>
		/// Assigns default profiles first, which changes the lines, then reports whether any two
		/// lines differ in profile. The first profile seen, null included, is the reference. With
		/// profiles null, A, A, the reference becomes A at the second line, so the result is false.
		/// </summary>
		public bool NeedExplosion()
		{
			ProductOutputProfile prodOutProf = null;

			SetDefaultProductOutputProfileForLines();

			foreach(OrderLine orderLine in GetOrderLines(null))
			{
				if(prodOutProf == null)
				{
					prodOutProf = orderLine.ProductOutputProfile;
				}
				else if(prodOutProf != orderLine.ProductOutputProfile)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Explode

		/// <summary>
		/// When lines need different profiles, the order is split into Completed working orders,
		/// each made top-level with the parent's date and a copy of the folder's files. Lines are
		/// moved from their working-order link to the acquisition link. Each new order drops
		/// unreferenced images, recalculates and saves, and the original is deleted. Otherwise the
		/// list holds only this order.
		/// </summary>
		public ArrayList Explode()
		{
			ArrayList result = new ArrayList();

			if(NeedExplosion())
			{
				ProcessAcquisitionOrder(OrderStatus.Completed);

				WorkingOrders.Reload();
				foreach(Order workingOrder in WorkingOrders)
				{
					result.Add(workingOrder);
					workingOrder.ParentOrder = null;
					workingOrder.OrderDate = this.OrderDate;
					workingOrder.Save();
					CommonHelper.CopyDirectoryFiles(Folder, workingOrder.Folder);
				}

				foreach(OrderLine orderLine in GetOrderLines(null))
				{
					orderLine.AcquisitionOrder = orderLine.WorkingOrder;
					orderLine.WorkingOrder = null;
					orderLine.Save();
				}

				foreach(Order order in result)
				{
					order.ReloadChanges();
					order.PurgeOrder();
					order.RecalcTotal();
					order.Save();
				}

				ReloadChanges();
				Delete();
			}
			else
			{
				result.Add(this);
			}

			return result;
		}

		#endregion

		#region ExportAsProcessed

		/// <summary>
		/// Appends an OrderInfo with product code p.Code to ProcessedOrders.xml in the local
		/// folder. The file is renamed to .tmp while it is read and rewritten, then renamed back.
		/// </summary>
		public void ExportAsProcessed(Product p)
		{
			string localPath = Settings.Current.OrdersLocalFolder;
			string fileName = Path.Combine(localPath, ProcessedOrdersFileName);
			string tempFileName = Path.ChangeExtension(fileName, ".tmp");
			ArrayList orderInfos = new ArrayList();
			if(File.Exists(fileName))
			{
				File.Move(fileName, tempFileName);
				OrderInfo[] olds = (OrderInfo[])CommonHelper.DeserializeFromXmlFile(typeof(OrderInfo[]), tempFileName);
				orderInfos.AddRange(olds);
			}
			OrderInfo newOne = CreateOrderInfo();
			newOne.Product = p.Code;
			orderInfos.Add(newOne);
			CommonHelper.SerializeToXmlFile(orderInfos.ToArray(typeof(OrderInfo)), tempFileName);
			File.Move(tempFileName, fileName);
		}

		#endregion

		#region TryImportProcessedOrders

		/// <summary>
		/// Imports each entry of ProcessedOrders.xml that has no order yet as a Delivered order,
		/// reported to the lab when enabled. Unknown shops or products do not stop the import; the
		/// return value of FillOrderByOrderInfo is not checked. A failing order is deleted and the
		/// loop goes on. The temp file is removed at the end, and any other exception is swallowed.
		/// </summary>
		public static void TryImportProcessedOrders(string baseFolder, GetOrdersResult result)
		{
			try
			{
				string fileName = Path.Combine(baseFolder, ProcessedOrdersFileName);
				string tempFileName = Path.ChangeExtension(fileName, ".tmp");
				if(File.Exists(fileName))
				{
					File.Move(fileName, tempFileName);
					OrderInfo[] orderInfos = (OrderInfo[])CommonHelper.DeserializeFromXmlFile(typeof(OrderInfo[]), tempFileName);
					foreach(OrderInfo orderInfo in orderInfos)
					{
						Order order = Order.FindOrderByOrigOid(orderInfo.Oid);
						if(order == null)
						{
							Guid newOid = Guid.NewGuid();
							string orderOid = orderInfo.Oid.ToString();
							order = new Order();
							try
							{
								order.Oid = newOid;
								FillOrderByOrderInfo(order, orderInfo, result);
								order.Status = OrderStatus.Delivered;
								order.Save();
								if(Settings.Current.FotoLabEnabled)
								{
									order.ExportOrderToFotoLab(true);
								}
								result.ImportedOrders.Add(order);
							}
							catch
							{
								order.DeleteIfNeed();
							}
						}
					}
					CommonHelper.ForceDeleteFile(tempFileName);
				}
			}
			catch
			{
			}
		}

		#endregion

		#region GetReceiptOrderName

		public string GetReceiptOrderName()
		{
			// Falls back to the card when no name is set.
			if(CommonHelper.IsValidString(this.orderName))
			{
				return this.orderName;
			}
			else
			{
				return this.card;
			}
		}

		#endregion

		#region GetReceiptPhoneNumberDesc
		public string GetReceiptPhoneNumberDesc()
		{
			// The label is shown only when a phone number is set.
			if(CommonHelper.IsValidString(this.PhoneNumber))
			{
				return "Telefono:";
			}
			else
			{
				return String.Empty;
			}
		}
		#endregion

		#region IsNativeComposition
		
		/// <summary>
		/// True only for a composition product whose template names an output profile matching,
		/// case-insensitively, the UniqueId of the first line's profile descriptor.
		/// </summary>
		public bool IsNativeComposition()
		{
			if(this.OrderLines != null && this.OrderLines.Count > 0)
			{
				Product product = this.product;
				if(product != null && product.PrintType == PrintType.Composition)
				{
					TemplateManager templateManager = product.GetTemplateManager();
					if(templateManager != null && CommonHelper.IsValidString(templateManager.Template.OutputProfile))
					{
						OrderLine orderLine = (OrderLine)this.OrderLines[0];
						if(orderLine.ProductOutputProfile != null)
						{
							string uniqueId = orderLine.ProductOutputProfile.OutputProfile.OutputProfileType.OutputProfileDescriptor.UniqueId;
							return String.Compare(templateManager.Template.OutputProfile, uniqueId, true) == 0;
						}
					}
				}
			}
			return false;
		}
		
		#endregion
		
		#region GetAllPageImages
		
		public ArrayList GetAllPageImages()
		{
			ArrayList result = new ArrayList();
			if(this.OrderLines != null)
			{
				foreach(OrderLine orderLine in GetOrderLines(null))
				{
					// Includes empty page images, unlike GetOrderPageImages.
					result.AddRange(orderLine.GetPageImages());
				}
			}
			return result;
		}
		
		#endregion
		
		#region GetNoOfEmptyImages
		
		public int GetNoOfEmptyImages()
		{
			int noOfEmptyImages = 0;
			foreach(OrderPageImage pageImage in GetAllPageImages())
			{
				if(pageImage.IsEmpty()) noOfEmptyImages++;
			}
			
			return noOfEmptyImages;
		}
		
		#endregion
		
		#region HasToAutoProcess
		public bool HasToAutoProcess()
		{
			// The product's default output profile decides; without one the answer is false.
			Product product = GetOrderProduct();
			if(product != null)
			{
				ProductOutputProfile productOutputProfile = product.FindDefaultProductOutputProfile();
				if(productOutputProfile != null && productOutputProfile.OutputProfile != null)
				{
					return productOutputProfile.OutputProfile.AutoProcess;
				}
			}
			return false;
		}
		#endregion
		
		#region GetPageByPosition
		/// <summary>
		/// Returns the first line at that position, or null.
		/// </summary>
		public OrderLine GetPageByPosition(int position)
		{
			foreach(OrderLine orderLine in this.OrderLines)
			{
				if(orderLine.Position == position)
				{
					return orderLine;
				}
			}
			return null;
		}
		#endregion
		
		#region GetNoOfAddedPages
		
		/// <summary>
		/// Negative when there are fewer pages than the product's minimum.
		/// </summary>
		public int GetNoOfAddedPages()
		{
			int currentNoOfPages = this.OrderLines.Count;
			int initialNoOfPages = this.product.CompositionMinNoOfPages;
			return currentNoOfPages - initialNoOfPages;
		}

		#endregion

		#region CanInsertPage
		
		/// <summary>
		/// The new page count must stay within the product maximum. The template page at that
		/// position, for the new count, must be variable.
		/// </summary>
		public bool CanInsertPage(int position)
		{
			int expectedNoOfPages = this.OrderLines.Count + 1;
			
			int maxNoOfPages = this.product.CompositionMaxNoOfPages;
			if(expectedNoOfPages <= maxNoOfPages)
			{
				TemplateManager templateManager = this.product.GetTemplateManager();
				if(templateManager != null)
				{
					Page pageAtPosition = templateManager.GetPageByPosition(position, expectedNoOfPages);
					if(pageAtPosition != null && pageAtPosition.Variable)
					{
						return true;
					}
				}
			}
			return false;		
		}
		#endregion

		#region InsertPage
		
		/// <summary>
		/// Shifts every page at or after position up by one under the line lock, then adds the new
		/// page. Pages 0 to 4 with an insert at 2 become 0, 1, new 2, 3, 4, 5. The template's own
		/// page template id is applied when set, else the one passed in.
		/// </summary>
		public OrderLine InsertPage(int position, string pageTemplateId)
		{
			OrderLine orderLine = new OrderLine();
			orderLine.Product = this.product;
			orderLine.Quantity = 1;
			orderLine.LocalFileName = "Page" + System.Convert.ToString(Guid.NewGuid()) + ".jpg";
			orderLine.OrigFileName = orderLine.LocalFileName;
			orderLine.Position = position;
			lock(this.orderLinesLockObject)
			{	
				foreach(OrderLine curOrderLine in this.OrderLines)
				{
					if(curOrderLine.Position >= position)
					{
						curOrderLine.Position = curOrderLine.Position + 1;
					}
				}
				
				this.OrderLines.Add(orderLine);
			}
			
			string checkPageTemplateId = orderLine.GetPage().PageTemplateId;
			if(CommonHelper.IsValidString(checkPageTemplateId))
			{
				orderLine.ApplyPageTemplate(checkPageTemplateId);
			}
			else
			{
				orderLine.ApplyPageTemplate(pageTemplateId);
			}
			
			return orderLine;
		}
		
		#endregion

		#region CanRemovePage
		
		/// <summary>
		/// Allowed only above the product minimum, and only when the template page at this position
		/// for the current count is variable.
		/// </summary>
		public bool CanRemovePage(OrderLine pageToRemove)
		{
			int curPos = pageToRemove.Position;
			int noOfPages = this.OrderLines.Count;
			
			int minNoOfPages = this.product.CompositionMinNoOfPages;
			if(noOfPages > minNoOfPages)
			{
				TemplateManager templateManager = this.product.GetTemplateManager();
				if(templateManager != null)
				{
					Page pageAtPosition = templateManager.GetPageByPosition(curPos, noOfPages);
					if(pageAtPosition != null && pageAtPosition.Variable)
					{
						return true;
					}
				}
			}
			return false;		
		}
		#endregion

		#region RemovePage

		/// <summary>
		/// Removes the page, then moves every later page down one under the line lock. Removing 2
		/// from 0 to 5 turns 3, 4, 5 into 2, 3, 4.
		/// </summary>
		public void RemovePage(OrderLine pageToRemove)
		{
			lock(this.orderLinesLockObject)
			{
				this.OrderLines.Remove(pageToRemove);
				
				foreach(OrderLine curOrderLine in this.OrderLines)
				{
					if(curOrderLine.Position > pageToRemove.Position)
					{
						curOrderLine.Position = curOrderLine.Position - 1;
					}
				}
			}
		}
		#endregion
		
		#region CanMovePage
		
		/// <summary>
		/// The destination must be within 0 and the page count minus one, and both template pages
		/// must be variable.
		/// </summary>
		public bool CanMovePage(int srcPosition, int dstPosition)
		{
			int noOfPages = this.OrderLines.Count;
			if(dstPosition >= 0 && dstPosition < noOfPages)
			{
				TemplateManager templateManager = this.product.GetTemplateManager();
				if(templateManager != null)
				{
					Page srcPageAtPosition = templateManager.GetPageByPosition(srcPosition, noOfPages);
					if(srcPageAtPosition != null && srcPageAtPosition.Variable)
					{
						Page dstPageAtPosition = templateManager.GetPageByPosition(dstPosition, noOfPages);
						if(dstPageAtPosition != null && dstPageAtPosition.Variable)
						{
							return true;
						}
					}
				}
			}
			return false;		
		}
		#endregion

		#region MovePage
		
		/// <summary>
		/// Swaps the two pages' positions. Nothing changes when either position has no page.
		/// </summary>
		public void MovePage(int srcPosition, int dstPosition)
		{
			OrderLine srcPage = GetPageByPosition(srcPosition);
			if(srcPage != null)
			{
				OrderLine dstPage = GetPageByPosition(dstPosition);
				if(dstPage != null)
				{
					srcPage.Position = dstPosition;
					dstPage.Position = srcPosition;
				}
			}
		}
		#endregion

		#region AcceptPagePositions

		/// <summary>
		/// Renames each page to Page plus its four-digit PageNumber: page 1 becomes Page0001.jpg.
		/// </summary>
		public void AcceptPagePositions()
		{
			lock(this.orderLinesLockObject)
			{
				foreach(OrderLine curOrderLine in this.OrderLines)
				{
					curOrderLine.OrigFileName = "Page" + curOrderLine.PageNumber.ToString("0000") + ".jpg";
				}
			}
		}
		#endregion

		#region GetOrderLines

		public ArrayList GetOrderLines()
		{
			// Default ordering is by original file name.
			return GetOrderLines(new OrderLineOrigFileNameComparer());
		}

		/// <summary>
		/// Copies the lines under the lock, so callers iterate a snapshot. A null comparer keeps
		/// the collection order.
		/// </summary>
		public ArrayList GetOrderLines(IComparer comparer)
		{
			ArrayList result = new ArrayList();
			lock(this.orderLinesLockObject)
			{
				result.AddRange(this.OrderLines);
			}
			if(comparer != null)
			{
				result.Sort(comparer);
			}
			return result;
		}

		#endregion

		#region CanUpdateInternetProcessingStatus

		public bool CanUpdateInternetProcessingStatus()
		{
			// Every status except Archived is reported back.
			return 
				status != OrderStatus.Archived;
		}

		#endregion

		#region GetInternetProcessingStatus
		
		public int GetInternetProcessingStatus()
		{
			if(status == OrderStatus.Delivered)
			{
				return 3;
			}
			else if(status == OrderStatus.Deliverable)
			{
				return 1;
			}
			return 0;
		}
		
		#endregion

		#endregion

		#region Shop Properties

		#region ShopName1

		/// <summary>
		/// The shop fields below are filled from OrderInfo on import. CreateOrderInfo sends this
		/// machine's Settings values instead.
		/// </summary>
		private string shopName1 = String.Empty;
		public string ShopName1
		{
			get { return shopName1; }
			set { shopName1 = value; }
		}

		#endregion

		#region ShopName2

		private string shopName2 = String.Empty;
		public string ShopName2
		{
			get { return shopName2; }
			set { shopName2 = value; }
		}
		#endregion
		
		#region ShopAddress

		private string shopAddress = String.Empty;
		public string ShopAddress
		{
			get { return shopAddress; }
			set { shopAddress = value; }
		}

		#endregion

		#region ShopPostalCode

		private string shopPostalCode = String.Empty;
		public string ShopPostalCode
		{
			get { return shopPostalCode; }
			set { shopPostalCode = value; }
		}

		#endregion
		
		#region ShopCity

		private string shopCity = String.Empty;
		public string ShopCity
		{
			get { return shopCity; }
			set { shopCity = value; }
		}

		#endregion

		#region ShopProvince

		private string shopProvince = String.Empty;
		public string ShopProvince
		{
			get { return shopProvince; }
			set { shopProvince = value; }
		}

		#endregion
		
		#region ShopPhoneNumber

		private string shopPhoneNumber = String.Empty;
		public string ShopPhoneNumber
		{
			get { return shopPhoneNumber; }
			set { shopPhoneNumber = value; }
		}

		#endregion

		#region ShopFaxNumber

		private string shopFaxNumber = String.Empty;
		public string ShopFaxNumber
		{
			get { return shopFaxNumber; }
			set { shopFaxNumber = value; }
		}

		#endregion

		#region ShopWebSite

		private string shopWebSite = String.Empty;
		public string ShopWebSite
		{
			get { return shopWebSite; }
			set { shopWebSite = value; }
		}

		#endregion

		#region ShopMail

		private string shopMail = String.Empty;
		public string ShopMail
		{
			get { return shopMail; }
			set { shopMail = value; }
		}

		#endregion

		#endregion
	}
}
