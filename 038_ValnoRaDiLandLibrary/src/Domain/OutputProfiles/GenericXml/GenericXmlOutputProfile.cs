/*
 * Configures a minilab output profile that hands each order envelope to an XML-writing job, with
 * its settings kept in custom properties rather than mapped columns. GenerateChannels builds the
 * profile's channels from a zip export: it indexes every element inside Channels sections by its
 * unique id, then turns each PrintProduct whose default-channel id matches one into a new
 * GenericXmlOutputProfileChannel named after the product. FormatEnvelopeNumber and GetProcessJob
 * both read XmlDialect on each call, so changing it switches envelope numbering and the job type
 * for envelopes processed afterwards.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.GenericXml
{
    /// <summary>
    /// Output profile that writes each order envelope as a folder of page images plus an XML
    /// description; the Qualanex dialect switches to a different job and envelope numbering.
    /// </summary>
    [CreableType("Generic XML")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class GenericXmlOutputProfile : MinilabOutputProfile
    {
        public GenericXmlOutputProfile(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.Name = "Generic XML";
            this.RetailerCode = string.Empty;
            this.CreateTransferOrder = true;
            // Places orders in an Orders folder at the root of the drive that holds the system
            // folder; for a system folder of C:\Windows\System32 the root is C:\ and the
            // destination is C:\Orders.
            this.Destination = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Orders");
        }

        /// <summary>
        /// NonPersistent keeps this value out of a mapped column; it is read and written through
        /// the custom property store under the key RetailerCode.
        /// </summary>
        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OutputProfiles_RetailerCode", DomainFieldType.String)]
        [NonPersistent]
        public string RetailerCode
        {
            get { return GetCustomPropertyValue<string>("RetailerCode"); }
            set { SetCustomPropertyValue<string>("RetailerCode", value); }
        }

        [Exportable]
        [DomainField("S_Config_OutputProfiles_ShippingFeeProductionCode", DomainFieldType.String)]
        [NonPersistent]
        public string ShippingFeeProductionCode
        {
            get { return GetCustomPropertyValue<string>("ShippingFeeProductionCode"); }
            set { SetCustomPropertyValue<string>("ShippingFeeProductionCode", value); }
        }

        [Exportable]
        [DomainField("S_Config_OutputProfiles_XmlDialect", DomainFieldType.GenericXmlDialect)]
        [NonPersistent]
        public GenericXmlDialect XmlDialect
        {
            // Returns Standard while no dialect value is stored.
            get { return GetCustomPropertyValue<GenericXmlDialect>("XmlDialect", GenericXmlDialect.Standard); }
            set { SetCustomPropertyValue<GenericXmlDialect>("XmlDialect", value); }
        }

        public override string GetFileFilterForChannelsGeneration()
        {
            return "*.zip|*.zip";
        }

        public override int GetOutputProfileTypePriority()
        {
            return 9;
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(GenericXmlOutputProfileChannel);
        }

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        /// <summary>
        /// Returns true for any pair, so this profile puts no limit on which lines can share an
        /// envelope.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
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

        public override void GenerateChannels(FileInfoEx file)
        {
            // The temporary context owns the unzip folder and disposes it when the using block
            // ends, so only the XML already loaded into memory outlives it.
            using (TemporaryContext context = new TemporaryContext())
            {
                DirectoryInfoEx temporaryDir = context.GetDirectory();

                ZipUtils.UnZip(file.FullName, temporaryDir.FullName, null);

                // Data.txt in the archive root must hold XML; a missing file or malformed content
                // throws here, before any channel is created.
                XElement document = XElement.Load(temporaryDir.GetChildFile("Data.txt").FullName);

                Dictionary<string, XElement> naveelInputChannelsByGuid = new Dictionary<string, XElement>();

                // Indexes every child of every Channels element by Sys_GlobalUniqueId; a repeated
                // id keeps the last element, and an element without the attribute makes Value
                // throw.
                foreach (XElement channels in document.Descendants("Channels"))
                {
                    foreach (XElement node in channels.Elements())
                    {
                        string uniqueId = node.Attribute("Sys_GlobalUniqueId").Value;
                        naveelInputChannelsByGuid[uniqueId] = node;
                    }
                }

                // Creates one channel for each PrintProduct whose default channel id was indexed
                // above; products pointing at an unknown id are skipped without notice.
                foreach (XElement printProduct in document.Descendants("PrintProduct"))
                {
                    string name = printProduct.Attribute("Name").Value;
                    string defaultOutputChannelGuid = printProduct.Attribute("Sys_DefaultOutputProfileChannel_GlobalUniqueId").Value;

                    XElement defaultChannel;

                    if (naveelInputChannelsByGuid.TryGetValue(defaultOutputChannelGuid, out defaultChannel))
                    {
                        // The new channel takes the product name, and its settings are then copied
                        // from the matching exported channel element.
                        OutputProfileChannel channel = GenerateChannel(name, session => new GenericXmlOutputProfileChannel(session));
                        channel.SetPropertiesFromXElement(defaultChannel);
                    }
                }
            }
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
        }

        public override string GetCustomFields()
        {
            // Destination is offered only when order transfer is unsupported; with
            // SupportsOrderTransfer true, the list is the transfer fields followed by
            // RetailerCode,ShippingFeeProductionCode,XmlDialect,RequiresNotes.
            string destinationField = SupportsOrderTransfer ? string.Empty : "Destination,";

            return MinilabTransferOrderFields +
                destinationField +
                "RetailerCode,ShippingFeeProductionCode,XmlDialect,RequiresNotes";
        }

        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            // Qualanex limits envelope numbers to 5 digits; other dialects keep the base
            // formatting.
            if (XmlDialect == GenericXmlDialect.Qualanex)
            {
                return FormatEnvelopeNumberByMaxDigits(candidateNumber, 5);
            }

            return base.FormatEnvelopeNumber(candidateNumber);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            if (XmlDialect == GenericXmlDialect.Qualanex)
            {
                // Both jobs receive the same destination directory; the dialect changes only which
                // job class runs.
                return new QualanexWholesaleLabXmlProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
            }

            return new GenericXmlProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }
    }
}
