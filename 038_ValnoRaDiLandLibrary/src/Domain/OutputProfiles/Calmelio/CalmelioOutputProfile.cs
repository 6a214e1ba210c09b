/*
 * Defines an output profile that, when created, names itself, builds a fixed list of print-size
 * channels and registers two FTP upload targets in priority order. Its settings (shop name,
 * e-mail, shop code, zone and group) are read and written as custom properties rather than mapped
 * columns, and validation requires all five. Envelope numbers join the shop code to a wrapping
 * five-digit counter, and transferring an order again assigns a fresh number and writes it into
 * the order's XML descriptor. The job that processes an envelope is chosen from the channel of the
 * envelope's first order line.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using System.Xml;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
  /// <summary>
  /// XPO stores this subclass in its own table; the settings below are marked NonPersistent, so
  /// their values go through the custom property store instead of columns.
  /// </summary>
  [MapInheritance(MapInheritanceType.OwnTable)]
  [CreableType("PhotoSì")]
  public class CalmelioOutputProfile : TransferOrderOutputProfile
  {
    public CalmelioOutputProfile(Session session)
      : base(session)
    {
    }
    
    public override bool CanBePublished
    {
      get { return true; }
    }


		[DomainField("S_Config_OutputProfiles_CalmeLio_Email", DomainFieldType.String)]
		[NonPersistent]
		[Exportable(Overwrite = false)]
		public string Email
		{
			// Returns null until a value is set; the key string must be identical in getter and
			// setter and match the name listed in GetCustomFields, or a stored value is never read
			// back.
			get { return GetCustomPropertyValue<string>("Email", null); }
			set { SetCustomPropertyValue<string>("Email", value); }
		}

		[Exportable(Overwrite = false)]
		[NonPersistent]
		[DomainField("S_Config_OutputProfiles_CalmeLio_EventsColorCorrection", DomainFieldType.CalmelioColorCorrection)]
		public CalmelioColorCorrection EventsColorCorrection
		{
			// Falls back to Normal when no value has been stored.
			get { return GetCustomPropertyValue<CalmelioColorCorrection>("EventsColorCorrection", CalmelioColorCorrection.Normal); }
			set { SetCustomPropertyValue<CalmelioColorCorrection>("EventsColorCorrection", value); }
		}

		[NonPersistent]
		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_CalmeLio_Group", DomainFieldType.String)]
		public string Group
		{
			get { return GetCustomPropertyValue<string>("Group", null); }
			set { SetCustomPropertyValue<string>("Group", value); }
		}

		[DomainField("S_Config_OutputProfiles_CalmeLio_Number", DomainFieldType.String)]
		[NonPersistent]
		[Exportable(Overwrite = false)]
		public string Number
		{
			get { return GetCustomPropertyValue<string>("Number", null); }
			set { SetCustomPropertyValue<string>("Number", value); }
		}

    public override bool PreserveMetadata
    {
      get { return false; }
    }

		[Exportable(Overwrite = false)]
		[DomainField("S_Config_OutputProfiles_CalmeLio_ShopName", DomainFieldType.String)]
		[NonPersistent]
		public string ShopName
		{
			get { return GetCustomPropertyValue<string>("ShopName", null); }
			set { SetCustomPropertyValue<string>("ShopName", value); }
		}

    public override bool UploadZippedDirectoryViaFtp
    {
      get { return true; }
    }

		[NonPersistent]
		[DomainField("Zona", DomainFieldType.String)]
		[Exportable(Overwrite = false)]
		public string Zone
		{
			get { return GetCustomPropertyValue<string>("Zone", null); }
			set { SetCustomPropertyValue<string>("Zone", value); }
		}

		public override void AfterConstruction()
		{
			// XPO calls AfterConstruction for newly created objects, not for ones loaded from the
			// database, so the channels and upload profiles below are added once per new profile.
			base.AfterConstruction();

			Name = "PhotoSì";
			GenerateChannels(null);

			// Two FTP targets are registered with priorities 0 and 1, both with resume enabled so
			// an interrupted upload can continue.
			UploadProfiles.Add(new FtpUploadProfile(Session, "chioschi1.calmelioonline.it", "<ftp-user>", "<ftp-password>")
			{
				Priority = 0,
				ResumeUploadEnabled = true
			});
			UploadProfiles.Add(new FtpUploadProfile(Session, "chioschi2.calmelioonline.it", "<ftp-user>", "<ftp-password>")
			{
				Priority = 1,
				ResumeUploadEnabled = true
			});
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
      // Wrapping both lines in an array lets one predicate reject the pair when either line's
      // product is a composition; a line without a product does not block it.
      var lines = new OrderLine[] { orderLine1, orderLine2 };

      // Non sono permessi prodotti composti per questo output
      if (lines.Any(x => x.Product != null && x.Product.IsComposition))
        return false;

      return true;
    }

    public override bool CanReduce()
    {
      return true;
    }

    public override void GenerateChannels(FileInfoEx file)
    {
      // Three numbers give a fixed size with both bounds equal; the four-number "10x", "12x" and
      // "13x" channels fix the first dimension and allow a range for the second, e.g. 100 by 100
      // to 150 mm.
      GenerateChannel("7,5x10", s => new CalmelioOutputProfileChannel(s, "7.5x10", 75, 100));
      GenerateChannel("10x", s => new CalmelioOutputProfileChannel(s, "10x00", 100, 100, 100, 150));
      GenerateChannel("10x13,33", s => new CalmelioOutputProfileChannel(s, "10x13.33", 100, 133));
      GenerateChannel("10x15", s => new CalmelioOutputProfileChannel(s, "10x15", 100, 150));
      GenerateChannel("12x", s => new CalmelioOutputProfileChannel(s, "12x00", 120, 120, 120, 180));
      GenerateChannel("12x16", s => new CalmelioOutputProfileChannel(s, "12x16", 120, 160));
      GenerateChannel("12x18", s => new CalmelioOutputProfileChannel(s, "12x18", 120, 180));
      GenerateChannel("13x", s => new CalmelioOutputProfileChannel(s, "13x00", 130, 130, 130, 195));
      GenerateChannel("13x17,33", s => new CalmelioOutputProfileChannel(s, "13x17.33", 130, 173));
      GenerateChannel("13x19.5", s => new CalmelioOutputProfileChannel(s, "13x19.5", 130, 195));
      GenerateChannel("15x20", s => new CalmelioOutputProfileChannel(s, "15x20", 150, 200));
      GenerateChannel("15x22,5", s => new CalmelioOutputProfileChannel(s, "15x22.5", 150, 225));
      GenerateChannel("20x20", s => new CalmelioOutputProfileChannel(s, "20x20", 200, 200));
      GenerateChannel("20x25", s => new CalmelioOutputProfileChannel(s, "20x25", 200, 250));
      GenerateChannel("20x30", s => new CalmelioOutputProfileChannel(s, "20x30", 200, 300));
      GenerateChannel("24x24", s => new CalmelioOutputProfileChannel(s, "24x24", 240, 240));
      GenerateChannel("24x30", s => new CalmelioOutputProfileChannel(s, "24x30", 240, 300));
      GenerateChannel("24x36", s => new CalmelioOutputProfileChannel(s, "24x36", 240, 360));
      GenerateChannel("30x30", s => new CalmelioOutputProfileChannel(s, "30x30", 300, 300));
      GenerateChannel("30x40", s => new CalmelioOutputProfileChannel(s, "30x40", 300, 400));
      GenerateChannel("30x45", s => new CalmelioOutputProfileChannel(s, "30x45", 300, 450));
      GenerateChannel("30x60", s => new CalmelioOutputProfileChannel(s, "30x60", 300, 600));
      GenerateChannel("35x35", s => new CalmelioOutputProfileChannel(s, "35x35", 350, 350));
      GenerateChannel("35x50", s => new CalmelioOutputProfileChannel(s, "35x50", 350, 500));
      GenerateChannel("35x70", s => new CalmelioOutputProfileChannel(s, "35x70", 350, 700));
      GenerateChannel("40x40", s => new CalmelioOutputProfileChannel(s, "40x40", 400, 400));
      GenerateChannel("40x50", s => new CalmelioOutputProfileChannel(s, "40x50", 400, 500));
      GenerateChannel("40x60", s => new CalmelioOutputProfileChannel(s, "40x60", 400, 600));
      GenerateChannel("40x80", s => new CalmelioOutputProfileChannel(s, "40x80", 400, 800));
      GenerateChannel("50x50", s => new CalmelioOutputProfileChannel(s, "50x50", 500, 500));
      GenerateChannel("50x60", s => new CalmelioOutputProfileChannel(s, "50x60", 500, 600));
      GenerateChannel("50x70", s => new CalmelioOutputProfileChannel(s, "50x70", 500, 700));
      GenerateChannel("50x75", s => new CalmelioOutputProfileChannel(s, "50x75", 500, 750));
			// PhotoAlbum and EasyPrint share the 100 by 150 size but are routed to their own jobs
			// in GetProcessJob and get a single default paper type in the channel class.
			GenerateChannel("PhotoAlbum", s => new CalmelioOutputProfileChannel(s, "PhotoAlbum", 100, 150));
			GenerateChannel("EasyPrint", s => new CalmelioOutputProfileChannel(s, "EasyPrint", 100, 150));
		}

    public override string GetCustomFields()
    {
      // Every name in this list except RequiredDaysForExpectedDeliveryDate matches a custom
      // property key of this class.
      return "ShopName+Email,Number+Zone+Group,RequiredDaysForExpectedDeliveryDate,EventsColorCorrection";
    }

    public override Type GetOutputProfileChannelType()
    {
      return typeof(CalmelioOutputProfileChannel);
    }

    public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
    {
			// The unit of work only serves to inspect the envelope and is disposed before the job
			// runs; the job receives just the key.
			using (var uow = new UnitOfWork())
			{
				var envelope = uow.GetObjectByKey<OrderEnvelope>(orderEnvelopeKey);
				// Only the first line is inspected, so the envelope's job depends on that line's
				// channel alone; an envelope with no lines gets the prints job.
				var line = envelope.OrderLinesInThisEnvelope.FirstOrDefault();
				if (line == null)
					return new PrintsCalmelioProcessOrderEnvelopeJob(orderEnvelopeKey);

				var channel = line.OutputProfileChannel as CalmelioOutputProfileChannel;
				if (channel == null)
					return new PrintsCalmelioProcessOrderEnvelopeJob(orderEnvelopeKey);

				// Names are compared case-insensitively, so "photoalbum" also selects the album
				// job.
				if (channel.Name.Equals("PhotoAlbum", StringComparison.OrdinalIgnoreCase))
					return new PhotoAlbumCalmelioProcessOrderEnvelopeJob(orderEnvelopeKey);

				if (channel.Name.Equals("EasyPrint", StringComparison.OrdinalIgnoreCase))
					return new EasyPrintCalmelioProcessOrderEnvelopeJob(orderEnvelopeKey);
			}

			// Reached when the first line's channel is neither PhotoAlbum nor EasyPrint.
			return new PrintsCalmelioProcessOrderEnvelopeJob(orderEnvelopeKey);
    }

    public override void TransferOrderAgain(TransferOrder order)
    {
      // Generare il numero d'ordine
      var numbers = DomainHelper.GenerateEnvelopeNumbers(1);
      // A single new number is requested and run through GetEnvelopeNumber, which is expected to
      // format it with FormatEnvelopeNumber.
      var number = GetEnvelopeNumber(numbers.Dequeue());
      order.Number = number;

      // The order directory must contain at least one subdirectory, since First throws otherwise;
      // the first one gets an "x" suffix so its name differs from the earlier transfer.
      var directory = order.Directory.GetDirectories("*").First();
      directory.Rename(directory.Name + "x");

      // The descriptor is looked up after the rename, inside the renamed directory; if there is no
      // order.xml, only the number and the directory name change.
      var file = directory.GetChildFile("order.xml");
      if (file.Exists)
        UpdateOrderDescriptor(file.FullName, "/order/order_info/order_number", number);
    }

    protected override void AddSupportedUploadProfileType(Action<Type> add)
    {
      base.AddSupportedUploadProfileType(add);
      add(typeof(FtpUploadProfile));
    }

    protected override void AddValidationErrors(Action<string> add)
    {
      base.AddValidationErrors(add);

			// Each check is independent, so several missing fields produce several messages in one
			// pass.
			if (String.IsNullOrEmpty(ShopName))
				add("Il nome negozio è obbligatorio.");

			if (String.IsNullOrEmpty(Email))
				add("L'e-mail è obbligatoria.");

			if (String.IsNullOrEmpty(Number))
				add("Il codice negozio è obbligatorio.");

			if (String.IsNullOrEmpty(Zone))
				add("La zona è obbligatoria.");

			if (String.IsNullOrEmpty(Group))
				add("Il codice azienda è obbligatorio.");
    }

    protected override string FormatEnvelopeNumber(int candidateNumber)
    {
      // Calmelio richiede numeri sequenziali, quindi riutilizza gli interi da 0
      // a 99998
      var number = candidateNumber % 99999;

      // Example: shop code "123" and candidate 100000 give 100000 % 99999 = 1, so the result is
      // "0000123" followed by "00001", i.e. "000012300001".
      return Number.PadLeft(7, '0') + Convert.ToString(number).PadLeft(5, '0');
    }

    private void UpdateOrderDescriptor(string path, string xpath, string newValue)
    {
      XmlDocument xmlDocument = new XmlDocument();
      // With no resolver, loading does not fetch external resources that the document refers to.
      xmlDocument.XmlResolver = null;
      xmlDocument.Load(path);
      XmlNode node = xmlDocument.SelectSingleNode(xpath);
      // The file is rewritten only when the XPath matches a node; otherwise it is left unchanged.
      if (node != null)
      {
        node.InnerText = newValue;
        xmlDocument.Save(path);
      }
    }
  }
}
