/*
 * Models a shop record with a code, name, address and flags, plus aliases that act as alternative
 * codes for the same shop. Lookups by code check the shop's own Code first and then fall back to
 * an alias. Two system shops with fixed codes are created on demand through that same lookup, so
 * repeated calls add nothing. Saving first removes aliases that fail validity, validation rejects
 * any edit to a system shop, and deletion is refused for system shops and for shops that still
 * have orders.
 */
using System;
using System.Collections;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain {
	public class Shop : ComplexObject {
		public const string LocalCode = "0000";
		public const string InternetCode = "INTERNET";

		public static Shop FindShopByCodeOrAlias(string code) {
			// Passing false leaves out objects marked as deleted. A Code match wins over an alias
			// match, and null is returned when neither matches.
			Shop shop = Session.DefaultSession.FindObject(typeof(Shop), new BinaryOperator("Code", code), false) as Shop;
			if (shop != null)
				return shop;
			ShopAlias shopAlias = Session.DefaultSession.FindObject(typeof(ShopAlias), new BinaryOperator("Alias", code)) as ShopAlias;
			if (shopAlias == null)
				return null;
			return shopAlias.Shop;
		}

		private static void CreateSystemShop(string code, string name) {
			// Because the search covers both codes and aliases, creation is skipped whenever any
			// shop already owns the code, even if only as an alias.
			Shop shop = FindShopByCodeOrAlias(code);
			if (shop == null) {
				shop = new Shop();
				shop.Code = code;
				shop.Name = name;
				// IsSystem is set after construction, replacing the false value assigned in
				// AfterConstruction.
				shop.IsSystem = true;
				shop.Save();
			}
		}

		public static void CreateSystemShops() {
			CreateSystemShop(LocalCode, "Locale");
			CreateSystemShop(InternetCode, "Internet");
		}

		#region Search Functions

		public static XPCollection GetExportableInternetShops() {
			// Both conditions must hold: the shop is not a system shop and is marked
			// AvailableOnInternet.
			CriteriaOperator criteria = new GroupOperator(GroupOperatorType.And,
				new BinaryOperator("IsSystem", false),
				new BinaryOperator("AvailableOnInternet", true));
			return new XPCollection(typeof(Shop), criteria);
		}

		#endregion

		#region Shop

		private string code = String.Empty;
		[Indexed]
		public string Code {
			get { return code; }
			set { code = value; }
		}

		private string name = String.Empty;
		public string Name {
			get { return name; }
			set { name = value; }
		}

		private string zone = String.Empty;
		public string Zone {
			get { return zone; }
			set { zone = value; }
		}

		private string card = String.Empty;
		public string Card {
			get { return card; }
			set { card = value; }
		}

		private bool isSystem = false;
		public bool IsSystem {
			get { return isSystem; }
			set { isSystem = value; }
		}

		private bool availableOnInternet = false;
		public bool AvailableOnInternet {
			get { return availableOnInternet; }
			set { availableOnInternet = value; }
		}

		#endregion

		#region Address

		private string addressLine = String.Empty;
		public string AddressLine {
			get { return addressLine; }
			set { addressLine = value; }
		}

		private string postalCode = String.Empty;
		public string PostalCode {
			get { return postalCode; }
			set { postalCode = value; }
		}

		private string city = String.Empty;
		public string City {
			get { return city; }
			set { city = value; }
		}

		private string province = String.Empty;
		public string Province {
			get { return province; }
			set { province = value; }
		}

		private string country = String.Empty;
		public string Country {
			get { return country; }
			set { country = value; }
		}

		private string phoneNumber = String.Empty;
		public string PhoneNumber {
			get { return phoneNumber; }
			set { phoneNumber = value; }
		}

		private string faxNumber = String.Empty;
		public string FaxNumber {
			get { return faxNumber; }
			set { faxNumber = value; }
		}

		private string emailAddress = String.Empty;
		public string EmailAddress {
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		#endregion

		#region ComplexObject

		public override string Caption {
			// An unsaved shop shows a fixed placeholder caption instead of its Name, which may
			// still be empty.
			get { return IsNewObject ? "Senza nome" : Name; }
		}

		#endregion

		#region Collections

		/// <summary>
		/// [Aggregated] makes XPO treat the aliases as parts of the shop, saved and deleted
		/// together with it.
		/// </summary>
		[Association("Shop-ShopAlias", typeof(ShopAlias))]
		[Aggregated]
		public XPCollection Aliases {
			get { return GetCollection("Aliases"); }
		}

		[Association("Shop-Order", typeof(Order))]
		public XPCollection Orders {
			get { return GetCollection("Orders"); }	
		}

		#endregion

		public override void AfterConstruction() {
			base.AfterConstruction();
			IsSystem = false;
		}

		/// <summary>
		/// System shops can never be deleted. Any other shop can be deleted only while no Order
		/// references it, which is counted with a fresh query rather than through the Orders
		/// collection.
		/// </summary>
		public override bool CanDelete() {
			if (isSystem)
				return false;
			XPCollection col = new XPCollection(typeof(Order), new BinaryOperator("Shop", this));
			return col.Count == 0;
		}

		private void DeleteShopAliases() {
			// Aliases to drop are collected first and removed in a second loop, because removing
			// items from Aliases while enumerating it would break the enumeration. Unsaved aliases
			// are only detached from the collection, while stored ones are deleted.
			ArrayList delList = new ArrayList();
			foreach (ShopAlias shopAlias in Aliases) {
				if (!shopAlias.HasValidAlias())
					delList.Add(shopAlias);
			}
			foreach (ShopAlias shopAlias in delList) {
				if (shopAlias.IsNewObject)
					Aliases.Remove(shopAlias);
				else
					shopAlias.Delete();
			}
		}

		protected override void OnSaving() {
			// Alias pruning happens before base.OnSaving runs.
			DeleteShopAliases();
			base.OnSaving();
		}

		protected override void FillWithErrors(ArrayList errors) {
			// A system shop gets this single error, and every other check is skipped.
			if (IsSystem) {
				errors.Add("I negozi di sistema non possono essere modificati.");
				return;
			}
			// The duplicate check runs only when a code is present, so an empty code produces one
			// error rather than two.
			if (!CommonHelper.IsValidString(Code))
				errors.Add("Il codice è obbligatorio.");
			else if (DomainHelper.CodeExists(this, code))
				errors.Add(String.Format("Il codice '{0}' è già stato utilizzato.", code));
			if (!CommonHelper.IsValidString(Name))
				errors.Add("Il nome è obbligatorio.");
			DomainHelper.FillWithAliasErrors(errors, typeof(ShopAlias), Aliases);
		}

		/// <summary>
		/// The clone starts with an empty code and no aliases, so it carries over none of the
		/// original's identifiers. A new code must be entered before the clone passes the code
		/// checks in FillWithErrors.
		/// </summary>
		protected override void InitializeClonedObject(SimpleObject clonedObject) {
			Shop clonedShop = (Shop) clonedObject;
			clonedShop.Code = String.Empty;
			XpoHelper.ClearCollection(clonedShop.Aliases);
		}
	}
}
