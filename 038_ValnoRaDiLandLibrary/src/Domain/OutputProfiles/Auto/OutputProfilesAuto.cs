/*
 * Defines a built-in XPO profile named Auto, stored in its base class's table, that creates a
 * fixed catalogue of size channels but does no output work. New instances mark themselves as
 * system profiles and add the channels at construction. Its process job has an empty handler, it
 * reports only the NonValid profile type, and its channels report themselves unavailable.
 */
using System;
using System.Collections.Generic;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Auto
{
	[CreableType("Auto")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class AutoOutputProfile : OutputProfile
	{
		public AutoOutputProfile(Session session) : base(session)
		{

		}

		/// <summary>
		/// Answers false even though GenerateChannels still creates this profile's channels itself.
		/// </summary>
		public override bool SupportsChannelsGeneration
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// XPO calls this only for newly created objects, so the name, system flag and channels are
		/// set once at creation, after the base setup.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			
			Name = "Auto";
			IsSystem = true;
			
			// The override below uses file only for the base call, so null is enough here.
			GenerateChannels(null);
		}

		/// <summary>
		/// All three image-adjustment questions are answered false for this profile.
		/// </summary>
		public override bool ApplyWhiteBorders()
		{
			return false;
		}

		public override bool CanEnlarge()
		{
			return false;
		}

		public override bool CanReduce()
		{
			return false;
		}

		public override void GenerateChannels(FileInfoEx file)
		{
			base.GenerateChannels(file);

			// Variable channels fix the height at the named size and let the width run up to twice
			// it, so "15x" has height 150 mm and width 150 to 300 mm.
			GenerateChannel("10x", (s) => new AutoOutputProfileChannel(s, true, 100, 100, 100, 200));
			GenerateChannel("12x", (s) => new AutoOutputProfileChannel(s, true, 120, 120, 120, 240));
			GenerateChannel("13x", (s) => new AutoOutputProfileChannel(s, true, 130, 130, 130, 260));
			GenerateChannel("15x", (s) => new AutoOutputProfileChannel(s, true, 150, 150, 150, 300));
			GenerateChannel("20x", (s) => new AutoOutputProfileChannel(s, true, 200, 200, 200, 400));
			GenerateChannel("30x", (s) => new AutoOutputProfileChannel(s, true, 300, 300, 300, 600));

			// Fixed channels pass height, then width, so "10x15" becomes height 100 mm by width
			// 150 mm.
			GenerateChannel("10x13", (s) => new AutoOutputProfileChannel(s, 100, 130));
			GenerateChannel("10x15", (s) => new AutoOutputProfileChannel(s, 100, 150));
			GenerateChannel("11x15", (s) => new AutoOutputProfileChannel(s, 110, 150));
			GenerateChannel("12x16", (s) => new AutoOutputProfileChannel(s, 120, 160));
			GenerateChannel("12x18", (s) => new AutoOutputProfileChannel(s, 120, 180));
			GenerateChannel("13x17", (s) => new AutoOutputProfileChannel(s, 130, 170));
			GenerateChannel("13x19", (s) => new AutoOutputProfileChannel(s, 130, 190));
			GenerateChannel("15x20", (s) => new AutoOutputProfileChannel(s, 150, 200));
			GenerateChannel("15x22", (s) => new AutoOutputProfileChannel(s, 150, 220));
			GenerateChannel("20x20", (s) => new AutoOutputProfileChannel(s, 200, 200));
			GenerateChannel("20x25", (s) => new AutoOutputProfileChannel(s, 200, 250));
			GenerateChannel("20x27", (s) => new AutoOutputProfileChannel(s, 200, 270));
			GenerateChannel("20x30", (s) => new AutoOutputProfileChannel(s, 200, 300));
			GenerateChannel("23x30", (s) => new AutoOutputProfileChannel(s, 230, 300));
			GenerateChannel("24x24", (s) => new AutoOutputProfileChannel(s, 240, 240));
			GenerateChannel("24x30", (s) => new AutoOutputProfileChannel(s, 240, 300));
			GenerateChannel("24x36", (s) => new AutoOutputProfileChannel(s, 240, 360));
			GenerateChannel("30x30", (s) => new AutoOutputProfileChannel(s, 300, 300));
			GenerateChannel("30x40", (s) => new AutoOutputProfileChannel(s, 300, 400));
			GenerateChannel("30x45", (s) => new AutoOutputProfileChannel(s, 300, 450));
			GenerateChannel("30x60", (s) => new AutoOutputProfileChannel(s, 300, 600));
			GenerateChannel("35x35", (s) => new AutoOutputProfileChannel(s, 350, 350));
			GenerateChannel("35x50", (s) => new AutoOutputProfileChannel(s, 350, 500));
			GenerateChannel("35x70", (s) => new AutoOutputProfileChannel(s, 350, 700));
			GenerateChannel("40x40", (s) => new AutoOutputProfileChannel(s, 400, 400));
			GenerateChannel("40x50", (s) => new AutoOutputProfileChannel(s, 400, 500));
			GenerateChannel("40x60", (s) => new AutoOutputProfileChannel(s, 400, 600));
			GenerateChannel("40x80", (s) => new AutoOutputProfileChannel(s, 400, 800));
			GenerateChannel("50x50", (s) => new AutoOutputProfileChannel(s, 500, 500));
			GenerateChannel("50x60", (s) => new AutoOutputProfileChannel(s, 500, 600));
			GenerateChannel("50x70", (s) => new AutoOutputProfileChannel(s, 500, 700));
			GenerateChannel("50x75", (s) => new AutoOutputProfileChannel(s, 500, 750));
		}

		public override Type GetOutputProfileChannelType()
		{
			return typeof(AutoOutputProfileChannel);
		}

		public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
		{
			yield return OutputProfileType.NonValid;
		}

		/// <summary>
		/// Every envelope gets a job whose ProcessOrderEnvelope override has an empty body.
		/// </summary>
		public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
		{
			return new NullProcessOrderEnvelopeJob(orderEnvelopeKey);
		}
	}

	class NullProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
	{
		public NullProcessOrderEnvelopeJob(object orderEnvelopeKey) : base(orderEnvelopeKey)
		{

		}

		protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
		{

		}
	}

	/// <summary>
	/// Stored in its base class's table, with sizes given in millimetres.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class AutoOutputProfileChannel : OutputProfileChannel
	{
		public AutoOutputProfileChannel(Session session) : base(session) { }

		public AutoOutputProfileChannel(Session session, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm) : base(session)
		{
			IsVariable = isVariable;
			MinHeightInMm = minHeightInMm;
			MaxHeightInMm = maxHeightInMm;
			MinWidthInMm = minWidthInMm;
			MaxWidthInMm = maxWidthInMm;
		}

		/// <summary>
		/// Sets IsVariable false and copies height and width into both the min and max bounds.
		/// </summary>
		public AutoOutputProfileChannel(Session session, double heightInMm, double widthInMm) : this(session, false, heightInMm, heightInMm, widthInMm, widthInMm)
		{

		}

		/// <summary>
		/// Reports false for every channel of this type, whatever its size.
		/// </summary>
		public override bool IsAvailable()
		{
			return false;
		}		
	}
}
