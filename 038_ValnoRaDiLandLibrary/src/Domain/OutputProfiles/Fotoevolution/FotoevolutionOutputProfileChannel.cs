/*
 * Represents one Fotoevolution product channel, storing its product code, print format and glossy
 * and matte support as custom properties. New channels default to both finishes. The paper types
 * offered follow those flags, and validation ties the flags to the print format.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Fotoevolution
{
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class FotoevolutionOutputProfileChannel : OutputProfileChannel
	{
		public FotoevolutionOutputProfileChannel(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// Heights and widths are in millimetres; equal minimum and maximum values, as the
		/// profile's channel generation passes, give a fixed size.
		/// </summary>
		public FotoevolutionOutputProfileChannel(Session session, string productCode, string productFormat, bool supportsGlossy, bool supportsMatte, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
			: base(session)
		{
			ProductCode = productCode;
			ProductFormat = productFormat;
			this.SupportsGlossy = supportsGlossy;
			this.SupportsMatte = supportsMatte;
			this.IsVariable = isVariable;
			this.MinHeightInMm = minHeightInMm;
			this.MaxHeightInMm = maxHeightInMm;
			this.MinWidthInMm = minWidthInMm;
			this.MaxWidthInMm = maxWidthInMm;
		}

		[Exportable]
		[NonPersistent]
		[DomainField("ProductCode", DomainFieldType.String)]
		public string ProductCode
		{
			get { return GetCustomPropertyValue<string>("ProductCode"); }
			set { SetCustomPropertyValue("ProductCode", value); }
		}

		/// <summary>
		/// Shown and exported under the PrintFormat label. When it is empty, the job sends the
		/// product without a print format, copy count or finishing.
		/// </summary>
		[Exportable]
		[DomainField("PrintFormat", DomainFieldType.String)]
		[NonPersistent]
		public string ProductFormat
		{
			get { return GetCustomPropertyValue<string>("ProductFormat"); }
			set { SetCustomPropertyValue("ProductFormat", value); }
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
		}

		public override String GetCustomFields()
		{
			return "ProductCode+ProductFormat,SupportsGlossy+SupportsMatte";
		}

		public override ICollection<PaperType> GetPaperTypes()
		{
			List<PaperType> paperTypes = new List<PaperType>();
			if (SupportsGlossy)
			{
				paperTypes.Add(PaperType.Glossy);
			}
			if (SupportsMatte)
			{
				paperTypes.Add(PaperType.Matte);
			}
			// With neither finish enabled, the base class decides the paper types instead of an
			// empty list being returned.
			if (paperTypes.Count == 0)
			{
				return base.GetPaperTypes();
			}
			return paperTypes;
		}

		public override void VerifyAndAddErrors(ICollection<string> errors)
		{
			base.VerifyAndAddErrors(errors);
			// Every channel needs a product code, which the job writes into each of its order
			// items.
			if (String.IsNullOrEmpty(ProductCode))
			{
				errors.Add(Name + ": ProductCode non inserito");
			}
			// A channel without a print format must have both finishes switched off, so each flag
			// that is still set is reported as an error.
			if (string.IsNullOrEmpty(ProductFormat))
			{
				if (SupportsGlossy)
				{
					errors.Add(Name + ": ha SupportsGlossy");
				}
				if (SupportsMatte)
				{
					errors.Add(Name + ": ha SupportsMatte");
				}
			}
		}
	}
}
