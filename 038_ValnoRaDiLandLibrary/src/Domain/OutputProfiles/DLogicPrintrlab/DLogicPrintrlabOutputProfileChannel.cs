/*
 * Describes one print size of the Printrlab profile: its height and width range in millimetres,
 * whether the width may vary, a free-form Format label and the paper finishes it accepts. The
 * extra values are kept as custom property values rather than mapped columns. GetFields lists a
 * different set of dimensions depending on IsVariable. The process job reads Format and the
 * dimensions when it writes Order.xml.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DLogicPrintrlab
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DLogicPrintrlabOutputProfileChannel : OutputProfileChannel
	{
		public DLogicPrintrlabOutputProfileChannel(Session session) : base(session) { }

		/// <summary>
		/// Fixed-size channel: each range collapses to one value, so min equals max for both height
		/// and width.
		/// </summary>
		public DLogicPrintrlabOutputProfileChannel(Session session, Double heightInMm, Double widthInMm) :
			base(session)
		{
			IsVariable = false;
			MinHeightInMm = heightInMm;
			MaxHeightInMm = heightInMm;
			MinWidthInMm = widthInMm;
			MaxWidthInMm = widthInMm;
		}

		public DLogicPrintrlabOutputProfileChannel(Session session, Boolean isVariable, Double minHeightInMm, Double maxHeightInMm, Double minWidthInMm, Double maxWidthInMm) :
			base(session)
		{
			IsVariable = isVariable;
			MinHeightInMm = minHeightInMm;
			MaxHeightInMm = maxHeightInMm;
			MinWidthInMm = minWidthInMm;
			MaxWidthInMm = maxWidthInMm;
		}

		[Exportable]
		[DomainField("S_Config_OutputProfiles_Format", DomainFieldType.String)]
		[NonPersistent]
		public String Format
		{
			get
			{
				return GetCustomPropertyValue<String>("Format", null);
			}
			set
			{
				SetCustomPropertyValue<String>("Format", value);
			}
		}

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
		[NonPersistent]
		public Boolean SupportsGlossy
		{
			get
			{
				return GetCustomPropertyValue<Boolean>("SupportsGlossy", false);
			}
			set
			{
				SetCustomPropertyValue<Boolean>("SupportsGlossy", value);
			}
		}

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsLuster", DomainFieldType.Boolean)]
		[NonPersistent]
		public Boolean SupportsLuster
		{
			get
			{
				return GetCustomPropertyValue<Boolean>("SupportsLuster", false);
			}
			set
			{
				SetCustomPropertyValue<Boolean>("SupportsLuster", value);
			}
		}

		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]			
		[NonPersistent]
		public Boolean SupportsMatte
		{
			get
			{
				return GetCustomPropertyValue<Boolean>("SupportsMatte", false);
			}
			set
			{
				SetCustomPropertyValue<Boolean>("SupportsMatte", value);
			}
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();

			// Format starts empty, so the process job falls back to the channel name when it
			// writes the Line element.
			Format = String.Empty; 
			SupportsGlossy = false;
			SupportsMatte = false;
			SupportsLuster = false;
			
		}

		public override String GetCustomFields()
		{
			return "Format,SupportsGlossy+SupportsMatte+SupportsLuster";
		}

		public override String GetFields()
		{
			if (IsVariable)
			{ 
				// Variable channels show the width range instead of a single width. For a fixed
				// channel the result is
				// "Name+IsVariable,DpiX+DpiY+JpegQuality,HeightInMm+WidthInMm,Format,SupportsGlossy+SupportsMatte+SupportsLuster".
				return "Name+IsVariable,DpiX+DpiY+JpegQuality,HeightInMm+MinWidthInMm+MaxWidthInMm," +  GetCustomFields();
			}
			else
			{
			    return "Name+IsVariable,DpiX+DpiY+JpegQuality,HeightInMm+WidthInMm,"   + GetCustomFields();
			}
		}

		public override ICollection<PaperType> GetPaperTypes()
		{
			var result = new List<PaperType>();

			if (SupportsGlossy)
			{
				result.Add(PaperType.Glossy);
			}

			if (SupportsMatte)
			{
				result.Add(PaperType.Matte);
			}

			if (SupportsLuster)
			{
				result.Add(PaperType.Luster);
			}

			// With no finish flag set, the base list is returned. Otherwise the list holds only
			// the chosen finishes in Glossy, Matte, Luster order; for example, Glossy and Luster
			// set give [Glossy, Luster].
			if (result.Count == 0)
			{
				return base.GetPaperTypes();
			}
			else
			{
				return result;
			}
		}

	}
}
