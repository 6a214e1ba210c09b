/*
 * Holds a retailer account's codes, password and server replication id, along with its associated
 * orders and products. AccountAndRetailerCode joins the two codes for display, for instance in
 * RetailerProduct filter group names.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObject("S_Config_RetailerConfiguration_SingularName", "AccountCode", "AccountCode")]
	public class RetailerConfiguration : DomainObject
	{
		public RetailerConfiguration(Session session)
			: base(session)
		{
		}

		public string AccountAndRetailerCode
		{
			get
			{
				// Each code goes through OrDefault(""), so "A1" and "R2" give "A1 / R2", and the
				// separator is present in every result.
				return String.Format("{0} / {1}", AccountCode.OrDefault(""), RetailerCode.OrDefault(""));
			}
		}

		[DomainField("S_Config_RetailerConfiguration_AccountCode", DomainFieldType.String)]
		public string AccountCode
		{
			get { return GetPropertyValue<string>("AccountCode"); }
			set { SetPropertyValue("AccountCode", value); }
		}

		[Association]
		public XPCollection<Order> Orders
		{
			get { return GetCollection<Order>("Orders"); }
		}

		[DomainField("S_Texts_Password", DomainFieldType.String)]
		public string Password
		{
			get { return GetPropertyValue<string>("Password"); }
			set { SetPropertyValue("Password", value); }
		}

		[Association]
		public XPCollection<Product> Products
		{
			get { return GetCollection<Product>("Products"); }
		}

		[DomainField("S_Config_RetailerConfiguration_RetailerCode", DomainFieldType.String)]
		public string RetailerCode
		{
			get { return GetPropertyValue<string>("RetailerCode"); }
			set { SetPropertyValue("RetailerCode", value); }
		}

		public string RetailerServerReplicationId
		{
			get { return GetPropertyValue<string>("RetailerServerReplicationId"); }
			set { SetPropertyValue("RetailerServerReplicationId", value); }
		}

		/// <summary>
		/// Lists the three editable values; RetailerServerReplicationId is not included.
		/// </summary>
		public override string GetFields() { return "AccountCode,RetailerCode,Password"; }
	}
}
