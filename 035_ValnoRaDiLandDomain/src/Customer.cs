/*
 * Persistent customer record with contact details, two addresses, a code and an association to
 * orders. New codes come from GetNewCode, which scans stored customers once for the highest
 * numeric code and then increments an in-memory counter; AfterConstruction and cloning both draw
 * from it. Internet customers are found or created by their internet code, and deletion is refused
 * while any order refers to the customer.
 */
using System;
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	public class Customer : ComplexObject
	{
		public static Customer FindOrCreateCustomerByInternetCode(string internetCode)
		{
			// Only the first match is used if several customers share the code. A new customer
			// also takes a code from GetNewCode in AfterConstruction, then has Source overridden
			// and is saved at once.
			Session currentSession = Session.DefaultSession;

			BinaryOperator searchByInternetCode = new BinaryOperator("InternetCode", internetCode);
			Customer customer = currentSession.FindObject(typeof(Customer), searchByInternetCode) as Customer;
			if (customer == null)
			{
				customer = new Customer();
				customer.InternetCode = internetCode;
				customer.Source = CustomerSource.Internet;
				customer.Save();
			}

			return customer;
		}

		/// <summary>
		/// int.MinValue marks that stored codes have not been scanned yet; after the first call the
		/// field holds the last code handed out.
		/// </summary>
		private static int lastCode;
		static Customer()
		{
			lastCode = int.MinValue;
		}

		public static int GetNewCode()
		{
			// Only the first call reads the database; later calls just increment, so codes stored
			// by others afterwards are not seen.
			if (lastCode == int.MinValue)
			{
				// Starting from zero means the first code is 1 when no stored code is a positive
				// integer.
				lastCode = 0;

				XPCollection customers = new XPCollection(typeof(Customer));
				foreach (Customer customer in customers)
				{
					double doubleCode = 0;
					// NumberStyles.Integer allows surrounding whitespace and a leading sign.
					// Codes outside the int range are skipped, as Convert.ToInt32 would throw
					// OverflowException for them.
					if (Double.TryParse(customer.Code, System.Globalization.NumberStyles.Integer, null, out doubleCode)
						&& doubleCode >= int.MinValue && doubleCode <= int.MaxValue)
					{
						int customerCode = Convert.ToInt32(doubleCode);
						if (customerCode > lastCode)
							lastCode = customerCode;
					}
				}
			}

			// Example: stored codes "0007", "0012" and "A5" give lastCode 12, so this returns 13,
			// which callers format as "0013".
			return ++lastCode;
		}

		private string code = string.Empty;
		[Indexed]
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		private string card = string.Empty;
		[Indexed]
		public string Card
		{
			get { return card; }
			set { card = value; }
		}

		private string internetCode = string.Empty;
		[Indexed]
		public string InternetCode
		{
			get { return internetCode; }
			set { internetCode = value; }
		}

		private CustomerSource source = CustomerSource.Normal;
		public CustomerSource Source
		{
			get { return source; }
			set { source = value; }
		}

		private string name1 = string.Empty;
		public string Name1
		{
			get { return name1; }
			set { name1 = value; }
		}

		private string name2 = string.Empty;
		public string Name2
		{
			get { return name2; }
			set { name2 = value; }
		}

		public string FullName
		{
			// An empty Name2 leaves a trailing space.
			get { return string.Format("{0} {1}", name1, name2); }
		}

		private string phoneNumber = string.Empty;
		public string PhoneNumber
		{
			get { return phoneNumber; }
			set { phoneNumber = value; }
		}

		private string faxNumber = string.Empty;
		public string FaxNumber
		{
			get { return faxNumber; }
			set { faxNumber = value; }
		}

		private string emailAddress = string.Empty;
		public string EmailAddress
		{
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		private string fiscalCode = string.Empty;
		public string FiscalCode
		{
			get { return fiscalCode; }
			set { fiscalCode = value; }
		}

		private string partitaIva = string.Empty;
		public string PartitaIva
		{
			get { return partitaIva; }
			set { partitaIva = value; }
		}

		private string addressLine1 = string.Empty;
		public string AddressLine1
		{
			get { return addressLine1; }
			set { addressLine1 = value; }
		}

		private string postalCode1 = string.Empty;
		public string PostalCode1
		{
			get { return postalCode1; }
			set { postalCode1 = value; }
		}

		private string city1 = string.Empty;
		public string City1
		{
			get { return city1; }
			set { city1 = value; }
		}

		private string province1 = string.Empty;
		public string Province1
		{
			get { return province1; }
			set { province1 = value; }
		}

		private string country1 = string.Empty;
		public string Country1
		{
			get { return country1; }
			set { country1 = value; }
		}

		private string addressLine2 = string.Empty;
		public string AddressLine2
		{
			get { return addressLine2; }
			set { addressLine2 = value; }
		}

		private string postalCode2 = string.Empty;
		public string PostalCode2
		{
			get { return postalCode2; }
			set { postalCode2 = value; }
		}

		private string city2 = string.Empty;
		public string City2
		{
			get { return city2; }
			set { city2 = value; }
		}

		private string province2 = string.Empty;
		public string Province2
		{
			get { return province2; }
			set { province2 = value; }
		}

		private string country2 = string.Empty;
		public string Country2
		{
			get { return country2; }
			set { country2 = value; }
		}

		public override string Caption
		{
			// Unsaved customers show a placeholder instead of their name.
			get { return IsNewObject ? "Senza nome" : FullName; }
		}

		[Association("Customer-Order", typeof(Order))]
		public XPCollection Orders
		{
			get { return GetCollection("Orders"); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();

			// Every constructed customer uses up a number even if it is never saved; "0000" pads
			// to four digits, so 13 becomes "0013" while 12345 stays as it is.
			code = GetNewCode().ToString("0000");
			source = CustomerSource.Normal;
		}

		public override bool CanDelete()
		{
			// Queries stored orders whose Customer is this object; a single one is enough to block
			// deletion.
			XPCollection orders = new XPCollection(typeof(Order), new BinaryOperator("Customer", this));
			if (orders.Count > 0)
				return false;

			return true;
		}

		protected override void FillWithErrors(ArrayList errors)
		{
			if (!CommonHelper.IsValidString(Code))
			{
				errors.Add("Il codice è obbligatorio.");
			}
			else if (DomainHelper.CodeExists(this, code))
			{
				errors.Add(string.Format("Il codice '{0}' è già stato utilizzato.", code));
			}
			if (!CommonHelper.IsValidString(Name1))
			{
				errors.Add("Il nome è obbligatorio.");
			}
		}

		protected override void InitializeClonedObject(SimpleObject clonedObject)
		{
			base.InitializeClonedObject(clonedObject);

			Customer cloned = (Customer)clonedObject;

			// The clone gets a fresh code so that it does not fail the duplicate-code check
			// against the original.
			cloned.Code = GetNewCode().ToString("0000");
		}
	}
}
