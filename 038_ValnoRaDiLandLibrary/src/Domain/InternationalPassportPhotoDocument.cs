/*
 * Holds the stored settings for one passport or ID photo format: country and document, print size,
 * face and eye placement values, spacing between copies, orientation, quantity and visibility
 * flags. It is an XPO persistent object, so every stored value goes through GetPropertyValue and
 * SetPropertyValue under the property's own name. Each length is kept in a pixel-unit property and
 * has a non-persistent InMm twin that converts on every read and write. The DomainField attributes
 * and the GetFields list name the InMm twins, while the pixel properties carry no DomainField.
 * AfterConstruction makes new records visible to users, and GetPrintToolFields reuses the same
 * field list.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;


namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObject("S_Config_Products_InternationalPassportPhotos_SingularName", "Code", "Code")]
	public class InternationalPassportPhotoDocument : DomainObject
	{
		/// <summary>
		/// XPO persistent objects are created and loaded through a Session, which is passed
		/// straight to the base class.
		/// </summary>
		public InternationalPassportPhotoDocument(Session session)
			: base(session) { }
		
		[DomainField("S_Views_SelectInternationalPassportPhotosParams_Country", DomainFieldType.Country)]
		public string Country
		{
			get { return GetPropertyValue<string>("Country"); }
			set { SetPropertyValue("Country", value); }
		}
		
		/// <summary>
		/// Has no DomainField attribute and is not named in GetFields, so it is set only by code.
		/// </summary>
		public bool Customized
		{
			get { return GetPropertyValue<bool>("Customized"); }
			set { SetPropertyValue("Customized", value); }
		}
		
		[DomainField("S_Views_SelectInternationalPassportPhotosParams_Document", DomainFieldType.String)]
		public string Document
		{
			get { return GetPropertyValue<string>("Document"); }
			set { SetPropertyValue("Document", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_ExpectedPassportBackground", DomainFieldType.Color, Bio = true)]
		public string ExpectedPassportBackground
		{
			get { return GetPropertyValue<string>("ExpectedPassportBackground"); }
			set { SetPropertyValue("ExpectedPassportBackground", value); }
		}
		
		/// <summary>
		/// Stored length in pixel units; EyesToBottomDistanceInMm reads and writes this value, so
		/// only the pixel figure is saved.
		/// </summary>
		public double EyesToBottomDistance
		{
			get { return GetPropertyValue<double>("EyesToBottomDistance"); }
			set { SetPropertyValue("EyesToBottomDistance", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_EyesToBottomDistanceInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double EyesToBottomDistanceInMm
		{
			// Converted on every read and write; setting the mm value replaces the stored pixel
			// value, and reading it converts that pixel value back.
			get { return EyesToBottomDistance.ConvertPxToMm(); }
			set { EyesToBottomDistance = value.ConvertMmToPx(); }
		}
		
		public double FaceHeight
		{
			get { return GetPropertyValue<double>("FaceHeight"); }
			set { SetPropertyValue("FaceHeight", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_FaceHeightInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double FaceHeightInMm
		{
			get { return FaceHeight.ConvertPxToMm(); }
			set { FaceHeight = value.ConvertMmToPx(); }
		}
		
		public double FacePositionFromTop
		{
			get { return GetPropertyValue<double>("FacePositionFromTop"); }
			set { SetPropertyValue("FacePositionFromTop", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_FacePositionFromTopInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double FacePositionFromTopInMm
		{
			get { return FacePositionFromTop.ConvertPxToMm(); }
			set { FacePositionFromTop = value.ConvertMmToPx(); }
		}
		
		public double FaceWidth
		{
			get { return GetPropertyValue<double>("FaceWidth"); }
			set { SetPropertyValue("FaceWidth", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_FaceWidthInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double FaceWidthInMm
		{
			get { return FaceWidth.ConvertPxToMm(); }
			set { FaceWidth = value.ConvertMmToPx(); }
		}
		
		/// <summary>
		/// Computed on each read and has no setter. For example, Country "FR" and Document
		/// "Passport" give "FR - Passport"; a null part is joined as an empty string.
		/// </summary>
		public string FullName
		{
			get { return Country + " - " + Document; }
		}
		
		public double Height
		{
			get { return GetPropertyValue<double>("Height"); }
			set { SetPropertyValue("Height", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_HeightInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double HeightInMm
		{
			get { return Height.ConvertPxToMm(); }
			set { Height = value.ConvertMmToPx(); }
		}

		public double HorizontalSpacingBetweenPhotos
		{
			get { return GetPropertyValue<double>("HorizontalSpacingBetweenPhotos"); }
			set { SetPropertyValue("HorizontalSpacingBetweenPhotos", value); }
		}
		
		/// <summary>
		/// Millimetre view of HorizontalSpacingBetweenPhotos; this is the name GetFields lists, not
		/// the pixel property.
		/// </summary>
		[DomainField("S_Config_Products_PassportPhotos_HorizontalSpacingBetweenCalmeLionMm", DomainFieldType.Double)]
		[NonPersistent]
		public double HorizontalSpacingBetweenCalmeLionMm
		{
			get { return HorizontalSpacingBetweenPhotos.ConvertPxToMm(); }
			set { HorizontalSpacingBetweenPhotos = value.ConvertMmToPx(); }
		}
		
		/// <summary>
		/// Stored in the same pixel units as the other lengths; MaxEyesToBottomDistanceInMm is its
		/// millimetre view.
		/// </summary>
		public double MaxEyesToBottomDistance
		{
			get { return GetPropertyValue<double>("MaxEyesToBottomDistance"); }
			set { SetPropertyValue("MaxEyesToBottomDistance", value); }
		}
		
		[NonPersistent]
		[DomainField("S_Config_Products_PassportPhotos_MaxEyesToBottomDistanceInMm", DomainFieldType.Double)]
		public double MaxEyesToBottomDistanceInMm
		{
			get { return MaxEyesToBottomDistance.ConvertPxToMm(); }
			set { MaxEyesToBottomDistance = value.ConvertMmToPx(); }
		}
		
		public double MaxFaceHeight
		{
			get { return GetPropertyValue<double>("MaxFaceHeight"); }
			set { SetPropertyValue("MaxFaceHeight", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_MaxFaceHeightInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double MaxFaceHeightInMm
		{
			get { return MaxFaceHeight.ConvertPxToMm(); }
			set { MaxFaceHeight = value.ConvertMmToPx(); }
		}
		
		public double MaxFaceWidth
		{
			get { return GetPropertyValue<double>("MaxFaceWidth"); }
			set { SetPropertyValue("MaxFaceWidth", value); }
		}
		
		[NonPersistent]
		[DomainField("S_Config_Products_PassportPhotos_MaxFaceWidthInMm", DomainFieldType.Double)]
		public double MaxFaceWidthInMm
		{
			get { return MaxFaceWidth.ConvertPxToMm(); }
			set { MaxFaceWidth = value.ConvertMmToPx(); }
		}
		
		[DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
		public ProductOrientation Orientation
		{
			get { return GetPropertyValue<ProductOrientation>("Orientation"); }
			set { SetPropertyValue("Orientation", value); }
		}
		
		/// <summary>
		/// Has no DomainField attribute and is not named in GetFields.
		/// </summary>
		public bool Overwrite
		{
			get { return GetPropertyValue<bool>("Overwrite"); }
			set { SetPropertyValue("Overwrite", value); }
		}
		
		[DomainField("S_Views_OrderSummary_QuantityColumnHeader", DomainFieldType.Integer)]
		public int Quantity
		{
			get { return GetPropertyValue<int>("Quantity"); }
			set { SetPropertyValue("Quantity", value); }
		}
		
		/// <summary>
		/// Its millimetre view is SpacingBetweenCalmeLionMm, whose resource key names it vertical
		/// spacing.
		/// </summary>
		public double SpacingBetweenPhotos
		{
			get { return GetPropertyValue<double>("SpacingBetweenPhotos"); }
			set { SetPropertyValue("SpacingBetweenPhotos", value); }
		}
		
		[NonPersistent]
		[DomainField("S_Config_Products_PassportPhotos_VerticalSpacingBetweenCalmeLionMm", DomainFieldType.Double)]
		public double SpacingBetweenCalmeLionMm
		{
			get { return SpacingBetweenPhotos.ConvertPxToMm(); }
			set { SpacingBetweenPhotos = value.ConvertMmToPx(); }
		}
		
		/// <summary>
		/// Like Customized and Overwrite, it has no DomainField and is absent from GetFields.
		/// </summary>
		public bool VisibleByExcelFile
		{
			get { return GetPropertyValue<bool>("VisibleByExcelFile"); }
			set { SetPropertyValue("VisibleByExcelFile", value); }
		}
		
		[DomainField("S_Config_OrderableObjects_Visible", DomainFieldType.Boolean)]
		public bool VisibleByUser
		{
			get { return GetPropertyValue<bool>("VisibleByUser"); }
			set { SetPropertyValue("VisibleByUser", value); }
		}
		
		public double Width
		{
			get { return GetPropertyValue<double>("Width"); }
			set { SetPropertyValue("Width", value); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_WidthInMm", DomainFieldType.Double)]
		[NonPersistent]
		public double WidthInMm
		{
			get { return Width.ConvertPxToMm(); }
			set { Width = value.ConvertMmToPx(); }
		}
		
		[DomainField("S_Config_Products_PassportPhotos_WithoutGlasses", DomainFieldType.Boolean, Bio = true)]
		public bool WithoutGlasses
		{
			get { return GetPropertyValue<bool>("WithoutGlasses"); }
			set { SetPropertyValue("WithoutGlasses", value); }
		}

		/// <summary>
		/// XPO calls AfterConstruction only for newly created objects, not for ones loaded from the
		/// database, so only new records default to visible.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			VisibleByUser = true;
		}

		/// <summary>
		/// A plain string, so renaming any property listed here means editing this text by hand. It
		/// names only the InMm twins, never the stored pixel properties.
		/// </summary>
		public override string GetFields()
		{
			return "Country,Document,VisibleByUser,WidthInMm+HeightInMm,Quantity,Orientation,HorizontalSpacingBetweenCalmeLionMm+SpacingBetweenCalmeLionMm,FaceHeightInMm,MaxFaceHeightInMm,FaceWidthInMm,MaxFaceWidthInMm,EyesToBottomDistanceInMm,MaxEyesToBottomDistanceInMm,ExpectedPassportBackground,WithoutGlasses";
		}

		/// <summary>
		/// The print tool shows exactly the same fields as the main editor.
		/// </summary>
		public override string GetPrintToolFields()
		{
			return GetFields();
		}
	}
}
