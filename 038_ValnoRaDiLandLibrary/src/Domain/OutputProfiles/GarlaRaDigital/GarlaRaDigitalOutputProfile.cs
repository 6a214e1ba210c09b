/*
 * Defines an XPO-persisted output profile that shares its parent's table and keeps its shop
 * settings and auto-correction flag as custom property values instead of columns. It builds its
 * channels from the first sheet of an Excel workbook, one channel per row. Validation requires a
 * shop code and a shop name, and it allows only FTP upload profiles beyond those the base adds.
 * Processing an envelope is handed to GarlaRaDigitalProcessOrderEnvelopeJob, which reads the shop
 * values from this profile to write the order files and URLs.
 */
using System;
using System.Xml;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.Library.Domain.UploadProfiles;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GarlaRaDigital
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("Talmetia Adria Digital")]
    public class GarlaRaDigitalOutputProfile : TransferOrderOutputProfile
    {
        public GarlaRaDigitalOutputProfile(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Stored under the key "AutoCorrection", so it reads false until set; the job writes it as
        /// True or False into client.dat.
        /// </summary>
        [Exportable(Overwrite = false)]
        [DomainField("Applica correzione automatica in laboratorio", DomainFieldType.Boolean)]
        [NonPersistent]
        public bool AutoCorrection
        {
            get { return GetCustomPropertyValue<bool>("AutoCorrection", default(bool)); }
            set { SetCustomPropertyValue("AutoCorrection", value); }
        }

        public override bool CanBePublished
        {
            get { return true; }
        }

        [Exportable(Overwrite = false)]
        [NonPersistent]
        [DomainField("Indirizzo negozio", DomainFieldType.String)]
        public string ShopAddress
        {
            // Reads null until set, so the job's client.dat and URL code substitutes a default for
            // each shop value.
            get { return GetCustomPropertyValue<string>("ShopAddress", null); }
            set { SetCustomPropertyValue("ShopAddress", value); }
        }

        [NonPersistent]
        [Exportable(Overwrite = false)]
        [DomainField("Città negozio", DomainFieldType.String)]
        public string ShopCity
        {
            get { return GetCustomPropertyValue<string>("ShopCity", null); }
            set { SetCustomPropertyValue("ShopCity", value); }
        }

        [DomainField("Codice negozio", DomainFieldType.String)]
        [NonPersistent]
        [Exportable(Overwrite = false)]
        public string ShopCode
        {
            get { return GetCustomPropertyValue<string>("ShopCode", null); }
            set { SetCustomPropertyValue("ShopCode", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("Nome negozio", DomainFieldType.String)]
        [NonPersistent]
        public string ShopName
        {
            get { return GetCustomPropertyValue<string>("ShopName", null); }
            set { SetCustomPropertyValue("ShopName", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("Zona negozio", DomainFieldType.String)]
        [NonPersistent]
        public string ShopZone
        {
            get { return GetCustomPropertyValue<string>("ShopZone", null); }
            set { SetCustomPropertyValue("ShopZone", value); }
        }

        /// <summary>
        /// The fixed Name is assigned only here, after base construction, so a freshly created
        /// profile starts with it.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Name = "Talmetia Adria Digital";
        }

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        public override bool CanEnlarge()
        {
            return true;
        }

        public override bool CanReduce()
        {
            return true;
        }

        /// <summary>
        /// A null or missing file leaves the channels untouched. Otherwise only the first sheet is
        /// read, and it needs the columns Name, Code, Height, MinWidth and MaxWidth.
        /// </summary>
        public override void GenerateChannels(FileInfoEx file)
        {
            if (file != null && file.Exists)
            {
                var ds = ExcelUtils.GetDataSet(file.FullName);
                var dt = ds.Tables[0];

                foreach (System.Data.DataRow dataRow in dt.Rows)
                {
                    var name = dataRow["Name"].ToString().Trim();

                    var code = dataRow["Code"].ToString().Trim();

                    // XmlConvert parses with invariant rules, so decimals need '.', and an empty
                    // or non-numeric cell throws and stops the remaining rows. Each value is
                    // multiplied by 10 before it is stored in the millimetre fields, so a sheet
                    // value of 15 becomes 150.
                    var height = XmlConvert.ToDouble(dataRow["Height"].ToString().Trim()) * 10;
                    var minWidth = XmlConvert.ToDouble(dataRow["MinWidth"].ToString().Trim()) * 10;
                    var maxWidth = XmlConvert.ToDouble(dataRow["MaxWidth"].ToString().Trim()) * 10;

                    var channel = (GarlaRaDigitalOutputProfileChannel)GenerateChannel(name, s => new GarlaRaDigitalOutputProfileChannel(s));
                    channel.Code = code;
                    // Minimum and maximum height are both set to the one Height value, so every
                    // channel has a fixed height.
                    channel.MinHeightInMm = height;
                    channel.MaxHeightInMm = height;
                    // The 0.1 tolerance is applied after scaling. With MinWidth 20 and MaxWidth
                    // 30, the values are 200 and 300 and the channel is variable. With 20 and
                    // 20.005, they are 200 and 200.05, so the width stays fixed at 200.
                    if (Math.Abs(minWidth - maxWidth) > 0.1d)
                    {
                        channel.IsVariable = true;
                        channel.MinWidthInMm = minWidth;
                        channel.MaxWidthInMm = maxWidth;
                    }
                    else
                    {
                        channel.IsVariable = false;
                        channel.MinWidthInMm = minWidth;
                        // A fixed-width channel takes MinWidth for both bounds and ignores
                        // MaxWidth.
                        channel.MaxWidthInMm = minWidth;
                    }
                    channel.GenerateDefaultProduct(true);
                }
            }
        }

        /// <summary>
        /// Each name matches a custom property key used by the getters above.
        /// </summary>
        public override string GetCustomFields()
        {
            return "ShopCode,ShopName,ShopAddress,ShopCity+ShopZone,AutoCorrection";
        }

        public override string GetFileFilterForChannelsGeneration()
        {
            return "GarlaRaDigital.xlsx|*.xlsx";
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(GarlaRaDigitalOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new GarlaRaDigitalProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        public override bool ThereAreUploadProfiles()
        {
            // Relies on the base's upload profile list; any entry at all counts.
            return GetUploadProfiles().Count > 0;
        }

        protected override void AddSupportedUploadProfileType(Action<Type> add)
        {
            base.AddSupportedUploadProfileType(add);
            // Added after the base's types, so FTP extends the base list and does not replace it.
            add(typeof(FtpUploadProfile));
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            // IsNullOrEmpty lets a code made only of spaces pass.
            if (String.IsNullOrEmpty(ShopCode))
            {
                add("Il codice negozio è obbligatorio.");
            }
            if (String.IsNullOrEmpty(ShopName))
            {
                add("Il nome negozio è obbligatorio.");
            }
        }

        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            // Passes a limit of five digits to the base's formatter.
            return FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
        }
    }
}
