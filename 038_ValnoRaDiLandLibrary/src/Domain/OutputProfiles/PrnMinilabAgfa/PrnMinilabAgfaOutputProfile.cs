/*
 * Describes an Agfa minilab output device. Its settings are held as custom properties rather than
 * columns, and MapInheritance puts the class in the parent OutputProfile table. AfterConstruction
 * fills in defaults and then builds the fixed list of print-size channels through
 * GenerateChannels. GetProcessJob hands each order envelope to
 * PrnMinilabAgfaProcessOrderEnvelopeJob, pointed at the Tools\PrnMinilabAgfa folder under the
 * application base directory. That job reads MachineID, both paper surface strings and
 * RemoteOrdersDirectory from this profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using Org.Mentalis.Files;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrnMinilabAgfa
{
	[CreableType("Agfa")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PrnMinilabAgfaOutputProfile : OutputProfile
	{
		public PrnMinilabAgfaOutputProfile(Session session)
			: base(session) { }

		[NonPersistent]
		[DomainField("Machine ID", DomainFieldType.String)]
		[Exportable]
		public string MachineID
		{
			// Returns null until a value is stored; AfterConstruction sets "200" for new profiles.
			get { return GetCustomPropertyValue<string>("MachineID", null); }
			set { SetCustomPropertyValue("MachineID", value); }
		}

		[NonPersistent]
		[DomainField("Glossy Paper Surface", DomainFieldType.String)]
		[Exportable]
		public string PaperSurfaceGlossy
		{
			// The job writes this text as Paper_Surface for glossy order lines, and
			// PaperSurfaceMatte for all other paper types.
			get { return GetCustomPropertyValue<string>("PaperSurfaceGlossy", null); }
			set { SetCustomPropertyValue("PaperSurfaceGlossy", value); }
		}

		[NonPersistent]
		[DomainField("Matte Paper Surface", DomainFieldType.String)]
		[Exportable]
		public string PaperSurfaceMatte
		{
			get { return GetCustomPropertyValue<string>("PaperSurfaceMatte", null); }
			set { SetCustomPropertyValue("PaperSurfaceMatte", value); }
		}

		[NonPersistent]
		[DomainField("D-workflow orders directory (if use in LAN)", DomainFieldType.Directory)]
		[Exportable(Overwrite = false)]
		public string RemoteOrdersDirectory
		{
			// When this has content, the job writes the order folder here instead of the local
			// orders folder and drops confirmed.txt rather than running the executable.
			get { return GetCustomPropertyValue<string>("RemoteOrdersDirectory", null); }
			set { SetCustomPropertyValue("RemoteOrdersDirectory", value); }
		}

		public override bool SupportsChannelsGeneration
		{
			get { return true; }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			this.Name = "Agfa";
			this.DpiX = 300;
			this.DpiY = 300;
			MachineID = "200";
			PaperSurfaceGlossy = "Glossy";
			PaperSurfaceMatte = "Matte";
			// Builds the channel list when the profile is created, so a new profile already has
			// every size. No file is needed for this, so null is passed.
			this.GenerateChannels(null);
		}

		public override bool ApplyWhiteBorders()
		{
			return true;
		}

		public override bool CanEnlarge()
		{
			return true;
		}

		/// <summary>
		/// Always false, so order lines never share an envelope. The job relies on this: it calls
		/// Single() on the envelope's lines.
		/// </summary>
		public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
		{
			return false;
		}
		public override bool CanReduce()
		{
			return true;
		}

		/// <summary>
		/// Each label maps to a fixed-size channel built as (session, heightInMm, widthInMm);
		/// "10x15" becomes 102 by 152 mm, and "15x10" is the same pair swapped (152 by 102).
		/// </summary>
		public override void GenerateChannels(FileInfoEx file)
		{
			GenerateChannel("9x11", session => new PrnMinilabAgfaOutputProfileChannel(Session, 89, 110));
			GenerateChannel("9x13", session => new PrnMinilabAgfaOutputProfileChannel(Session, 89, 127));
			GenerateChannel("10x13", session => new PrnMinilabAgfaOutputProfileChannel(Session, 102, 130));
			GenerateChannel("10x15", session => new PrnMinilabAgfaOutputProfileChannel(Session, 102, 152));
			GenerateChannel("10x18", session => new PrnMinilabAgfaOutputProfileChannel(Session, 102, 180));
			GenerateChannel("11x15", session => new PrnMinilabAgfaOutputProfileChannel(Session, 114, 152));
			GenerateChannel("13x9", session => new PrnMinilabAgfaOutputProfileChannel(Session, 127, 89));
			GenerateChannel("13x17", session => new PrnMinilabAgfaOutputProfileChannel(Session, 127, 170));
			GenerateChannel("13x18", session => new PrnMinilabAgfaOutputProfileChannel(Session, 127, 178));
			GenerateChannel("13x19", session => new PrnMinilabAgfaOutputProfileChannel(Session, 127, 190));
			GenerateChannel("13x22", session => new PrnMinilabAgfaOutputProfileChannel(Session, 127, 220));
			GenerateChannel("15x10", session => new PrnMinilabAgfaOutputProfileChannel(Session, 152, 102));
			GenerateChannel("15x20", session => new PrnMinilabAgfaOutputProfileChannel(Session, 152, 203));
			GenerateChannel("18x24", session => new PrnMinilabAgfaOutputProfileChannel(Session, 178, 240));
			GenerateChannel("20x15", session => new PrnMinilabAgfaOutputProfileChannel(Session, 203, 152));
			GenerateChannel("20x25", session => new PrnMinilabAgfaOutputProfileChannel(Session, 203, 250));
			GenerateChannel("20x30", session => new PrnMinilabAgfaOutputProfileChannel(Session, 203, 304));
			GenerateChannel("20x36", session => new PrnMinilabAgfaOutputProfileChannel(Session, 203, 360));
			GenerateChannel("30x20", session => new PrnMinilabAgfaOutputProfileChannel(Session, 304, 203));
			GenerateChannel("30x40", session => new PrnMinilabAgfaOutputProfileChannel(Session, 304, 400));
			GenerateChannel("30x45", session => new PrnMinilabAgfaOutputProfileChannel(Session, 304, 450));
		}

		public override string GetCustomFields()
		{
			// Besides this profile's own settings, lists back-print and separator-page settings
			// inherited from the base class, which the job also reads.
			return "RemoteOrdersDirectory,MachineID,PaperSurfaceGlossy+PaperSurfaceMatte,BackPrint1,BackPrint2,PrintOrderSeparatorPages+PrintOrderSeparatorPagesMinQuantity";
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof (PrnMinilabAgfaOutputProfileChannel);
		}

		public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
		{
			// Offers only the Minilab profile type.
			yield return OutputProfileType.Minilab;
		}

		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			// Resolved against the application base directory, so the Agfa tool must be installed
			// beside the application.
			var toolsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools", "PrnMinilabAgfa");
			return new PrnMinilabAgfaProcessOrderEnvelopeJob(orderEnvelopeKey, toolsDirectory);
		}
	}
}
