/*
 * Describes one orderable photo export profile: destination folder, crop mode, maximum size,
 * whether commands are applied, and a watermark image. Destination and Watermark are not mapped
 * columns; they go through the base class's custom-property accessors and default to null.
 * Validation rejects a profile without a destination, and GetFields names the listed fields,
 * leaving Watermark out.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_EventPhotoExportProfile_SingularName", "Name", "Name")]
    public class EventPhotoExportProfile : OrderableObject
    {
        public EventPhotoExportProfile(Session session) : base(session) { }


        [Exportable()]
        [DomainField("S_Config_EventPhotoExportProfiles_ApplyCommands", DomainFieldType.Boolean)]
        public bool ApplyCommands
        {
            get { return GetPropertyValue<bool>("ApplyCommands"); }
            set { SetPropertyValue<bool>("ApplyCommands", value); }
        }


        [Exportable()]
        [DomainField("S_Config_EventPhotoExportProfiles_CropMode", DomainFieldType.ExportEventPhotoCropMode)]
        public ExportEventPhotoCropMode CropMode
        {
            get { return GetPropertyValue<ExportEventPhotoCropMode>("CropMode"); }
            set { SetPropertyValue<ExportEventPhotoCropMode>("CropMode", value); }
        }


        /// <summary>
        /// Marked Exportable with Overwrite = false, unlike the other exported fields, and kept out
        /// of the mapped columns by NonPersistent.
        /// </summary>
        [DomainField("S_Config_OutputProfiles_Minilab_Destination", DomainFieldType.Directory)]
        [Exportable(Overwrite = false)]
        [NonPersistent()]
        public string Destination
        {
            get { return GetCustomPropertyValue<string>("Destination", null); }
            set { SetCustomPropertyValue<string>("Destination", value); }
        }


        [Exportable()]
        [DomainField("S_Config_EventPhotoExportProfiles_MaxSize", DomainFieldType.ExportEventPhotoMaxSize)]
        public int MaxSize
        {
            get { return GetPropertyValue<int>("MaxSize"); }
            set { SetPropertyValue<int>("MaxSize", value); }
        }


        /// <summary>
        /// Exported and edited as a repository image, though not named in GetFields.
        /// </summary>
        [Exportable()]
        [DomainField("S_Config_Products_MultiPhoto_Watermark", DomainFieldType.RepositoryImage)]
        [NonPersistent()]
        public String Watermark
        {
            get { return GetCustomPropertyValue<string>("Watermark", null); }
            set { SetCustomPropertyValue<string>("Watermark", value); }
        }


        public override string GetFields()
        {
            return "Name,Destination,CropMode,MaxSize,ApplyCommands";
        }


        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Both null and the empty string fail, adding the destination-is-mandatory message
            // key.
            if (String.IsNullOrEmpty(Destination))
            {
                add("S_Config_OutputProfiles_Minilab_Errors_DestinationIsMandatory");
            }
        }
    }
}
