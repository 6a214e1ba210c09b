/*
 * Defines a minilab output profile stored through XPO whose extra settings are kept as custom
 * property values. These are the directory template, the file name template and the
 * duplicate-for-quantity flag. When a new object is constructed, it gets a default name, a
 * destination folder, default templates and its channels. Channel generation adds a fixed list of
 * sizes after whatever the base class produces. Order envelopes are processed by a
 * DalvoVikProcessOrderEnvelopeJob aimed at the destination directory, and validation also requires
 * a file name template.
 */
using System;
using System.IO;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DalvoVik
{
    /// <summary>
    /// ParentTable mapping makes XPO store this class's rows in the parent class's table instead of
    /// a table of its own.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("DalvoVik")]
    public class DalvoVikOutputProfile : MinilabOutputProfile
    {
        public DalvoVikOutputProfile(Session session) : base(session)
        {
        }

        /// <summary>
        /// NonPersistent means XPO maps no column for this property, so its value lives only in the
        /// custom property store behind the getter and setter.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_DirectoryTemplate", DomainFieldType.String)]
        public string DirectoryTemplate
        {
            // Returns null until a value has been set, so callers must handle a missing template.
            get { return GetCustomPropertyValue("DirectoryTemplate", (string) null); }
            set { SetCustomPropertyValue("DirectoryTemplate", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_DuplicateForQuantity", DomainFieldType.Boolean)]
        public bool DuplicateForQuantity
        {
            // An unset flag reads as false.
            get { return GetCustomPropertyValue("DuplicateForQuantity", false); }
            set { SetCustomPropertyValue("DuplicateForQuantity", value); }
        }

        /// <summary>
        /// The Mandatory flag is backed by the explicit check in AddValidationErrors, which reports
        /// an empty template as an error.
        /// </summary>
        [NonPersistent]
        [Exportable]
        [DomainField("S_Config_OutputProfiles_Folder_FileNameTemplate", DomainFieldType.String, Mandatory = true)]
        public string FileNameTemplate
        {
            get { return GetCustomPropertyValue("FileNameTemplate", (string) null); }
            set { SetCustomPropertyValue("FileNameTemplate", value); }
        }


        public override void AfterConstruction()
        {
            // The base runs first, so the defaults assigned below overwrite any values the base
            // gave to the same properties.
            base.AfterConstruction();

            Name = "DalvoVik";
            // Puts the default output under a folder named Minilab at the root of the system
            // drive.
            Destination = Path.Combine(PathUtils.SystemDriveRoot, "Minilab");
            // The verbatim string keeps the backslashes literal, so the template describes three
            // nested folder levels built from percent-delimited placeholders.
            DirectoryTemplate = @"%date%\%order%-%enduser%\%product% %finish%";
            FileNameTemplate = "%qty%-%filename%";
            // Passing null builds the channel set without reference to any particular file.
            GenerateChannels(null);
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            // Returns true for every pair, so this profile never forces two order lines into
            // separate envelopes.
            return true;
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            // Base channels are generated first, and the fixed sizes below are added after them.
            base.GenerateChannels(file);

            // 10x
            GenerateChannel("10x", s => new DalvoVikOutputProfileChannel(s, true, 100.0, 100.0, 100.0, 200.0));
            // Every channel in this group follows one pattern: the flag is true, the first three
            // values are equal, and the fourth is double those values. For example, "12x" passes
            // 120.0 three times and then 240.0.
            GenerateChannel("12x", s => new DalvoVikOutputProfileChannel(s, true, 120.0, 120.0, 120.0, 240.0));
            GenerateChannel("13x", s => new DalvoVikOutputProfileChannel(s, true, 130.0, 130.0, 130.0, 260.0));
            GenerateChannel("15x", s => new DalvoVikOutputProfileChannel(s, true, 150.0, 150.0, 150.0, 300.0));
            GenerateChannel("20x", s => new DalvoVikOutputProfileChannel(s, true, 200.0, 200.0, 200.0, 400.0));
            GenerateChannel("30x", s => new DalvoVikOutputProfileChannel(s, true, 300.0, 300.0, 300.0, 600.0));
            // standard
            GenerateChannel("7,5x10", s => new DalvoVikOutputProfileChannel(s, 75, 100));
            // Standard channels pass each label dimension times ten as an integer. For example,
            // "7,5x10" becomes 75 and 100, and "70x100" becomes 700 and 1000.
            GenerateChannel("10x13", s => new DalvoVikOutputProfileChannel(s, 100, 130));
            GenerateChannel("10x15", s => new DalvoVikOutputProfileChannel(s, 100, 150));
            GenerateChannel("11x15", s => new DalvoVikOutputProfileChannel(s, 110, 150));
            GenerateChannel("12x16", s => new DalvoVikOutputProfileChannel(s, 120, 160));
            GenerateChannel("12x18", s => new DalvoVikOutputProfileChannel(s, 120, 180));
            GenerateChannel("13x17", s => new DalvoVikOutputProfileChannel(s, 130, 170));
            GenerateChannel("13x19", s => new DalvoVikOutputProfileChannel(s, 130, 190));
            GenerateChannel("15x20", s => new DalvoVikOutputProfileChannel(s, 150, 200));
            GenerateChannel("15x22", s => new DalvoVikOutputProfileChannel(s, 150, 220));
            GenerateChannel("20x20", s => new DalvoVikOutputProfileChannel(s, 200, 200));
            GenerateChannel("20x25", s => new DalvoVikOutputProfileChannel(s, 200, 250));
            GenerateChannel("20x27", s => new DalvoVikOutputProfileChannel(s, 200, 270));
            GenerateChannel("20x30", s => new DalvoVikOutputProfileChannel(s, 200, 300));
            GenerateChannel("23x30", s => new DalvoVikOutputProfileChannel(s, 230, 300));
            GenerateChannel("24x24", s => new DalvoVikOutputProfileChannel(s, 240, 240));
            GenerateChannel("24x30", s => new DalvoVikOutputProfileChannel(s, 240, 300));
            GenerateChannel("24x36", s => new DalvoVikOutputProfileChannel(s, 240, 360));
            GenerateChannel("30x30", s => new DalvoVikOutputProfileChannel(s, 300, 300));
            GenerateChannel("30x40", s => new DalvoVikOutputProfileChannel(s, 300, 400));
            GenerateChannel("30x45", s => new DalvoVikOutputProfileChannel(s, 300, 450));
            GenerateChannel("30x60", s => new DalvoVikOutputProfileChannel(s, 300, 600));
            GenerateChannel("35x35", s => new DalvoVikOutputProfileChannel(s, 350, 350));
            GenerateChannel("35x50", s => new DalvoVikOutputProfileChannel(s, 350, 500));
            GenerateChannel("35x70", s => new DalvoVikOutputProfileChannel(s, 350, 700));
            GenerateChannel("40x40", s => new DalvoVikOutputProfileChannel(s, 400, 400));
            GenerateChannel("40x50", s => new DalvoVikOutputProfileChannel(s, 400, 500));
            GenerateChannel("40x60", s => new DalvoVikOutputProfileChannel(s, 400, 600));
            GenerateChannel("40x80", s => new DalvoVikOutputProfileChannel(s, 400, 800));
            GenerateChannel("50x50", s => new DalvoVikOutputProfileChannel(s, 500, 500));
            GenerateChannel("50x60", s => new DalvoVikOutputProfileChannel(s, 500, 600));
            GenerateChannel("50x70", s => new DalvoVikOutputProfileChannel(s, 500, 700));
            GenerateChannel("50x75", s => new DalvoVikOutputProfileChannel(s, 500, 750));
            GenerateChannel("70x100", s => new DalvoVikOutputProfileChannel(s, 700, 1000));
            
        }

        public override string GetCustomFields()
        {
            // When SupportsOrderTransfer is true, Destination is dropped from the field list, so
            // it is not offered as a setting.
            string dest = SupportsOrderTransfer ? string.Empty : "Destination,";
            // Fields appear in a fixed order, with commas between entries and plus signs joining
            // names that share an entry.
            return MinilabTransferOrderFields + dest + "DirectoryTemplate,FileNameTemplate+DuplicateForQuantity,CanReduceImages+CanEnlargeImages,FillImageBehaviour+FitImageBehaviour,RequiresNotes";
        }

        public override Type GetOutputProfileChannelType()
        {
            // Matches the channel class that GenerateChannels instantiates.
            return typeof(DalvoVikOutputProfileChannel);
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            // The destination directory is resolved once, when the job is created, and handed to
            // that job.
            return new DalvoVikProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory());
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            // Errors from the base class are reported before this profile's own check.
            base.AddValidationErrors(add);

            // Both null and an empty string count as missing, and the error is reported as a
            // message key rather than as text.
            if (string.IsNullOrEmpty(FileNameTemplate))
            {
                add("S_Config_OutputProfiles_Folder_Errors_FileNameTemplateIsMandatory");
            }
        }
    }
}
