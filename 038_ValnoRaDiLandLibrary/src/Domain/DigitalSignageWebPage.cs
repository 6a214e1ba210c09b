/*
 * Configures a digital signage resource that shows a web page, which is either an external URL or
 * an MHT file in the repository images directory. All of its settings are held as custom
 * properties. WebPageType decides three things: which of the two fields the editor lists, which
 * one validation requires, and which one becomes the runtime URL. CreateDigitalSignageResource
 * resolves that URL. It then builds a runtime DigitalSignageWebPage with the click-closing flag
 * and the minimum duration.
 */
using System;
using ValnoRa.Base.DigitalSignage;
using static ValnoRa.Base.Lang;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObjectAttribute("S_Config_DigitalSignageWebPage_SingularName", "", "")]
	[CreableType("S_Config_DigitalSignageWebPage_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DigitalSignageWebPage : DigitalSignageResource
	{
		[DomainField("S_Config_DigitalSignageWebPage_CloseAnimationOnClick", DomainFieldType.Boolean)]
		[NonPersistent]
		[Exportable]
		public bool CloseAnimationOnClick
		{
			get { return GetCustomPropertyValue<bool>("CloseAnimationOnClick", false); }
			set { SetCustomPropertyValue<bool>("CloseAnimationOnClick", value); }
		}

		public override string Header
		{
			// String concatenation treats a null part as empty, so an unset Url or MhtFile adds
			// nothing to the header argument.
			get { return LocManager.GetString("S_Config_DigitalSignageWebPage_Header", Url + MhtFile); }
		}

		[DomainField("S_Config_DigitalSignageWebPage_MhtFile", DomainFieldType.RepositoryMhtFile)]
		[NonPersistent]
		[Exportable(FileInFolder = "Resources")]
		public string MhtFile
		{
			get { return GetCustomPropertyValue<string>("MhtFile", null); }
			set { SetCustomPropertyValue<string>("MhtFile", value); }
		}

		[Exportable]
		[DomainField("S_Config_DigitalSignageWebPage_Url", DomainFieldType.String)]
		[NonPersistent]
		public string Url
		{
			get { return GetCustomPropertyValue<string>("Url", null); }
			set { SetCustomPropertyValue<string>("Url", value); }
		}

		[NonPersistent]
		[Exportable]
		public DigitalSignageWebPageType WebPageType
		{
			// Falls back to ExternalLink while the property has never been set, as with objects
			// made by the one-argument constructor.
			get { return GetCustomPropertyValue<DigitalSignageWebPageType>("WebPageType", DigitalSignageWebPageType.ExternalLink); }
			set { SetCustomPropertyValue<DigitalSignageWebPageType>("WebPageType", value); }
		}

		public DigitalSignageWebPage(Session session) : base(session)
		{
		}

		public DigitalSignageWebPage(Session session, DigitalSignageWebPageType webPageType) : base(session)
		{
			WebPageType = webPageType;
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			CloseAnimationOnClick = true;
			// These run after base.AfterConstruction, so they take precedence over any defaults
			// the base assigns to the same properties.
			MinimumDurationInSeconds = 0;
		}

		public override string GetFields()
		{
			// Every type other than ExternalLink shows the MhtFile field.
			string secondField = WebPageType == DigitalSignageWebPageType.ExternalLink ? "Url" : "MhtFile";
			return "MinDate+MaxDate,Repetitions+Frequence+MinimumDurationInSeconds," + secondField + ",CloseAnimationOnClick";
		}

		protected override void AddValidationErrors(System.Action<string> add)
		{
			base.AddValidationErrors(add);
			// Only the field matching the type is required; a type that is neither ExternalLink
			// nor MhtFile adds no error here.
			if (WebPageType == DigitalSignageWebPageType.ExternalLink)
			{
				if (string.IsNullOrEmpty(Url))
					add("S_Config_DigitalSignageWebPage_Errors_ExternalLinkIsMandatory");
			}
			else if (WebPageType == DigitalSignageWebPageType.MhtFile && string.IsNullOrEmpty(MhtFile))
				add("S_Config_DigitalSignageWebPage_Errors_MhtFileIsMandatory");
		}

		protected override ValnoRa.Base.DigitalSignage.DigitalSignageResource CreateDigitalSignageResource()
		{
			// The MHT value is a file name relative to the repository images directory and is
			// resolved to a full path; as in GetFields, any type other than ExternalLink takes
			// this branch.
			string url = WebPageType == DigitalSignageWebPageType.ExternalLink ? Url : DiLandRepository.Current.ImagesDirectory.GetChildFile(MhtFile).FullName;
			var drw = new ValnoRa.Base.DigitalSignage.DigitalSignageWebPage(url, CloseAnimationOnClick);
			drw.MinimumDuration = TimeSpan.FromSeconds(MinimumDurationInSeconds);
			return drw;
		}
	}
}
