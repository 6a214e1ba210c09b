/*
 * Stores a named remote configuration and turns it into ExportDataJob settings. Each instance
 * carries a code, a logo, default signage and product presentation objects, and two overwrite
 * switches. SetExportDataJobParams maps these onto a job, with a separate path for codes that
 * start with HOME. Both GetExportDataJob overloads create the job for a file or a directory target
 * and then apply the same parameters.
 */
namespace ValnoRa.DiLand.Library.Domain {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Jobs;







    [DomainObject("S_Config_RemoteConfiguration_SingularName", "Code", "Code")]
    public class SelvaLorConfiguration : DomainObject {

        public SelvaLorConfiguration(Session session) : base(session) { }




        [Exportable]
        [DomainField("S_Config_RemoteConfiguration_Code", DomainFieldType.String)]
        public string Code {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue<string>("Code", value); }
        }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
        public DigitalSignageSequence DefaultDigitalSignageSequence {
            get { return GetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence"); }
            set { SetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence", value); }
        }

        [Exportable(DomainObjectExportationMode = DomainObjectExportationMode.FullObject)]
        public PresentationCategory DefaultProductPresentationCategory {
            get { return GetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory", value); }
        }

        [DomainField("Logo", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string Logo {
            get { return GetPropertyValue<string>("Logo"); }
            set { SetPropertyValue<string>("Logo", value); }
        }

        [Exportable]
        [DomainField("S_Config_RemoteConfiguration_OverwriteDigitalSignageSequence", DomainFieldType.Boolean)]
        public bool OverwriteDigitalSignageSequence {
            get { return GetPropertyValue<bool>("OverwriteDigitalSignageSequence"); }
            set { SetPropertyValue<bool>("OverwriteDigitalSignageSequence", value); }
        }

        [Exportable]
        [DomainField("S_Config_RemoteConfiguration_OverwritePrices", DomainFieldType.Boolean)]
        public bool OverwritePrices {
            get { return GetPropertyValue<bool>("OverwritePrices"); }
            set { SetPropertyValue<bool>("OverwritePrices", value); }
        }
        
        
        



        /// <summary>
        /// Opens its own session and disposes of it after reading. Each stored code appears twice,
        /// once as it is and once with _TEST appended, and Distinct removes repeats, so codes A and
        /// B give A, B, A_TEST and B_TEST.
        /// </summary>
        public static List<string> GetAllExistingConfigurationCodes()
        {
            using (Session session = new Session()) {

                var configurations = new XPCollection<SelvaLorConfiguration>(session);

                List<string> result =
                    (from x in configurations select x.Code)
                        .ToList();
                result.AddRange(
                    from x in configurations
                    select x.Code + "_TEST"
                );
                return result.Distinct().ToList();
            }
        }
       
        /// <summary>
        /// Creates an empty signage sequence and an empty presentation category in the same
        /// session, so both references are set on a new object. The empty code keeps validation
        /// failing until a code is entered.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            OverwritePrices = false;
            OverwriteDigitalSignageSequence = false;
            DefaultProductPresentationCategory = new PresentationCategory(Session);
            DefaultDigitalSignageSequence = new DigitalSignageSequence(Session);
            Code = string.Empty;
        }
        public Job GetExportDataJob(FileInfoEx file)
        {
            var job = new ExportDataJob(file);
            SetExportDataJobParams(job);
            return job;
        }
        public Job GetExportDataJob(DirectoryInfoEx directory)
        {
            var job = new ExportDataJob(directory);
            SetExportDataJobParams(job);
            return job;
        }



        /// <summary>
        /// All three field lists expose Code and Logo; the two overwrite switches appear only in
        /// the main list.
        /// </summary>
        public override string GetFields()
        {
            return "Code,OverwritePrices,OverwriteDigitalSignageSequence,Logo";
        }
        public override string GetPrintToolFields()
        {
            return "Code,Logo";
        }
        public override string GetSLProFields()
        {
            return "Code,Logo";
        }
        /// <summary>
        /// Base errors come first; then a null or empty Code adds the code-mandatory message.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(Code))
                add("S_Config_RemoteConfiguration_Errors_CodeIsMandatory");
        }
        /// <summary>
        /// Order matters here: the final HOME block overrides earlier choices. A HOME configuration
        /// therefore always gets Replace prices and never exports its default signage sequence,
        /// whatever OverwritePrices says.
        /// </summary>
        private void SetExportDataJobParams(ExportDataJob job)
        {
            Settings settings = Settings.GetSettings(Session);

            // Matches codes such as home or HOME_1, ignoring case.
            bool isHome = Code.StartsWith("HOME", StringComparison.OrdinalIgnoreCase);

            // Home configurations use a single fixed product library name; others combine it with
            // the account code and this code.
            job.OverwriteDefaultProductPresentationCategoryTemplate = false;
            if (isHome) {
                job.ProductLibrary = "SELVALOR";
            }
            else {
                // Produces names such as SELVALOR_ACCOUNT_CODE in upper case. string.Join writes an
                // empty string for a null account code.
                job.ProductLibrary = string.Join("_", "SELVALOR", settings.SelvaLorAccountCode, Code)
                            .ToUpperInvariant();
            }

            job.ExportDiLandOutputProfile = true;
            job.DiLandOutputProfileName = "SelvaLor";
            job.SelvaLorAccountCode = settings.SelvaLorAccountCode.OrDefault("");
            job.SelvaLorConfigurationCode = Code.OrDefault("");

            job.AlwaysOverwriteSensibleProperties = false;
            if (isHome) {
                job.AlwaysOverwriteSensibleProperties = true;
            }
            if (OverwritePrices) {
                job.PricesImportStrategy = CollectionImportStrategy.Replace;
            }
            else {
                job.PricesImportStrategy = CollectionImportStrategy.Initialize;
            }


            DigitalSignageSequence signageSequence = DefaultDigitalSignageSequence;
            // The sequence key and its overwrite flag are passed only when the sequence has at
            // least one child, so an empty default sequence leaves the job's own defaults in
            // place.
            if (signageSequence != null && signageSequence.Children.Count > 0) {
                job.DefaultDigitalSignageSequenceKey = signageSequence.Oid;
                job.OverwriteDigitalSignageSequence = OverwriteDigitalSignageSequence;
            }


            PresentationCategory category = DefaultProductPresentationCategory;
            // In the same way, filtering by the default presentation category is turned on only
            // when that category has children.
            if (category != null && category.Children.Count > 0) {
                job.DefaultProductPresentationCategoryKey = category.Oid;
                job.FilterByDefaultProductPresentationCategory = true;
            }

            // The logo image from the repository is sent under the fixed name Logo.png among the
            // job's special files.
            if (Logo.HasContent()) {
                job.SpecialFiles.Add("Logo.png", DiLandRepository.Current.GetImageFileOrNull(Logo));
            }


            if (isHome) {
                job.ExportDefaultDigitalSignageSequence = false;
                job.PricesImportStrategy = CollectionImportStrategy.Replace;
                job.IsForHome = true;
            }
        }

    }
}
