/*
 * Defines a minilab output profile that writes each order as a folder in a local directory instead
 * of creating a transfer order. On construction it sets its name and destination and builds a
 * fixed set of print-size channels. GetProcessJob then passes that destination to
 * DLogicPrintrlabProcessOrderEnvelopeJob, which writes the pages and an Order.xml there. Several
 * capability overrides return constants, so the matching flags inherited from MinilabOutputProfile
 * have no effect here.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base;
using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DLogicPrintrlab
{
    [CreableType("Printrlab")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class DLogicPrintrlabOutputProfile : MinilabOutputProfile
    {
        public DLogicPrintrlabOutputProfile(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            Name = "Printrlab";
            // With CreateTransferOrder false, GetDestinationDirectory returns Destination, so the
            // process job writes straight into this folder rather than into a transfer order.
            CreateTransferOrder = false;
			Destination = Path.Combine(PathUtils.SystemDriveRoot,"Printrlab");
            GenerateChannels(null);
        }

        public override Boolean ApplyWhiteBorders()
        {
            return false;
        }

        public override Boolean CanEnlarge()
        {
            return false;
        }

        public override Boolean CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }

        public override Boolean CanReduce()
        {
            return false;
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            base.GenerateChannels(file);

            Int32 minWidth = 89;
            Int32 maxWidth = 1000;

            // Keys are the size labels used in channel names and values are millimetres. The first
            // loop builds two variable channels per size, and the second builds fixed-size
            // channels from pairs of sizes.
            var sizes = new Dictionary<String, Int32>() {
                { "10", 102 },
                { "13", 127 },
                { "15", 152 },
                { "20", 203 },
                { "21", 210 }
            };

            foreach (var pair in sizes)
            {
                // Variable channel with a fixed height and a width from 89 mm up to the size
                // itself; for "13" this gives channel "13xS" with height 127 and width 89 to 127.
                GenerateChannel(pair.Key + "xS", s => new DLogicPrintrlabOutputProfileChannel(s, true, pair.Value, pair.Value, minWidth, pair.Value));
                // Counterpart whose width runs from the size up to 1000 mm; for example "13xL" has
                // height 127 and width 127 to 1000.
                GenerateChannel(pair.Key + "xL", s => new DLogicPrintrlabOutputProfileChannel(s, true, pair.Value, pair.Value, pair.Value, maxWidth));
            }

            foreach (var first in sizes)
            {
                foreach (var second in sizes)
                {
                    // Only pairs whose first size is not larger are built, so the five sizes give
                    // 15 fixed channels, including "10x10" and "10x15" (height 102, width 152) but
                    // not "15x10".
                    if (first.Value <= second.Value)
                    {
                        GenerateChannel(first.Key + "x" + second.Key, s => new DLogicPrintrlabOutputProfileChannel(s, first.Value, second.Value));
                    }
                }
            }
        }

        public override String GetCustomFields()
        {
            return "Destination,RequiresNotes";
        }

        public override FillImageBehaviour GetFillImageBehaviour()
        {
            return FillImageBehaviour.CropOnlyIfChanged;
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(DLogicPrintrlabOutputProfileChannel);
        }

        public override Int32 GetOutputProfileTypePriority()
        {
            return 9;
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.Minilab;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(Object orderEnvelopeKey)
        {
            return new DLogicPrintrlabProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }

        protected override String FormatEnvelopeNumber(Int32 candidateNumber)
        {
            var settings = Settings.GetSettings(Session);
            if (settings.ComputerId.HasContent())
            {
                // A ComputerId of "PC1" with candidate 42 gives "PC1-42"; without a ComputerId the
                // result is just "42".
                return settings.ComputerId + "-" + candidateNumber;
            }
            else
            {
                return candidateNumber.ToString();
            }
        }
    }
}
