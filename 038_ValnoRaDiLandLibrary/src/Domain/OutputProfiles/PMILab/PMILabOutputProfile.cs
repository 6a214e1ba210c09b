/*
 * Holds the settings for one order output profile: a company, currency, shipper, shop code and a
 * delivery address, each kept as a named custom property. It builds its channels from the first
 * sheet of an .xlsx workbook. It hands out the jobs that process envelopes and upload orders. It
 * decides which order lines may share an envelope by comparing the multi-product strategy of their
 * channels. Validation accepts only three company names, and those names also choose the server
 * orders URL.
 */
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("PMI Lab")]
	public class PMILabOutputProfile : TransferOrderOutputProfile
	{
		public PMILabOutputProfile(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// Each address, currency, shipper and shop code property is stored under a custom-property
		/// key equal to its own name and reads as null until set. These keys must match the names
		/// listed in GetCustomFields. Company is the only one marked Exportable without Overwrite =
		/// false.
		/// </summary>
		[Exportable(Overwrite = false)]
		[DomainField("City", DomainFieldType.String)]
		[NonPersistent]
		public string AddressCity
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressCity", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressCity", value);
			}
		}

		[DomainField("Country", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressCountry
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressCountry", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressCountry", value);
			}
		}

		[DomainField("Deliver To", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressDeliverTo
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressDeliverTo", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressDeliverTo", value);
			}
		}

		[DomainField("E-mail", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressEmail
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressEmail", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressEmail", value);
			}
		}

		[DomainField("Postal Code", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressPostalCode
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressPostalCode", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressPostalCode", value);
			}
		}

		[DomainField("State", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressState
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressState", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressState", value);
			}
		}

		[DomainField("Street (Line 1)", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressStreetLine1
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressStreetLine1", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressStreetLine1", value);
			}
		}

		[DomainField("Street (Line 2)", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string AddressStreetLine2
		{
			get
			{
				return GetCustomPropertyValue<string>("AddressStreetLine2", null);
			}
			set
			{
				SetCustomPropertyValue<string>("AddressStreetLine2", value);
			}
		}

		public override bool CanBePublished
		{
			get
			{
				return true;
			}
		}

		[DomainField("Company", DomainFieldType.String)]
		[Exportable]
		[NonPersistent]
		public string Company
		{
			get
			{
				return GetCustomPropertyValue<string>("Company", null);
			}
			set
			{
				SetCustomPropertyValue<string>("Company", value);
			}
		}

		[DomainField("Currency", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string Currency
		{
			get
			{
				return GetCustomPropertyValue<string>("Currency", null);
			}
			set
			{
				SetCustomPropertyValue<string>("Currency", value);
			}
		}

		[DomainField("Requested Shipper", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string RequestedShipper
		{
			get
			{
				return GetCustomPropertyValue<string>("RequestedShipper", null);
			}
			set
			{
				SetCustomPropertyValue<string>("RequestedShipper", value);
			}
		}

		[DomainField("Shop Code", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		[NonPersistent]
		public string ShopCode
		{
			get
			{
				return GetCustomPropertyValue<string>("ShopCode", null);
			}
			set
			{
				SetCustomPropertyValue<string>("ShopCode", value);
			}
		}

		/// <summary>
		/// Runs base initialization first, then gives a new profile its display name and the AUD /
		/// AU defaults for currency and country.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			base.Name = "PMI Lab";
			Currency = "AUD";
			AddressCountry = "AU";
		}

		public override bool ApplyWhiteBorders()
		{
			return true;
		}

		public override bool CanEnlarge()
		{
			return false;
		}

		/// <summary>
		/// Both order lines must have channels of type PMILabOutputProfileChannel, or the casts
		/// throw InvalidCastException. If either channel uses Single, the lines never share an
		/// envelope. Otherwise they share one only when the strategies are equal: Default with
		/// Default gives true.
		/// </summary>
		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			PMILabOutputProfileChannel firstChannel = (PMILabOutputProfileChannel)orderLine1.OutputProfileChannel;
			PMILabOutputProfileChannel secondChannel = (PMILabOutputProfileChannel)orderLine2.OutputProfileChannel;
			if (firstChannel.MultiProductStrategy == PMILabOutputProfileChannelMultiProductStrategy.Single)
			{
				return false;
			}
			if (secondChannel.MultiProductStrategy == PMILabOutputProfileChannelMultiProductStrategy.Single)
			{
				return false;
			}
			return firstChannel.MultiProductStrategy == secondChannel.MultiProductStrategy;
		}

		public override bool CanReduce()
		{
			return true;
		}

		/// <summary>
		/// Does nothing when the file is null or missing. Every row of the first sheet must supply
		/// Name, Width, Height, DPI, Pcode and Format. Width, Height and DPI go through int.Parse,
		/// so a value such as "10.5" throws FormatException. Example: Width 100, Height 150 and DPI
		/// 300 give a 100 × 150 mm channel at 300 dpi on both axes.
		/// </summary>
		public override void GenerateChannels(FileInfoEx file)
		{
			if (file != null && file.Exists)
			{
				DataSet dataSet = ExcelUtils.GetDataSet(file.FullName);
				foreach (DataRow row in dataSet.Tables[0].Rows)
				{
					string channelName = row["Name"].ToString();
					int width = int.Parse(row["Width"].ToString());
					int height = int.Parse(row["Height"].ToString());
					int dpi = int.Parse(row["DPI"].ToString());
					// The factory passed to the base only tells it how to create a channel of this
					// profile's channel type; the cast depends on that factory.
					PMILabOutputProfileChannel channel = (PMILabOutputProfileChannel)base.GenerateChannel(channelName, (Session session) => new PMILabOutputProfileChannel(session));
					channel.Pcode = row["Pcode"].ToString();
					channel.Format = row["Format"].ToString();
					channel.WidthInMm = (double)width;
					channel.HeightInMm = (double)height;
					channel.DpiX = dpi;
					channel.DpiY = dpi;
				}
			}
		}

		/// <summary>
		/// Each call gives a fresh GUID followed by a fixed suffix, so two calls never return the
		/// same ID.
		/// </summary>
		public string GenerateNewPayloadID()
		{
			return string.Concat(Guid.NewGuid().ToString(), "@SampleShop");
		}

		/// <summary>
		/// These comma-separated names must match the custom-property keys used by the properties
		/// above.
		/// </summary>
		public override string GetCustomFields()
		{
			return "Company,ShopCode,Currency,RequestedShipper,AddressDeliverTo,AddressStreetLine1,AddressStreetLine2,AddressCity,AddressState,AddressPostalCode,AddressCountry,AddressEmail";
		}

		/// <summary>
		/// Uses the "description|pattern" file-dialog filter form, so only .xlsx files are offered.
		/// </summary>
		public override string GetFileFilterForChannelsGeneration()
		{
			return "PMILab.xlsx|*.xlsx";
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(PMILabOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new PMILabProcessOrderEnvelopeJob(orderEnvelopeKey);
		}

		/// <summary>
		/// Chooses by Company. One test company gets a test URL and the upload-test company gets
		/// null. A null company, or any other value, falls through to the production URL.
		/// </summary>
		public string GetServerOrdersUrl()
		{
			string company = this.Company;
			if (company != null)
			{
				if (company == "SampleShopTest")
				{
					return "http://orders.printernet.com:8080/SampleShopTest/default.SampleShopTest";
				}
				else if (company == "SampleShopTestUpload")
				{
					return null;
				}
			}
			return "http://orders.printernet.com:8080/sampleshopprod/default.sampleshopprod";
		}

		/// <summary>
		/// Always returns exactly one upload job. That job carries the Oid of every order the base
		/// reports as transferable for safeDelay, even when that list is empty.
		/// </summary>
		public override ICollection<Job> GetUploadOrdersJobs(TimeSpan safeDelay)
		{
			List<Job> jobs = new List<Job>();
			List<object> orderKeys = (from x in base.GetTransferibleOrders(safeDelay)
								 select x.Oid).Cast<object>().ToList<object>();
			jobs.Add(new PMILabUploadOrdersJob(orderKeys));
			return jobs;
		}

		/// <summary>
		/// Takes the first subdirectory of the order's directory and the first .xml file inside it.
		/// First throws InvalidOperationException if either is missing. The root payloadID
		/// attribute is then replaced with a new ID, and the file is saved back in place.
		/// </summary>
		public override void TransferOrderAgain(TransferOrder order)
		{
			FileInfoEx fileInfoEx = order.Directory.GetDirectories("*").First<DirectoryInfoEx>().GetFiles("*.xml").First<FileInfoEx>();
			XDocument xDocument = XDocument.Load(fileInfoEx.FullName);
			string payloadID = this.GenerateNewPayloadID();
			xDocument.Root.SetAttributeValue("payloadID", payloadID);
			xDocument.Save(fileInfoEx.FullName, SaveOptions.None);
		}

		/// <summary>
		/// Base errors are added first. A null Company is also reported, because Contains finds no
		/// match for it.
		/// </summary>
		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);
			if (!(new string[] { "SampleShop", "SampleShopTest", "SampleShopTestUpload" }).Contains(this.Company))
			{
				add("Company is wrong!");
			}
		}
	}
}
