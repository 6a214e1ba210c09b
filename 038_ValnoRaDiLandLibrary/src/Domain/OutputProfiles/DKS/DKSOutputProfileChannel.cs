/*
 * Describes one DKS print channel whose width is picked from a fixed list of paper sizes and whose
 * glossy and matte support are kept as custom properties. Setting PaperSize stores the key and
 * pins both MinWidth and MaxWidth to its pixel width, so the channel prints at one fixed width.
 * New channels start with key "0" (3.5 inches) and both finishes enabled.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.Base.Utils;
using System.Collections.Generic;
using System;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DKS
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DKSOutputProfileChannel : OutputProfileChannel
	{
		public DKSOutputProfileChannel(Session session)
			: base(session)
		{
		}

		public DKSOutputProfileChannel(Session session, string glossyChannel, string matteChannel, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
			: base(session)
		{
			this.IsVariable = isVariable;
			this.MinHeightInMm = minHeightInMm;
			this.MaxHeightInMm = maxHeightInMm;
			this.MinWidthInMm = minWidthInMm;
			this.MaxWidthInMm = maxWidthInMm;
		}

		[Exportable]
		[NonPersistent]
		[DomainField("PaperSize", DomainFieldType.DKSPaperSize)]
		public string PaperSize
		{
			get { return GetCustomPropertyValue<string>("PaperSize"); }
			set
			{
				SetCustomPropertyValue("PaperSize", value);
				// The key becomes a width in pixels that is written to both bounds; for example
				// "4" gives 6.0 inches, and MeasureUtils.ConvertInchesToPx(6.0) becomes both
				// MinWidth and MaxWidth.
				double width = ConvertPaperSizeToPx(value);
				MinWidth = width;
				MaxWidth = width;
			}
		}

		[NonPersistent]
		[Exportable]
		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsGlossy", DomainFieldType.Boolean)]
		public bool SupportsGlossy
		{
			get { return GetCustomPropertyValue<bool>("SupportsGlossy"); }
			set { SetCustomPropertyValue("SupportsGlossy", value); }
		}

		[DomainField("S_Config_OutputProfileChannels_Folder_SupportsMatte", DomainFieldType.Boolean)]
		[Exportable]
		[NonPersistent]
		public bool SupportsMatte
		{
			get { return GetCustomPropertyValue<bool>("SupportsMatte"); }
			set { SetCustomPropertyValue("SupportsMatte", value); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			SupportsGlossy = true;
			SupportsMatte = true;
			PaperSize = "0";
		}

		public override string GetFields()
		{
			// Variable channels list MinHeightInMm and MaxHeightInMm where fixed ones list the
			// single HeightInMm; the rest of the field list is the same.
			if (IsVariable)
				return "Name+IsVariable,DpiX+DpiY+JpegQuality,PaperSize+MinHeightInMm+MaxHeightInMm,SupportsGlossy+SupportsMatte";
			return "Name+IsVariable,DpiX+DpiY+JpegQuality,PaperSize+HeightInMm,SupportsGlossy+SupportsMatte";
		}

		public override ICollection<PaperType> GetPaperTypes()
		{
			return GetPaperTypesByCond(SupportsGlossy, SupportsMatte);
		}

		public override bool HasToApplyModifications(OrderLineImage image)
		{
			// Only a non-zero rotation requires the image to be modified before output.
			return image.Angle != 0.0;
		}

		private double ConvertPaperSizeKeyToInches(string paperSize)
		{
			// Keys "0" to "10" are paper widths in inches; any other key, including null, falls to
			// the default and gives 0 inches.
			switch (paperSize)
			{
				case "0":
					return 3.5;
				case "1":
					return 4.0;
				case "2":
					return 4.5;
				case "3":
					return 5.0;
				case "4":
					return 6.0;
				case "5":
					return 7.0;
				case "6":
					return 8.0;
				case "7":
					return 8.5;
				case "8":
					return 9.5;
				case "9":
					return 10.0;
				case "10":
					return 12.0;
				default:
					return 0;
			}
		}

		private double ConvertPaperSizeToPx(string paperSize)
		{
			double inches = ConvertPaperSizeKeyToInches(paperSize);
			return MeasureUtils.ConvertInchesToPx(inches);
		}
	}
}
