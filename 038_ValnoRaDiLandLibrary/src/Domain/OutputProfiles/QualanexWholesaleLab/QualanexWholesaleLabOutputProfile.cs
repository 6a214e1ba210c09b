/*
 * Configures an order output profile whose per-lab settings live in custom properties. ShopDetails
 * holds XML of Lab elements keyed by their Code attribute, and every lab lookup here parses that
 * XML again through GetShopDetailsLabNode. Channels of this profile call back into those lookups
 * with their own Lab value. The profile also creates the jobs for downloading updates, updating
 * products, processing envelopes and uploading orders, and it sends envelopes whose first line
 * holds a Pictureplix product to a separate processing job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy;
using DevX = DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab {
	[CreableType("Qualanex Wholesale Lab")]
	[MapInheritanceAttribute(MapInheritanceType.ParentTable)]
	public class QualanexWholesaleLabOutputProfile : TransferOrderOutputProfile {

		#region Construction

		public QualanexWholesaleLabOutputProfile(DevX.Session session) : base (session) {
		}

		#endregion

		#region Public properties
		
		public override bool CanManuallyCreateProducts {
			get { return false; }
		}
		
		/// <summary>
		/// NonPersistent means XPO maps no column for this property; the value is kept through the
		/// custom-property store under the key "IdentifyNumber", and it reads as null until set.
		/// </summary>
		[NonPersistent]
		[DomainField("Identify Number", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		public string IdentifyNumber {
			get { return GetCustomPropertyValue<string>("IdentifyNumber", null); }
			set { SetCustomPropertyValue("IdentifyNumber", value); }
		}

		[NonPersistent]
		[DomainField("Labs", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		public string Labs {
			get { return GetCustomPropertyValue<string>("Labs", null); }
			set { SetCustomPropertyValue("Labs", value); }
		}

	    [NonPersistent]
		[DomainField("Shop Code", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		public string ShopCode
	    {
	        get { return GetCustomPropertyValue<string>("ShopCode", null); }
	        set { SetCustomPropertyValue("ShopCode", value); }
	    }

		/// <summary>
		/// Holds the XML that GetOutputProfileFixFees and GetShopDetailsLabNode read; unlike the
		/// three properties above, it carries no DomainField attribute.
		/// </summary>
		[NonPersistent]
		[Exportable(Overwrite = false)]
		public string ShopDetails {
			get { return GetCustomPropertyValue<string>("ShopDetails", null); }
			set { SetCustomPropertyValue("ShopDetails", value); }
		}

		#endregion

		#region Construction
		
		public override void AfterConstruction() {
			base.AfterConstruction();
			Name = "Qualanex Wholesale Lab";
		}
		
		#endregion

		#region IOutputProfile members

		public override bool ApplyWhiteBorders() {
			return true;
		}

		public override bool CanEnlarge() {
			return true;
		}

		/// <summary>
		/// Two lines share an envelope only when neither holds a Pictureplix product and both
		/// channels yield the same envelope code, compared ignoring case. Both channels are cast to
		/// the Qualanex channel type and used without a null check.
		/// </summary>
		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2) {
			var orderLines = new [] {orderLine1, orderLine2};

			var products = orderLines.Select(x => x.Product);
			// Pictureplix products must be isolated by themselves.
			if (products.Any(x => x is PictureplixProduct)) {
				return false;
			}
		
			var outputProfileChannel1 = orderLine1.OutputProfileChannel as QualanexWholesaleLabOutputProfileChannel;
			var outputProfileChannel2 = orderLine2.OutputProfileChannel as QualanexWholesaleLabOutputProfileChannel;
			return string.Equals(outputProfileChannel1.GetDiLandCanExistInTheSameOrderEnvelopeCode(), 
				outputProfileChannel2.GetDiLandCanExistInTheSameOrderEnvelopeCode(), StringComparison.OrdinalIgnoreCase);
		}

		public override bool CanReduce() {
			return true;
		}

		public override string GetCustomFields() {
			return "ShopCode";
		}
		
		public override Job GetDownloadUpdatesFromServerJob() {
			DirectoryInfoEx directory = DiLandRepository.Current.QualanexWholesaleLabDirectory;
			return new DownloadQualanexWholesaleLabUpdatesFromServerJob(Oid, directory);
		}

		public override Type GetOutputProfileChannelType() {
			return typeof (QualanexWholesaleLabOutputProfileChannel);
		}
		
		public override Dictionary<string, decimal> GetOutputProfileFixFees() {
			var shippingFees = new Dictionary<string, decimal>();

			// With no shop details, no lab has a fixed fee, so an empty dictionary is returned.
			if (ShopDetails.IsNullOrEmpty()) {
				return shippingFees;
			}

			var element = XElement.Parse(ShopDetails);
			// Descendants matches Lab elements at any depth, not just direct children of the root.
			foreach (var labElement in element.Descendants("Lab")) {
				bool isEnabled = labElement.GetAttributeValueOrDefault("IsEnabled", false);
				if (isEnabled) {
					var labCode = labElement.GetAttributeValueOrDefault("Code", string.Empty);
					if (labCode.HasContent()) {
						// Example: <Lab Code="A" IsEnabled="true" DefaultShippingFee="4.5"/> gives
						// {"A": 4.5}, and a missing fee gives 0; disabled or code-less labs are
						// skipped, and two enabled labs with the same exact code make Add throw.
						shippingFees.Add(labCode, labElement.GetAttributeValueOrDefault("DefaultShippingFee", 0m));
					}
				}
			}
			return shippingFees;
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey) {
			// The unit of work is opened only to inspect the first line's product and is disposed
			// before returning; the jobs carry just the key, and an empty envelope falls through
			// to the Qualanex job.
			using (var unitOfWork = new DevX.UnitOfWork()) {
				var orderEnvelope = unitOfWork.GetObjectByKey<OrderEnvelope>(orderEnvelopeKey);
				OrderLine orderLine = orderEnvelope.OrderLinesInThisEnvelope.FirstOrDefault();
				if (orderLine != null && orderLine.Product is PictureplixProduct) {
					return new PictureplixProcessOrderEnvelopeJob(orderEnvelopeKey);
				}
			}
			return new QualanexWholesaleLabProcessOrderEnvelopeJob(orderEnvelopeKey);
		}

		public override Job GetUpdateProductsJob(bool forceRegeneration) {
			DirectoryInfoEx directory = DiLandRepository.Current.QualanexWholesaleLabDirectory;
			return new UpdateQualanexWholesaleLabProductsJob(directory, forceRegeneration);
		}

		public override ICollection<Job> GetUploadOrdersJobs(TimeSpan safeDelay) {
			var jobs = new List<Job>();

			// Need to call ToList() here so the original orders might be safely disposed,
			// otherwise DevExpress close the session and the UploadOrders job would get broken.
			var orderOids = GetTransferibleOrders(safeDelay).Select(x => x.Oid).Cast<object>().ToList();
			// All transferable orders go into one upload job, so the returned collection always
			// has exactly one entry.
			var uploadOrdersJob = new QualanexWholesaleLabUploadOrdersJob(orderOids);
			jobs.Add(uploadOrdersJob);
			return jobs;
		}

		public override void TransferOrderAgain(TransferOrder order) {
			// Creates new envelope number following pattern, renames original directory containing order.
			var numberGenerator = DomainHelper.GenerateEnvelopeNumbers(1);
			var newEnvelopeNumber = GetEnvelopeNumber(numberGenerator.Dequeue());

			order.Number = newEnvelopeNumber;

			// Takes the first subdirectory and its first XML file; First throws if either is
			// missing.
			DirectoryInfoEx dir = order.Directory.GetDirectories("*").First();
			FileInfoEx orderFile = dir.GetFiles("*.xml").First();
			FileInfoEx newOrderFile = dir.GetChildFile(newEnvelopeNumber + ".xml");

			// Changes order number.
			var xDocument = XDocument.Load(orderFile.FullName);
			// Rewrites ordersession/order/orderid; the new file is saved before the old one is
			// deleted, so a failed save leaves the original in place.
			xDocument.Element("ordersession").Element("order").Element("orderid").Value = newEnvelopeNumber;
			xDocument.Save(newOrderFile.FullName);
			orderFile.SafeDelete();

			// Appends "x" to the directory name, e.g. "00042" becomes "00042x".
			dir.Rename(dir.Name + "x");
		}

		public override void VerifyConnectivity() {
			QualanexWholesaleLabService proxy = ProxyManager.GetProxies().QualanexWholesaleLabService;
			// The call is made only to reach the service; any exception it raises propagates to
			// the caller as the connectivity failure.
			proxy.GetUploadOrderFileUri();
		}

		/// <summary>
		/// The lab lookups below return an empty string or 0 when ShopDetails is empty or no lab
		/// matches; a matched Lab element must carry the attribute read, or the .Value access
		/// throws.
		/// </summary>
		internal string GetCustomerNumberByLab(string lab) {
			var labElement = GetShopDetailsLabNode(lab);
			if (labElement == null) {
				return string.Empty;
			}

			return labElement.Attribute("CustomerNumber").Value;
		}

		internal decimal GetDiscountByLab(string lab) {
			var labElement = GetShopDetailsLabNode(lab);
			if (labElement == null) {
				return 0m;
			}

			// XmlConvert parses XML-style decimals regardless of culture: "12.5" works, "12,5"
			// throws FormatException.
			return XmlConvert.ToDecimal(labElement.Attribute("Discount").Value);
		}

		internal decimal GetExpressShippingFeeByLab(string lab) {
			var labElement = GetShopDetailsLabNode(lab);
			if (labElement == null) {
				return 0m;
			}

			return XmlConvert.ToDecimal(labElement.Attribute("ExpressShippingFee").Value);
		}

		internal string GetShippingFeeProductNumber(string lab) {
			var labElement = GetShopDetailsLabNode(lab);
			if (labElement == null) {
				return string.Empty;
			}
			// Unlike the other lookups, a missing ShippingFeeProductNumber attribute yields an
			// empty string instead of throwing.
			return labElement.GetAttributeValueOrDefault("ShippingFeeProductNumber", string.Empty);
		}
		
		#endregion

		#region Protected methods

		/// <summary>
		/// Example: IdentifyNumber "QW" and candidate 42 give "QW" plus the result of
		/// FormatEnvelopeNumberByMaxDigits(42, 5); OrDefault("") stands in for an unset
		/// IdentifyNumber.
		/// </summary>
		protected override string FormatEnvelopeNumber(int candidateNumber) {
			string identifyNumber = IdentifyNumber.OrDefault("");
			return identifyNumber + this.FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
		}
		
		protected override void OnDeleted() {
			base.OnDeleted();
			// Clears the hash registered under "QualanexWholesaleLabProductsFile" once this
			// profile is deleted.
			ObjectHashRegistry.UpdateHash("QualanexWholesaleLabProductsFile", string.Empty);
		}


		#endregion

		#region Private methods
		
	    private XElement GetShopDetailsLabNode(string lab) {
	        if (ShopDetails.IsNullOrEmpty()) {
	            return null;
	        }

	        var shopDetails = XElement.Parse(ShopDetails);
	        // Matches Code case-insensitively and returns the first hit; a Lab element without a
	        // Code attribute makes the lambda throw.
	        return shopDetails.Descendants("Lab").FirstOrDefault(x => x.Attribute("Code").Value.Equals(lab, StringComparison.OrdinalIgnoreCase));
	    }

        #endregion

    }
}
