/*
 * Sets up a minilab output profile: it fills in its defaults after construction, builds fixed-size
 * channels from a product catalogue, and hands each order envelope to a processing job aimed at
 * its destination directory. Channel generation extracts the chosen file into a temporary
 * directory, reads Products.xml from it and creates one channel for each qualifying product row.
 * The shop code is kept as a custom property rather than a mapped column.
 */
using System;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using System.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1
{
    /// <summary>
    /// Profilo di output di DiLand Studio 1.6.x
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("DiLand Studio 1.6.x")]
    public class DiLandStudioV1OutputProfile : MinilabOutputProfile
    {
        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="DiLandStudioV1OutputProfile"/>.
        /// </summary>
        /// <param name="session">Sessione XPO.</param>
        public DiLandStudioV1OutputProfile(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            // Base defaults are applied first so the values set below override them.
            base.AfterConstruction();
            this.Name = "DiLand Studio 1.6.x";
            this.CanReduceImages = true;
            this.CanEnlargeImages = false;
            this.FillImageBehaviour = FillImageBehaviour.Crop;
            this.FitImageBehaviour = FitImageBehaviour.ApplyWhiteBorders;
            // With a system drive root of C:\ the default destination becomes
            // C:\DiLandLocalOrders.
            this.Destination = System.IO.Path.Combine(PathUtils.SystemDriveRoot, "DiLandLocalOrders");
        }

        /// <summary>
        /// Codice del punto vendita al quale sono legati i certificati importati.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_LuminSys_ShopCode", DomainFieldType.String)]
        [Exportable(Overwrite = false)]
        [NonPersistent]
        public string ShopCode
        {
            // Returns null until a shop code has been stored.
            get { return this.GetCustomPropertyValue<string>("ShopCode", null); }
            set
            {
                SetCustomPropertyValue<string>("ShopCode", value);
            }
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            // Every pair of order lines is refused, whatever their content.
            return false;
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            using (var context = new TemporaryContext())
            {
                var dir = context.GetDirectory();
                // The chosen file is treated as a zip archive and extracted into the temporary
                // directory, which exists only within this using block.
                ZipUtils.UnZip(file.FullName, dir.FullName, null);
                
                var productsFile = dir.GetChildFile("Products.xml");
                // If the archive has no Products.xml, the method returns without creating any
                // channel.
                if (productsFile.Exists)
                {
                    var xdoc = XDocument.Load(productsFile.FullName);
                    foreach (var node in xdoc.Descendants("ProductTable"))
                    {
                        var printingType = node.Element("PrintType").Value;
                        // Rows with any other print type value are skipped.
                        if (printingType.Equals("0") || printingType.Equals("1") || printingType.Equals("2"))
                        {
                            var code = node.Element("Code").Value;
                            var description = node.Element("Description").Value;
                            // Width and height must parse as integers; a non-numeric value makes
                            // int.Parse throw, and a missing element fails on Value, either way
                            // stopping generation partway through the rows.
                            var width = int.Parse(node.Element("Width").Value);
                            var height = int.Parse(node.Element("Height").Value);
                            // Minimum and maximum are set equal, so a row with Width 102 and
                            // Height 152 yields a channel that accepts only 102 by 152 mm. Only
                            // the glossy code is filled, so the channel offers glossy paper alone.
                            this.GenerateChannel(description, session => new DiLandStudioV1OutputProfileChannel(session)
                                {
                                    GlossyChannel = code,
                                    MinHeightInMm = height,
                                    MaxHeightInMm = height,
                                    MinWidthInMm = width,
                                    MaxWidthInMm = width
                                });
                        }
                    }
                }
            }
        }

        public override string GetCustomFields()
        {
            // Destination is offered for editing only when the profile does not support order
            // transfer.
            string writeLocallyFields = (this.SupportsOrderTransfer) ? string.Empty : "Destination,";
            return MinilabTransferOrderFields + writeLocallyFields + "ShopCode,CanReduceImages+CanEnlargeImages,FillImageBehaviour+FitImageBehaviour,RequiresNotes";
        }

        public override string GetFileFilterForChannelsGeneration()
        {
            return "Products.xml|*.xml";
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(DiLandStudioV1OutputProfileChannel);
        }


        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            // The destination directory is resolved when the job is created.
            return new DiLandStudioV1ProcessOrderEnvelopeJob(orderEnvelopeKey, this.GetDestinationDirectory());
        }
    }

}
