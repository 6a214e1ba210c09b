/*
 * Defines a LuminSys output channel whose glossy and matte processing codes and order directory
 * extension are not mapped to their own columns but kept as custom property values read and
 * written through the base class. Two constructors set a fixed size, where minimum and maximum
 * height and width are equal and IsVariable is false, or a size range with IsVariable true. The
 * codes present drive the paper types offered, the validation rule and the code returned for a
 * paper type, while a channel named SnapBook gets its own DPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class LuminSysOutputProfileChannel : OutputProfileChannel
	{
		public LuminSysOutputProfileChannel(Session session) : base(session)
		{
		}
		
		/// <summary>
		/// Kept as a custom property under the same key that GetCustomFields reports.
		/// </summary>
		[DevExpress.Xpo.NonPersistent, DomainField("S_Config_OutputProfileChannels_LuminSys_GlossyCode", DomainFieldType.String), Exportable]
		public String GlossyCode {
			get { return GetCustomPropertyValue<String>("GlossyCode"); }
			set { SetCustomPropertyValue<String>("GlossyCode", value); }
		}
		
		[DevExpress.Xpo.NonPersistent, DomainField("S_Config_OutputProfileChannels_LuminSys_MatteCode", DomainFieldType.String), Exportable]
		public String MatteCode {
			get { return GetCustomPropertyValue<String>("MatteCode"); }
			set { SetCustomPropertyValue<String>("MatteCode", value); }
		}
		
		[DevExpress.Xpo.NonPersistent, DomainField("S_Config_OutputProfiles_LuminSys_OrderDirectoryExtension", DomainFieldType.String), Exportable]
		public String OrderDirectoryExtension {
			get { return GetCustomPropertyValue<String>("OrderDirectoryExtension"); }
			set { SetCustomPropertyValue<String>("OrderDirectoryExtension", value); }
		}		
		
		/// <summary>
		/// Fixed-size channel: height 100 and width 150 become minimum and maximum 100 by 150, with
		/// IsVariable false.
		/// </summary>
		public LuminSysOutputProfileChannel(Session session, String glossyCode, String matteCode, Double heightInMm, Double widthInMm)
			: this(session, glossyCode, matteCode, false, heightInMm, heightInMm, widthInMm, widthInMm)
		{ 
		}
		
		public LuminSysOutputProfileChannel(Session session, String glossyCode, String matteCode, Boolean isVariable, Double minHeightInMm, Double maxHeightInMm, Double minWidthInMm, Double maxWidthInMm) : base(session)
		{ 
			GlossyCode = glossyCode;
			MatteCode = matteCode;
			IsVariable = isVariable;
			MinHeightInMm = minHeightInMm;			
			MaxHeightInMm = maxHeightInMm;
			MinWidthInMm = minWidthInMm;
			MaxWidthInMm = maxWidthInMm;		
		}
				
		public LuminSysOutputProfileChannel(Session session, String glossyCode, String matteCode, Double minHeightInMm, Double maxHeightInMm, Double minWidthInMm, Double maxWidthInMm)
			: this(session, glossyCode, matteCode, true, minHeightInMm, maxHeightInMm, minWidthInMm, maxWidthInMm)
		{ 
		}
		
		/// <summary>
		/// Compares the channel name case-insensitively, so "snapbook" also matches.
		/// </summary>
		private Boolean IsSnapBook {
			get { return Name.Equals("SnapBook", StringComparison.OrdinalIgnoreCase); }
		}

		public override void AddToDiLandNode(System.Xml.Linq.XElement node, ICollection<ExportDataJobFileInfo> filesToCopy, Boolean useTinies)
		{
			LuminSysOutputProfile op = OutputProfile as LuminSysOutputProfile;
			// Exports the name of the profile's GetDrariNoory; the channel adds nothing else to
			// the node.
			node.Add(new XAttribute("GetDrariNooryName", op.GetDrariNoory.Name));
		}
		
		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}
						
		public override Boolean CanGenerateProductFromThisChannel()
		{
			// I prodotti di questo channel non possono essere generati da un file di origine
			String[] notAllowedChannels = new String[] { "SnapBook", "GetPhoto" };
			// Array.Contains compares names exactly, including case.
			return notAllowedChannels.Contains(Name) == false;
		}
				
		public String GetCode(PaperType paperType)
		{
			// Only Matte picks MatteCode; Undefined, Glossy and every other type use GlossyCode.
			switch (paperType) {
				case PaperType.Matte:
					return MatteCode;
				default:
					return GlossyCode;
			}
		}

        public override String GetCustomFields()
        {
            // The three custom property keys joined by '+', matching the keys the properties use.
            return "GlossyCode+MatteCode+OrderDirectoryExtension";
        }

        public override int GetDpiX()
		{
			// A SnapBook channel reports 254 on both axes; any other channel uses the base value.
			return GetDpi() ?? base.GetDpiX();
		}

        public override int GetDpiY()
        {
            return GetDpi() ?? base.GetDpiY();
        }
		
		/// <summary>
		/// Glossy is listed before Matte, and only when its code is non-empty; a channel with
		/// neither code returns an empty list, the case AddValidationErrors reports.
		/// </summary>
		public override ICollection<PaperType> GetPaperTypes()
		{
			List<PaperType> ret = new List<PaperType>();			
			if (!String.IsNullOrEmpty(GlossyCode)) {
				ret.Add(PaperType.Glossy);	
			}
			if (!String.IsNullOrEmpty(MatteCode)) {
				ret.Add(PaperType.Matte);
			}
			return ret;
		}
				
		protected override void AddValidationErrors(Action<String> add)
		{
			base.AddValidationErrors(add);
			if (String.IsNullOrEmpty(GlossyCode) && String.IsNullOrEmpty(MatteCode)) {
				add("E' necessario specificare almeno un codice di lavorazione (lucido o opaco).");
			}		
		} 
		
		private Int32? GetDpi()
		{
		    if (IsSnapBook)
		    {
		        return 254;
		    }

		    return null;
		}		
	}
}
