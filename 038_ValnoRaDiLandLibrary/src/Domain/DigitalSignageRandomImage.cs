/*
 * Configures a digital signage resource that shows images taken from a folder. The folder path is
 * stored as a custom property instead of a persistent column. Validation reports an unset path.
 * CreateDigitalSignageResource turns the settings into a runtime DigitalSignageRandomImage from
 * the base library.
 */
using System;
using System.IO;
using ValnoRa.Base.DigitalSignage;
using static ValnoRa.Base.Lang;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObjectAttribute("S_Config_DigitalSignageRandomImage_SingularName", "", "")]
	[CreableType("S_Config_DigitalSignageRandomImage_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DigitalSignageRandomImage : DigitalSignageResource
	{
		[DomainField("S_Config_DigitalSignageRandomImage_Directory", DomainFieldType.Directory)]
		[Exportable]
		[NonPersistent]
		public string Directory
		{
			// Null until a folder is chosen; the header, validation and the runtime object all
			// read this value.
			get { return GetCustomPropertyValue<string>("Directory", null); }
			set { SetCustomPropertyValue<string>("Directory", value); }
		}

		public override string Header
		{
			get { return LocManager.GetString("S_Config_DigitalSignageRandomImage_Header", Directory); }
		}

		public DigitalSignageRandomImage(Session session) : base(session)
		{
		}

		public override string GetFields()
		{
			return "MinDate+MaxDate,Repetitions+Frequence+MinimumDurationInSeconds,UniformToFill,Directory";
		}

		public override bool IsValid()
		{
			// Directory.Exists returns false for a null or empty path, so an unset folder fails
			// here, and so does a folder missing on disk.
			return base.IsValid() && System.IO.Directory.Exists(Directory);
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);
			// Only emptiness produces an error message; a path that is set but does not exist
			// still fails IsValid, yet adds no message of its own.
			if (string.IsNullOrEmpty(Directory))
				add("S_Config_DigitalSignageRandomImage_Errors_DirectoryIsMandatory");
		}

		protected override ValnoRa.Base.DigitalSignage.DigitalSignageResource CreateDigitalSignageResource()
		{
			// Images are searched in the folder and all its subfolders, and the minimum duration
			// is converted from the stored seconds.
			var drw = new ValnoRa.Base.DigitalSignage.DigitalSignageRandomImage(Directory, UniformToFill, 0, SearchOption.AllDirectories);
			drw.MinimumDuration = TimeSpan.FromSeconds(MinimumDurationInSeconds);
			return drw;
		}
	}
}
