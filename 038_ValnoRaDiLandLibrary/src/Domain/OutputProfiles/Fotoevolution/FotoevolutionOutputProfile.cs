/*
 * Configures the Fotoevolution transfer profile, which builds its channels from an embedded
 * product list, requires a shop code, uploads over FTP and hands each order envelope to
 * FotoevolutionProcessOrderEnvelopeJob. Images may be reduced but not enlarged, white borders are
 * applied, and any two order lines may share an envelope. Validation adds a shop-code check and a
 * duplicate product-code check to the base checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fotoevolution
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	[CreableType("Fotoevolution")]
	public class FotoevolutionOutputProfile : TransferOrderOutputProfile
	{
		public FotoevolutionOutputProfile(Session session)
			: base(session)
		{
		}

		public override bool CanBePublished
		{
			get { return true; }
		}

		[NonPersistent]
		[DomainField("S_Config_OutputProfiles_LuminSys_ShopCode", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		public String ShopCode
		{
			get { return GetCustomPropertyValue<string>("ShopCode"); }
			set { SetCustomPropertyValue("ShopCode", value); }
		}
		public override bool ApplyWhiteBorders()
		{
			return true;
		}
		public override bool CanEnlarge()
		{
			return false;
		}
		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			return true;
		}

		public override bool CanReduce()
		{
			return true;
		}

		public override void GenerateChannels(FileInfoEx file)
		{
			// Products.xml is read from the library's embedded resources, and each Product element
			// becomes one fixed-size channel. For example, Width 102 and Height 152 give a minimum
			// and maximum height of 152 and a minimum and maximum width of 102. A missing Name,
			// ProductCode, PrintFormat, Width or Height attribute, or a size that is not an
			// integer, throws.
			Stream stream = Application.GetResourceStream(new Uri("/ValnoRa.DiLand.Library;component/Domain/OutputProfiles/Fotoevolution/Products.xml", UriKind.Relative)).Stream;
			XDocument xDocument = XDocument.Load(stream);
			foreach (XElement currentProduct in xDocument.Root.Elements("Product"))
			{
				string name = currentProduct.Attribute("Name").Value;
				string productCode = currentProduct.Attribute("ProductCode").Value;
				string printFormat = currentProduct.Attribute("PrintFormat").Value;
				int width = int.Parse(currentProduct.Attribute("Width").Value);
				int height = int.Parse(currentProduct.Attribute("Height").Value);
				// default: true
				bool glossy = XLinqUtils.GetAttributeValueOrDefault(currentProduct, "Glossy", "true").Equals("true", StringComparison.OrdinalIgnoreCase);
				// default: true
				bool matte = XLinqUtils.GetAttributeValueOrDefault(currentProduct, "Matte", "true").Equals("true", StringComparison.OrdinalIgnoreCase);

				// Glossy and Matte count as true only when they read "true" in any letter case,
				// and every generated channel is non-variable.
				GenerateChannel(name, session => new FotoevolutionOutputProfileChannel(session, productCode,printFormat, glossy, matte,
						false, height, height, width, width));
			}
		}
		public override String GetCustomFields()
		{
			return "ShopCode";
		}

		/// <summary>
		/// Only the last extension changes, so "order.zip" uploads under the temporary name
		/// "order.send".
		/// </summary>
		public override string GetFtpTemporaryUploadingName(string name)
		{
			// i file partono con estensione .send
			return Path.ChangeExtension(name, ".send");
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(FotoevolutionOutputProfileChannel);
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new FotoevolutionProcessOrderEnvelopeJob(orderEnvelopeKey);
		}
		public override void VerifyAndAddErrors(ICollection<String> errors)
		{
			base.VerifyAndAddErrors(errors);

			// Only channels without a ProductFormat are checked. Each one that shares its
			// ProductCode, ignoring case, with another such channel adds its own error, so a pair
			// of duplicates yields two messages.
			IEnumerable<FotoevolutionOutputProfileChannel> productWithoutFormatList = from FotoevolutionOutputProfileChannel x in Channels
				                                                                          where string.IsNullOrEmpty(x.ProductFormat)
				                                                                          select x;

			foreach (FotoevolutionOutputProfileChannel channel in productWithoutFormatList)
			{
				if(productWithoutFormatList.Count(x => string.Equals(x.ProductCode, channel.ProductCode, StringComparison.OrdinalIgnoreCase)) > 1)
				{
					errors.Add(channel.Name + ": ha codice duplicato " + channel.ProductCode);
				}
			}
		}

		protected override void AddSupportedUploadProfileType(Action<Type> add)
		{
			base.AddSupportedUploadProfileType(add);
			add(typeof(FtpUploadProfile));
		}
		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);
			// ShopCode is required because the processing job builds the order folder name from
			// it.
			if (string.IsNullOrEmpty(ShopCode))
			{
				add("Il codice negozio è obbligatorio.");
			}
		}

		protected override string FormatEnvelopeNumber(int candidateNumber)
		{
			return FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
		}
	}
}
