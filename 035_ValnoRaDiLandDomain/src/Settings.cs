/*
 * Holds application-wide configuration in one stored Settings record, reached through the lazily
 * loaded static Current. Apart from SchemaVersion, every setting is a [NonPersistent] property
 * that reads and writes a key named after itself in CustomProperties. Each getter falls back to a
 * hard-coded default when its key is absent. Folder defaults come from the application's startup
 * path or that path's drive root, and four history folders are built from OrdersHistoryFolder.
 * Product references are kept as ids and looked up in the default XPO session on each read.
 */
using System;
using System.IO;
using System.Windows.Forms;

using DevExpress.Xpo;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain {
	public class Settings : SimpleObject {
		#region Singleton

		/// <summary>
		/// Process-wide cache for the record that Current finds or creates. It is never reset, so
		/// once loaded the same instance is returned for the life of the process, and later changes
		/// to the stored record made elsewhere are not re-read.
		/// </summary>
		private static Settings current = null;
		public static Settings Current {
			get { 
				if (current == null) {
					// Loads every Settings record; the first one found is used, and only when none
					// exists is a fresh record created and saved.
					XPCollection col = new XPCollection(typeof(Settings));
					if (col.Count >= 1)
						current = (Settings) col[0];
					else {
						// Reached only when no record is stored yet.
						current = new Settings();
						current.SchemaVersion = 0;
						// The new record is saved at once, so a later query for Settings finds it
						// rather than creating another.
						current.Save();
					}
				}
				return current; 
			}
		}

		#endregion

		/// <summary>
		/// SchemaVersion is the only setting here without [NonPersistent], so XPO maps it as its
		/// own field rather than through CustomProperties. It starts at 0.
		/// </summary>
		private int schemaVersion = 0;
		public int SchemaVersion {
			get { return schemaVersion; }
			set { schemaVersion = value; }
		}

		/// <summary>
		/// Each [NonPersistent] property below is kept out of XPO's mapping. Its getter reads
		/// CustomProperties under the property's own name, using the third argument as the
		/// fallback, and its setter writes that same key, so both accessors must use the same key
		/// string.
		/// </summary>
		[NonPersistent]
		public int OrderCodeCounter {
			get { return DictionaryHelper.GetInteger(CustomProperties, "OrderCodeCounter", 0); }
			set { CustomProperties["OrderCodeCounter"] = value; }
		}

		[NonPersistent]
		public int LastOrderNumber {
			get { return DictionaryHelper.GetInteger(CustomProperties, "LastOrderNumber", 0); }
			set { CustomProperties["LastOrderNumber"] = value; }
		}

		[NonPersistent]
		public int LastFotoLabProductNo {
			// Unlike the two counters above, which fall back to 0, this one falls back to 10000
			// when no value is stored.
			get { return DictionaryHelper.GetInteger(CustomProperties, "LastFotoLabProductNo", 10000); }
			set { CustomProperties["LastFotoLabProductNo"] = value; }
		}

		[NonPersistent]
		public int IncWorkingOrderNumber {
			get { return 0; }
		}

		[NonPersistent]
		public string ShopCode {
			// Falls back to Shop.LocalCode, the code of the local system shop that
			// Shop.CreateSystemShops creates, so an unconfigured record yields "0000".
			get { return DictionaryHelper.GetString(CustomProperties, "ShopCode", Shop.LocalCode); }
			set { CustomProperties["ShopCode"] = value; }
		}

		[NonPersistent]
		public bool AutoConfirm {
			// Defaults to true, unlike FotoLabEnabled and ExportProcessedOrders, which default to
			// false.
			get { return DictionaryHelper.GetBoolean(CustomProperties, "AutoConfirm", true); }
			set { CustomProperties["AutoConfirm"] = value; }
		}

		[NonPersistent]
		public int DefaultDpi {
			// The default of 254 differs from the 300 default of Dpi below. The two are stored
			// under separate keys and do not affect each other.
			get { return DictionaryHelper.GetInteger(CustomProperties, "DefaultDpi", 254); }
			set { CustomProperties["DefaultDpi"] = value; }
		}

		[NonPersistent]
		public int JpegQuality {
			get { return DictionaryHelper.GetInteger(CustomProperties, "JpegQuality", 90); }
			set { CustomProperties["JpegQuality"] = value; }
		}

		[NonPersistent]
		public int Dpi {
			get { return DictionaryHelper.GetInteger(CustomProperties, "Dpi", 300); }
			set { CustomProperties["Dpi"] = value; }
		}

		// FotoLab

		[NonPersistent]
		public bool FotoLabEnabled {
			get { return DictionaryHelper.GetBoolean(CustomProperties, "FotoLabEnabled", false); }
			set { CustomProperties["FotoLabEnabled"] = value; }
		}

		// Receipt

		[NonPersistent]
		public Product ReceiptProduct {
			// Only the referenced product's Oid is stored, and each read looks the product up
			// again. The result is null when no id is stored, when no object has that key, or when
			// the object found is not a Product.
			get { return GetComplexObject("ReceiptProduct", typeof(Product)) as Product; }
			set { SetComplexObject("ReceiptProduct", value); }
		}

		[NonPersistent]
		public Product IndexPrintProduct {
			get { return GetComplexObject("IndexPrintProduct", typeof(Product)) as Product; }
			set { SetComplexObject("IndexPrintProduct", value); }
		}

		[NonPersistent]
		public int NoOfPrintsForIndexPrint {
			get { return DictionaryHelper.GetInteger(CustomProperties, "NoOfPrintsForIndexPrint", 10); }
			set { CustomProperties["NoOfPrintsForIndexPrint"] = value; }
		}

		// Dispatcher

		[NonPersistent]
		public FixFeeType FixFeeType {
			// The enum is stored as its integer value and cast back on read. With no stored value
			// the result is the member whose value is 0, and a stored integer that matches no
			// member is still cast without error.
			get { return (FixFeeType) DictionaryHelper.GetInteger(CustomProperties, "FixFeeType", 0); }
			set { CustomProperties["FixFeeType"] = Convert.ToInt32(value); }
		}

		[NonPersistent]
		public bool ExportProcessedOrders {
			get { return DictionaryHelper.GetBoolean(CustomProperties, "ExportProcessedOrders", false); }
			set { CustomProperties["ExportProcessedOrders"] = value; }
		}

		[NonPersistent]
		public string ShopName1 {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopName1", String.Empty); }
			set { CustomProperties["ShopName1"] = value; }
		}

		[NonPersistent]
		public string ShopName2 {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopName2", String.Empty); }
			set { CustomProperties["ShopName2"] = value; }
		}

		[NonPersistent]
		public string ShopAddress {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopAddress", String.Empty); }
			set { CustomProperties["ShopAddress"] = value; }
		}

		[NonPersistent]
		public string ShopPostalCode {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopPostalCode", String.Empty); }
			set { CustomProperties["ShopPostalCode"] = value; }
		}

		[NonPersistent]
		public string ShopCity {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopCity", String.Empty); }
			set { CustomProperties["ShopCity"] = value; }
		}

		[NonPersistent]
		public string ShopProvince {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopProvince", String.Empty); }
			set { CustomProperties["ShopProvince"] = value; }
		}

		[NonPersistent]
		public string ShopPhoneNumber {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopPhoneNumber", String.Empty); }
			set { CustomProperties["ShopPhoneNumber"] = value; }
		}

		[NonPersistent]
		public string ShopFaxNumber {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopFaxNumber", String.Empty); }
			set { CustomProperties["ShopFaxNumber"] = value; }
		}

		[NonPersistent]
		public string ShopWebSite {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopWebSite", String.Empty); }
			set { CustomProperties["ShopWebSite"] = value; }
		}

		[NonPersistent]
		public string ShopMail {
			get { return DictionaryHelper.GetString(CustomProperties, "ShopMail", String.Empty); }
			set { CustomProperties["ShopMail"] = value; }
		}

		// Folders

		[NonPersistent]
		public string BaseFolder {
			// Fixed and not configurable: it is always StartupPath\Data, for example
			// C:\Apps\DiLand\Data.
			get { return Path.Combine(Application.StartupPath, "Data"); }
		}

		[NonPersistent]
		public string OrderFolder {
			get { 
				// The default depends only on the startup path (StartupPath\Data\Orders). A stored
				// value replaces it entirely, so moving the application does not move a folder
				// that has been configured.
				string orderFolder = CommonHelper.CombinePaths(Application.StartupPath, "Data", "Orders");
				return DictionaryHelper.GetString(CustomProperties, "OrderFolder", orderFolder);
			}
			set { CustomProperties["OrderFolder"] = value; }
		}

		[NonPersistent]
		public string DiLandSharedFolder {
			get {
				// The default sits at the root of the startup drive. For a startup path of
				// C:\Apps\DiLand, Path.GetPathRoot gives C:\ and the result is C:\DiLandShared.
				// The local, remote and history defaults below follow the same pattern.
				string defaultValue = Path.Combine(Path.GetPathRoot(Application.StartupPath), @"DiLandShared");
				return DictionaryHelper.GetString(CustomProperties, "DiLandSharedFolder", defaultValue);
			}
			set { CustomProperties["DiLandSharedFolder"] = value; }
		}

		[NonPersistent]
		public string OrdersLocalFolder {
			get {
				string defaultValue = Path.Combine(Path.GetPathRoot(Application.StartupPath), @"DiLandLocalOrders");
				return DictionaryHelper.GetString(CustomProperties, "OrdersLocalFolder", defaultValue);
			}
			set { CustomProperties["OrdersLocalFolder"] = value; }
		}

		[NonPersistent]
		public string OrdersRemoteFolder {
			get {
				string defaultValue = Path.Combine(Path.GetPathRoot(Application.StartupPath), @"DiLandRemoteOrders");
				return DictionaryHelper.GetString(CustomProperties, "OrdersRemoteFolder", defaultValue);
			}
			set { CustomProperties["OrdersRemoteFolder"] = value; }
		}

		[NonPersistent]
		public string OrdersHistoryFolder {
			get {
				string defaultValue = Path.Combine(Path.GetPathRoot(Application.StartupPath), @"DiLandHistory");
				return DictionaryHelper.GetString(CustomProperties, "OrdersHistoryFolder", defaultValue);
			}
			set { CustomProperties["OrdersHistoryFolder"] = value; }
		}

		[NonPersistent]
		public string TemplateFolder {
			get { 
				// Like OrderFolder, the default is under StartupPath\Data and a stored value
				// overrides it; UpdatesFolder below works the same way with an Updates subfolder.
				string templateFolder = CommonHelper.CombinePaths(Application.StartupPath, "Data", "Templates");
				return DictionaryHelper.GetString(CustomProperties, "TemplateFolder", templateFolder);
			}
			set { CustomProperties["TemplateFolder"] = value; }
		}

		[NonPersistent]
		public string UpdatesFolder {
			get { 
				string templateFolder = CommonHelper.CombinePaths(Application.StartupPath, "Data", "Updates");
				return DictionaryHelper.GetString(CustomProperties, "UpdatesFolder", templateFolder);
			}
			set { CustomProperties["UpdatesFolder"] = value; }
		}

		/// <summary>
		/// Builds a subfolder of OrdersHistoryFolder, so changing that one setting moves all four
		/// folders below. For example, with the default C:\DiLandHistory, SentOrdersFolder is
		/// C:\DiLandHistory\SentOrders. None of the four can be set on its own.
		/// </summary>
		private string GetHistoryFolder(string name) {
			return Path.Combine(OrdersHistoryFolder, name);
		}

		public string SentOrdersFolder {
			get { return GetHistoryFolder("SentOrders"); }
		}

		public string BurntOrdersFolder {
			get { return GetHistoryFolder("BurntOrders"); }
		}

		public string MovedOrdersFolder {
			get { return GetHistoryFolder("MovedOrders"); }
		}

		public string TrashedOrdersFolder {
			get { return GetHistoryFolder("TrashedOrders"); }
		}

		/// <summary>
		/// Two independent FTP targets follow: the unsuffixed keys and the keys ending in 2. Each
		/// defaults to port 21 (the standard FTP port), base directory "." and passive mode on.
		/// </summary>
		[NonPersistent]
		public string FtpServerName {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpServerName", String.Empty); }
			set { CustomProperties["FtpServerName"] = value; }
		}

		[NonPersistent]
		public int FtpServerPort {
			get { return DictionaryHelper.GetInteger(CustomProperties, "FtpServerPort", 21); }
			set { CustomProperties["FtpServerPort"] = value; }
		}

		[NonPersistent]
		public string FtpUserName {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpUserName", String.Empty); }
			set { CustomProperties["FtpUserName"] = value; }
		}

		[NonPersistent]
		public string FtpPassword {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpPassword", String.Empty); }
			set { CustomProperties["FtpPassword"] = value; }
		}

		[NonPersistent]
		public string FtpBaseDirectory {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpBaseDirectory", "."); }
			set { CustomProperties["FtpBaseDirectory"] = value; }
		}

		[NonPersistent]
		public bool PassiveMode {
			get { return DictionaryHelper.GetBoolean(CustomProperties, "PassiveMode", true); }
			set { CustomProperties["PassiveMode"] = value; }
		}

		[NonPersistent]
		public string FtpServerName2 {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpServerName2", String.Empty); }
			set { CustomProperties["FtpServerName2"] = value; }
		}

		[NonPersistent]
		public int FtpServerPort2 {
			get { return DictionaryHelper.GetInteger(CustomProperties, "FtpServerPort2", 21); }
			set { CustomProperties["FtpServerPort2"] = value; }
		}

		[NonPersistent]
		public string FtpUserName2 {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpUserName2", String.Empty); }
			set { CustomProperties["FtpUserName2"] = value; }
		}

		[NonPersistent]
		public string FtpPassword2 {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpPassword2", String.Empty); }
			set { CustomProperties["FtpPassword2"] = value; }
		}

		[NonPersistent]
		public string FtpBaseDirectory2 {
			get { return DictionaryHelper.GetString(CustomProperties, "FtpBaseDirectory2", "."); }
			set { CustomProperties["FtpBaseDirectory2"] = value; }
		}

		[NonPersistent]
		public bool PassiveMode2 {
			get { return DictionaryHelper.GetBoolean(CustomProperties, "PassiveMode2", true); }
			set { CustomProperties["PassiveMode2"] = value; }
		}

		/// <summary>
		/// Like the shop contact fields above, these fall back to an empty string, so an unset
		/// value reads as "" rather than null.
		/// </summary>
		[NonPersistent]
		public string InternetWebService {
			get { return DictionaryHelper.GetString(CustomProperties, "InternetWebService", String.Empty); }
			set { CustomProperties["InternetWebService"] = value; }
		}

		[NonPersistent]
		public string InternetWebServicePassword {
			get { return DictionaryHelper.GetString(CustomProperties, "InternetWebServicePassword", String.Empty); }
			set { CustomProperties["InternetWebServicePassword"] = value; }
		}

		[NonPersistent]
		public string InternetEventsFolder {
			get { return DictionaryHelper.GetString(CustomProperties, "InternetEventsFolder", String.Empty); }
			set { CustomProperties["InternetEventsFolder"] = value; }
		}

		// IndexPrint

		[NonPersistent]
		public int IndexPrintMaxProductWidth {
			// Index print layout defaults: products at most 200 by 140, and a grid of 6 columns by
			// 5 rows.
			get { return DictionaryHelper.GetInteger(CustomProperties, "IndexPrintMaxProductWidth", 200); }
			set { CustomProperties["IndexPrintMaxProductWidth"] = value; }
		}

		[NonPersistent]
		public int IndexPrintMaxProductHeight {
			get { return DictionaryHelper.GetInteger(CustomProperties, "IndexPrintMaxProductHeight", 140); }
			set { CustomProperties["IndexPrintMaxProductHeight"] = value; }
		}

		[NonPersistent]
		public int IndexPrintCols {
			get { return DictionaryHelper.GetInteger(CustomProperties, "IndexPrintCols", 6); }
			set { CustomProperties["IndexPrintCols"] = value; }
		}

		[NonPersistent]
		public int IndexPrintRows {
			get { return DictionaryHelper.GetInteger(CustomProperties, "IndexPrintRows", 5); }
			set { CustomProperties["IndexPrintRows"] = value; }
		}
			
		[NonPersistent]
		public string IndexPrintTitle {
			get { return DictionaryHelper.GetString(CustomProperties, "IndexPrintTitle", String.Empty); }
			set { CustomProperties["IndexPrintTitle"] = value; }
		}
			
		[NonPersistent]
		public string IndexPrintBackColor {
			// The background colour is kept as a colour name string ("White"), not as a colour
			// value.
			get { return DictionaryHelper.GetString(CustomProperties, "IndexPrintBackColor", "White"); }
			set { CustomProperties["IndexPrintBackColor"] = value; }
		}
			
		[NonPersistent]
		public int IndexPrintCaptionType {
			// The caption type is a plain integer with a default of 1. No enum restricts the
			// stored value here.
			get { return DictionaryHelper.GetInteger(CustomProperties, "IndexPrintCaptionType", 1); }
			set { CustomProperties["IndexPrintCaptionType"] = value; }
		}

		[NonPersistent]
		public string OverlayTopImagePath {
			// These file paths are fixed under StartupPath\Data and cannot be overridden through
			// CustomProperties. The properties do not check whether the files exist.
			get { return CommonHelper.CombinePaths(Application.StartupPath, "Data", "TopImage.png"); }
		}

		[NonPersistent]
		public string LogoPath {
			get { return CommonHelper.CombinePaths(Application.StartupPath, "Data", "Logo.png"); }
		}

		[NonPersistent]
		public string SamplePrintOverlayPath {
			get { return CommonHelper.CombinePaths(Application.StartupPath, "Data", "SamplePrint.png"); }
		}

		[NonPersistent]
		public string FotoLabOrdersPath {
			get { return CommonHelper.CombinePaths(Application.StartupPath, "Data", "FotoLabOrders.txt"); }
		}

		[NonPersistent]
		public string EmptyImagePath {
			get { return CommonHelper.CombinePaths(Application.StartupPath, "Data", "Empty.jpg"); }
		}
			
		/// <summary>
		/// Returns the logo path only if the file is present and null otherwise, so callers must
		/// treat null as "no logo". GetSamplePrintOverlayPath below behaves the same way.
		/// </summary>
		public string GetLogoPath() {
			string path = LogoPath;
			return File.Exists(path) ? path : null;
		}

		public string GetSamplePrintOverlayPath() {
			string path = SamplePrintOverlayPath;
			return File.Exists(path) ? path : null;
		}

		/// <summary>
		/// Reads the stored id as a string and parses it with new Guid, which throws
		/// FormatException if the stored value is not a GUID. The lookup uses
		/// Session.DefaultSession, the same session the parameterless XPCollection in Current reads
		/// from.
		/// </summary>
		private ComplexObject GetComplexObject(string key, Type objType) {
			string id = DictionaryHelper.GetString(CustomProperties, key, null);
			return id != null ? Session.DefaultSession.GetObjectByKey(objType, new Guid(id)) as ComplexObject : null;
		}

		/// <summary>
		/// Passing null removes the key, so the getter sees no id and returns null. Otherwise only
		/// the object's Oid is stored, not the object itself.
		/// </summary>
		private void SetComplexObject(string key, ComplexObject value) {
			if (value == null)
				CustomProperties.Remove(key);
			else
				CustomProperties[key] = value.Oid;
		}
	}
}
