/*
 * Holds one order folder's record, read once from the ini section named after the folder's last
 * path segment and exposed through read-only properties. Length is cached in bytes: a negative
 * value, the default when the key is missing, makes the getter recount from the zip file when one
 * is required and present, and otherwise from the folder size. Save writes only Length,
 * Compressed, Confirmed and TransferredDate back into the same section through the shared ini
 * reader. Every other field changes only in memory.
 */
using System;
using System.IO;

using Org.Mentalis.Files;
using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for OrderInfo.
	/// </summary>
	public class OrderInfo
	{
		/// <summary>
		/// Kept so that Save writes to the same file and section the constructor read from.
		/// </summary>
		IniReader ini = null;
		string orderPath = null;

		string directoryName = null;
		string orderId = null;
		string number = null;
		string date = null;
		string name = null;
		string phoneNumber = null;
		string product = null;
		int quantity = 0;
		int productHeight = 0;
		int productWidth = 0;
		bool compressed = false;
		bool confirmed = false;
		/// <summary>
		/// Stored as raw text; ProcessedOn parses it again on each read.
		/// </summary>
		string processedOn = string.Empty;
		bool zipOrder = false;
		bool zipRequired = false;
		/// <summary>
		/// -1 means unknown, so the first read of Length recalculates it.
		/// </summary>
		long length = -1;
		int totalFiles = 0;
		string transferredDate = string.Empty;

		public OrderInfo(string orderPath, IniReader ini)
		{
			this.ini = ini;
			this.orderPath = orderPath;

			// load order info from orders.ini
			directoryName = new DirectoryInfo(orderPath).Name;
			orderId = ini.ReadString(directoryName, "OrderId", string.Empty);
			number = ini.ReadString(directoryName, "OrderNumber", string.Empty);
			date = ini.ReadString(directoryName, "OrderDate", string.Empty);
			name = ini.ReadString(directoryName, "OrderName", string.Empty);
			phoneNumber = ini.ReadString(directoryName, "PhoneNumber", string.Empty);
			product = ini.ReadString(directoryName, "Product", string.Empty);
			quantity = ini.ReadInteger(directoryName, "Quantity", 0);
			productHeight = ini.ReadInteger(directoryName, "ProductHeight", 0);
			productWidth = ini.ReadInteger(directoryName, "ProductWidth", 0);
			compressed = ini.ReadInteger(directoryName, "Compressed", 0) == 1;
			confirmed = ini.ReadBoolean(directoryName, "Confirmed", false);
			processedOn = ini.ReadString(directoryName, "ProcessedOn", string.Empty);
			zipRequired = ini.ReadBoolean(directoryName, "ZipRequired", false);
			length = ini.ReadLong(directoryName, "Length", -1);
			totalFiles = ini.ReadInteger(directoryName, "TotalFiles", 0);
			transferredDate = ini.ReadString(directoryName, "TransferredDate", string.Empty);
		}

		public string OrderPath
		{
			get { return orderPath; }
		}

		public string DirectoryName
		{
			get { return directoryName; }
		}

		/// <summary>
		/// Returns kilobytes, so 2048 bytes gives 2.0. A recount happens only while the cached
		/// value is negative, and the new value reaches the ini only when Save is called.
		/// </summary>
		public double Length
		{
			get
			{
				if(length < 0) RecalcLength();
				return Convert.ToDouble(length) / Convert.ToDouble(1024);
			}
		}

		public string LengthAsString
		{
			get { return Length.ToString("#0.00"); }
		}

		public int TotalFiles
		{
			get { return totalFiles; }
		}

		public bool Transferred
		{
			get { return CommonHelper.IsValidString(transferredDate); }
		}

		public string TransferredDate
		{
			get { return transferredDate; }
		}

		public string OrderId
		{
			get { return orderId; }
		}

		public string Number
		{
			get { return number; }
		}

		public string Date
		{
			get { return date; }
		}

		public string Name
		{
			get { return name; }
		}

		public string PhoneNumber
		{
			get { return phoneNumber; }
		}

		public string Product
		{
			get { return product; }
		}

		public int Quantity
		{
			get { return quantity; }
		}

		public int ProductHeight
		{
			get { return productHeight; }
		}

		public int ProductWidth
		{
			get { return productWidth; }
		}

		public bool Compressed
		{
			// The setter changes only compressed, so while ZipRequired is true this getter still
			// returns true after it is set to false.
			get { return compressed || zipRequired; }
			set { compressed = value; }
		}

		public bool Confirmed
		{
			get { return confirmed; }
			set { confirmed = value; }
		}

		/// <summary>
		/// Empty or unparsable text gives DateTime.MinValue. GetOrders then sees a very large
		/// elapsed time, so its delay never holds back such an order.
		/// </summary>
		public DateTime ProcessedOn
		{
			get
			{
				try
				{
					return DateTime.Parse(processedOn);
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
		}

		public bool ZipOrder
		{
			get { return zipOrder; }
			set { zipOrder = value; }
		}

		public bool ZipRequired
		{
			get { return zipRequired; }
		}

		public string ZipPath
		{
			// The archive sits inside the order folder and takes the folder's name, so folder
			// "A_12" gives "A_12.zip". A dot in the folder name is treated as an extension: "A.1"
			// gives "A.zip".
			get { return Path.Combine(OrderPath, Path.ChangeExtension(DirectoryName, "." + "zip")); }
		}

		public bool Visible
		{
			get { return CommonHelper.IsValidString(number); }
		}

		public void DeleteZipFile()
		{
			CommonHelper.ForceDeleteFile(ZipPath);
		}

		/// <summary>
		/// The zip is first built in the system temp folder, outside the folder being zipped, and
		/// is copied to ZipPath only after ZipContent returns. An exception during zipping
		/// therefore leaves no partial archive at ZipPath, and the temp file is deleted in every
		/// case.
		/// </summary>
		public void CreateZipFileIfNeed()
		{
			string zipPath = ZipPath;
			if(!File.Exists(zipPath))
			{
				string tempZipPath = Path.GetTempFileName();
				try
				{
					ZipHelper.ZipContent(tempZipPath, 0, OrderPath);
					File.Copy(tempZipPath, zipPath, true);
				}
				finally
				{
					CommonHelper.ForceDeleteFile(tempZipPath);
				}				
			}
		}

		private int GetOrderLength()
		{
			// When a zip is required and already exists, its size is used; otherwise the whole
			// folder is measured.
			if(ZipRequired)
			{
				string zipPath = ZipPath;
				if(File.Exists(zipPath))
				{
					return CommonHelper.GetFileSize(zipPath);
				}
			}
			return CommonHelper.GetDirectorySize(orderPath);
		}

		public void RecalcLength()
		{
			length = GetOrderLength();
		}

		public void SetTransferredDate()
		{
			transferredDate = Convert.ToString(System.DateTime.Now);
			Save();
		}

		public void Save()
		{
			// This can still write -1 if Length was never read.
			ini.Write(directoryName, "Length", length);
			ini.Write(directoryName, "Compressed", compressed ? 1 : 0);
			ini.Write(directoryName, "Confirmed", confirmed);
			ini.Write(directoryName, "TransferredDate", transferredDate);
		}
	}
}
