/*
 * Configuration record, identified by Code, that builds ExportDataJob instances for a target file
 * or directory. New records default to overwriting prices and the signage sequence, and get a
 * fresh, empty PresentationCategory and DigitalSignageSequence in their own session. Both
 * GetExportDataJob overloads pass the job through SetExportDataJobParams, which copies these
 * settings into it. The default category and sequence are handed on only once they have children.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain
{
    [DomainObject("S_Config_RemoteConfiguration_SingularName", "Code", "Code")]
    public class RemoteConfiguration : DomainObject
    {
        public RemoteConfiguration(Session session)
            : base(session)
        {
        }


        [DomainField("S_Config_RemoteConfiguration_Code", DomainFieldType.String)]
        [Exportable()]
        public String Code
        {
            get { return GetPropertyValue<String>("Code"); }
            set { SetPropertyValue<String>("Code", value); }
        }

        [Exportable()]
        public DigitalSignageSequence DefaultDigitalSignageSequence
        {
            get { return GetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence"); }
            set { SetPropertyValue<DigitalSignageSequence>("DefaultDigitalSignageSequence", value); }
        }


        [Exportable()]
        public PresentationCategory DefaultProductPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory"); }
            set { SetPropertyValue<PresentationCategory>("DefaultProductPresentationCategory", value); }
        }


        [Exportable()]
        [DomainField("S_Config_RemoteConfiguration_OverwriteDigitalSignageSequence", DomainFieldType.Boolean)]
        public bool OverwriteDigitalSignageSequence
        {
            get { return GetPropertyValue<bool>("OverwriteDigitalSignageSequence"); }
            set { SetPropertyValue<bool>("OverwriteDigitalSignageSequence", value); }
        }


        [Exportable()]
        [DomainField("S_Config_RemoteConfiguration_OverwritePrices", DomainFieldType.Boolean)]
        public bool OverwritePrices
        {
            get { return GetPropertyValue<bool>("OverwritePrices"); }
            set { SetPropertyValue<bool>("OverwritePrices", value); }
        }


        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects, not when loading saved ones,
        /// so these defaults never replace stored settings; the two new child objects are saved
        /// with this record.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            OverwritePrices = true;
            OverwriteDigitalSignageSequence = true;

            DefaultProductPresentationCategory = new PresentationCategory(Session);
            DefaultDigitalSignageSequence = new DigitalSignageSequence(Session);
        }


        public Job GetExportDataJob(FileInfoEx file)
        {
            ExportDataJob job = new ExportDataJob(file);
            SetExportDataJobParams(job);
            return job;
        }


        public Job GetExportDataJob(DirectoryInfoEx directory)
        {
            ExportDataJob job = new ExportDataJob(directory);
            SetExportDataJobParams(job);
            return job;
        }

        /// <summary>
        /// The default category and sequence references are exported but not listed here.
        /// </summary>
        public override string GetFields()
        {
            return "Code,OverwritePrices,OverwriteDigitalSignageSequence";
        }
        
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (String.IsNullOrEmpty(Code))
            {
                add("S_Config_RemoteConfiguration_Errors_CodeIsMandatory");
            }
        }

        private void SetExportDataJobParams(ExportDataJob job)
        {
            // These settings are fixed for every remote-configuration export: library name
            // REMOTECONFIG, the default category template overwritten, and
            // AlwaysOverwriteSensibleProperties off.
            job.OverwriteDefaultProductPresentationCategoryTemplate = true;
            job.ProductLibrary = "REMOTECONFIG";
            job.AlwaysOverwriteSensibleProperties = false;

            // OverwritePrices chooses Replace; otherwise prices use the Initialize strategy.
            if (OverwritePrices)
            {
                job.PricesImportStrategy = CollectionImportStrategy.Replace;
            }
            else
            {
                job.PricesImportStrategy = CollectionImportStrategy.Initialize;
            }

            DigitalSignageSequence signageSequence = DefaultDigitalSignageSequence;
            // A null or childless sequence, such as the empty one made by AfterConstruction,
            // leaves the job's sequence key and overwrite flag at their defaults.
            // OverwriteDigitalSignageSequence therefore only takes effect once the sequence has
            // children.
            if (signageSequence != null && signageSequence.Children.Count > 0)
            {
                job.DefaultDigitalSignageSequenceKey = signageSequence.Oid;
                job.OverwriteDigitalSignageSequence = OverwriteDigitalSignageSequence;
            }

            PresentationCategory productPresentationCategory = DefaultProductPresentationCategory;
            // Likewise, filtering by the default category is turned on only when that category has
            // children.
            if (productPresentationCategory != null && productPresentationCategory.Children.Count > 0)
            {
                job.DefaultProductPresentationCategoryKey = productPresentationCategory.Oid;
                job.FilterByDefaultProductPresentationCategory = true;
            }
        }
    }
}
