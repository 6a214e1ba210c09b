/*
 * Media entry in the digital-signage tree, registered under the video name keys. Like the image
 * resource, it stores a file name as a custom property, requires that name in validation and
 * resolves it against the repository images directory. Unlike the image, it sets no minimum
 * duration and does not list that field.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using DigitalSignageSdk = ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_DigitalSignageVideo_SingularName", "", "")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_DigitalSignageVideo_SingularName")]
    public class DigitalSignageMedia : DigitalSignageResource
    {
        public DigitalSignageMedia(Session session)
            : base(session)
        { }

        [DomainField("S_Config_DigitalSignageVideo_FileName", DomainFieldType.RepositoryMedia)]
        [Exportable(FileInFolder = "Resources")]
        [NonPersistent]
        public string FileName
        {
            get { return GetCustomPropertyValue<string>("FileName"); }
            set { SetCustomPropertyValue<string>("FileName", value); }
        }

        public override string Header
        {
            get
            {
                return Base.Lang.LocManager.GetString("S_Config_DigitalSignageMedia_Header", FileName);
            }
        }

        public override string GetFields()
        {
            return "MinDate+MaxDate,Repetitions+Frequence,UniformToFill,FileName";
        }

        protected override void AddValidationErrors(System.Action<string> add)
        {
            base.AddValidationErrors(add);

            // Null and empty names are both rejected, and this error is appended after any errors
            // from the base validation.
            if (string.IsNullOrEmpty(FileName))
            {
                add("S_Config_DigitalSignageMedia_Errors_FileNameIsMandatory");
            }
        }

        protected override DigitalSignageSdk.DigitalSignageResource CreateDigitalSignageResource()
        {
            // The path comes from the images directory, the same folder the image resource uses;
            // repetitions, frequence and texts are added afterwards by the base method.
            return new DigitalSignageSdk.DigitalSignageMedia(DiLandRepository.Current.ImagesDirectory.GetChildFile(FileName).FullName, UniformToFill);
        }
    }
}
