/*
 * Single still image in the digital-signage tree. Its file name is kept as a custom property and
 * must not be empty. When the SDK image is built, the name is resolved against the repository
 * images directory. The image also carries a minimum display time taken from
 * MinimumDurationInSeconds.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using DigitalSignageSdk = ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DomainObject("S_Config_DigitalSignageImage_SingularName", "", "")]
    [CreableType("S_Config_DigitalSignageImage_SingularName")]
    public class DigitalSignageImage : DigitalSignageResource
    {
        public DigitalSignageImage(Session session)
            : base(session)
        { }

        /// <summary>
        /// The value is not stored as its own mapped column; it is read from and written to the
        /// custom-property store under the key FileName.
        /// </summary>
        [Exportable(FileInFolder = "Resources")]
        [DomainField("S_Config_DigitalSignageImage_FileName", DomainFieldType.RepositoryImage)]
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
                return LocManager.GetString("S_Config_DigitalSignageImage_Header", FileName);
            }
        }

        /// <summary>
        /// Unlike the media resource, this list includes MinimumDurationInSeconds, because it is
        /// the only one of the two that applies that value.
        /// </summary>
        public override string GetFields()
        {
            return "MinDate+MaxDate,Repetitions+Frequence+MinimumDurationInSeconds,UniformToFill,FileName";
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Both null and an empty string count as missing, and this error is added after any
            // errors reported by the base class.
            if (string.IsNullOrEmpty(FileName))
            {
                add("S_Config_DigitalSignageImage_Errors_FileNameIsMandatory");
            }
        }

        protected override DigitalSignageSdk.DigitalSignageResource CreateDigitalSignageResource()
        {
            var resource = new DigitalSignageSdk.DigitalSignageImage(DiLandRepository.Current.ImagesDirectory.GetChildFile(FileName).FullName, UniformToFill);
            // Seconds become a TimeSpan, so the default of 5 from AfterConstruction gives a
            // five-second minimum; Repetitions, Frequence and Texts are copied later by the base
            // GetDigitalSignageResource.
            resource.MinimumDuration = TimeSpan.FromSeconds(MinimumDurationInSeconds);
            return resource;
        }
    }
}
