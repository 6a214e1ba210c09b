/*
 * Configures an output profile that writes each order's files into a folder tree under a
 * destination path, using a directory template and a file-name template. The templates and format
 * options are kept as custom properties rather than mapped columns. When a new profile is created,
 * it sets default values and registers a fixed list of print-size channels through
 * GenerateChannel, and later lookups such as GetOrCreateChannel go through the same call.
 * Processing of an order envelope is handed to a FolderProcessOrderEnvelopeJob, which receives the
 * destination directory. Purging walks the destination and deletes dated subfolders older than a
 * cutoff.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using global::DevExpress.Xpo;
    using global::DevExpress.Xpo.DB;
    using global::ValnoRa.Base;
    using global::ValnoRa.Base.IO;
    using global::ValnoRa.ZenmeNix.Flexy.Calendars;


    /// <summary>
    /// This class is a folder output profile for DiLand.
    /// 
    /// The files of each order are written below the destination folder,
    /// using the directory template and the file name template.
    /// By default, folders are grouped by DATE and underneath a date
    /// there is for each order a new folder.
    ///        
    /// </summary>
    /// <remarks>
    /// Date folders (yyyy-MM-dd) older than the purge date are deleted when orders are purged.
    /// </remarks>
    [CreableType("Folder")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class FolderOutputProfile : MinilabOutputProfile
    {
        /// <summary>
        /// Manual product creation is turned off only for a profile named "Web". The name is
        /// compared ignoring case, so "WEB" and "web" also match. Every other name uses the base
        /// class answer.
        /// </summary>
        public override bool CanManuallyCreateProducts
        {
            get
            {
                if (string.Equals(this.Name, "Web", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return base.CanManuallyCreateProducts;
            }
        }

        public override bool ConvertEverythingToJpeg
        {
            // This is the inverse of UseOriginalFileFormat. Because that flag defaults to false, a
            // profile that was never configured converts everything to JPEG.
            get { return !this.UseOriginalFileFormat; }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_DirectoryTemplate", DomainFieldType.String)]
        public string DirectoryTemplate
        {
            // The template is read from the custom property "DirectoryTemplate" and is null when
            // it was never set. NonPersistent keeps XPO from mapping it to a column of its own.
            get { return GetCustomPropertyValue<string>("DirectoryTemplate", null); }
            set { SetCustomPropertyValue("DirectoryTemplate", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_DuplicateForQuantity", DomainFieldType.Boolean)]
        public bool DuplicateForQuantity
        {
            // This is stored as the custom property "DuplicateForQuantity" and reads as false
            // until it is set.
            get { return this.GetCustomPropertyValue<bool>("DuplicateForQuantity", false); }
            set { this.SetCustomPropertyValue("DuplicateForQuantity", value); }
        }

        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_FileNameTemplate", DomainFieldType.String, Mandatory = true)]
        public string FileNameTemplate
        {
            // The field is marked Mandatory, and AddValidationErrors also reports an error when
            // the value is null or empty.
            get { return GetCustomPropertyValue<string>("FileNameTemplate", null); }
            set { SetCustomPropertyValue("FileNameTemplate", value); }
        }

        /// <summary>
        /// If set to true, the files will be exported in their original file format.
        /// If set to false, the files will all be converted to Jpegs.
        /// </summary>
        [Exportable]
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_Folder_UseOriginalFileFormat", DomainFieldType.Boolean, ImplementationDate = "2019-07")]
        public bool UseOriginalFileFormat
        {
            // This defaults to false, which makes ConvertEverythingToJpeg return true.
            get { return GetCustomPropertyValue<bool>("UseOriginalFileFormat", false); }
            set { SetCustomPropertyValue("UseOriginalFileFormat", value); }
        }

        public FolderOutputProfile(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// XPO calls AfterConstruction for newly created objects, not for objects loaded from the
        /// database, so these defaults never overwrite saved settings.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.Name = "Folder";
            // The destination is a "Minilab" folder at the root of the system drive. For example,
            // a system folder of C:\Windows\System32 gives a root of C:\ and a destination of
            // C:\Minilab.
            this.Destination = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), @"Minilab");
            // DoPurgeOrders deletes only folders whose whole name parses as yyyy-MM-dd. Folders
            // produced by a template whose date segment does not expand to that form are never
            // purged.
            this.DirectoryTemplate = @"%date%\%order%-%enduser%\%product% %finish%";
            this.FileNameTemplate = @"%qty%-%filename%";
            // Null is passed because no setup file is used, so the channel list below is built
            // from the code alone.
            this.GenerateChannels(null);
        }

        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            // Any two order lines may share an envelope; this profile never splits orders by line.
            return true;
        }
        
        public override OutputProfileChannel CreateChannelByName(string name)
        {
            // Every name, known or not, gets a fixed 100 by 100 mm channel.
            return GenerateChannel(name, (session) =>
                                             {
                                                 return new FolderOutputProfileChannel(session, 100, 100);
                                             });
        }

        public override void GenerateChannels(FileInfoEx file)
        {
            // Generate the channels.
            // No setup-file is used.

            base.GenerateChannels(file);

            // The "…x" channels are variable and take the arguments as min height, max height, min
            // width, max width. For example, "10x" fixes the height at 100 mm and allows widths
            // from 100 to 200 mm. In every variable channel listed here, the maximum width is
            // twice the height.
            this.GenerateChannel("10x", session =>
                                            new FolderOutputProfileChannel(session, true, 100, 100, 100, 200));

            this.GenerateChannel("12x", session =>
                                            new FolderOutputProfileChannel(session, true, 120, 120, 120, 240));
            
            this.GenerateChannel("13x", session =>
                                            new FolderOutputProfileChannel(session, true, 130, 130, 130, 260));
            
            this.GenerateChannel("15x", session =>
                                            new FolderOutputProfileChannel(session, true, 150, 150, 150, 300));
            this.GenerateChannel("20x", session =>
                                            new FolderOutputProfileChannel(session, true, 200, 200, 200, 400));
            this.GenerateChannel("30x", session =>
                                            new FolderOutputProfileChannel(session, true, 300, 300, 300, 600));
            // The fixed-size channels are named in centimetres and built in millimetres, with the
            // height first. For example, "7,5x10" becomes a height of 75 mm and a width of 100 mm.
            this.GenerateChannel("7,5x10", session =>
                                               new FolderOutputProfileChannel(session, 75, 100));

            this.GenerateChannel("10x13", session =>
                                              new FolderOutputProfileChannel(session, 100, 130));
            this.GenerateChannel("10x15", session =>
                                              new FolderOutputProfileChannel(session, 100, 150));
            this.GenerateChannel("11x15", session =>
                                              new FolderOutputProfileChannel(session, 110, 150));
            this.GenerateChannel("12x16", session =>
                                              new FolderOutputProfileChannel(session, 120, 160));
            this.GenerateChannel("12x18", session =>
                                              new FolderOutputProfileChannel(session, 120, 180));
            this.GenerateChannel("13x17", session =>
                                              new FolderOutputProfileChannel(session, 130, 170));
            this.GenerateChannel("13x18", session =>
                                              new FolderOutputProfileChannel(session, 130, 180));
            this.GenerateChannel("13x19", session =>
                                              new FolderOutputProfileChannel(session, 130, 190));
            this.GenerateChannel("15x20", session =>
                                              new FolderOutputProfileChannel(session, 150, 200));
            this.GenerateChannel("15x22", session =>
                                              new FolderOutputProfileChannel(session, 150, 220));
            this.GenerateChannel("20x20", session =>
                                              new FolderOutputProfileChannel(session, 200, 200));
            this.GenerateChannel("20x25", session =>
                                              new FolderOutputProfileChannel(session, 200, 250));
            this.GenerateChannel("20x27", session =>
                                              new FolderOutputProfileChannel(session, 200, 270));
            this.GenerateChannel("20x30", session =>
                                              new FolderOutputProfileChannel(session, 200, 300));
            this.GenerateChannel("23x30", session =>
                                              new FolderOutputProfileChannel(session, 230, 300));
            this.GenerateChannel("24x24", session =>
                                              new FolderOutputProfileChannel(session, 240, 240));
            this.GenerateChannel("24x30", session =>
                                              new FolderOutputProfileChannel(session, 240, 300));
            this.GenerateChannel("24x36", session =>
                                              new FolderOutputProfileChannel(session, 240, 360));
            this.GenerateChannel("30x30", session =>
                                              new FolderOutputProfileChannel(session, 300, 300));
            this.GenerateChannel("30x40", session =>
                                              new FolderOutputProfileChannel(session, 300, 400));
            this.GenerateChannel("30x45", session =>
                                              new FolderOutputProfileChannel(session, 300, 450));
            this.GenerateChannel("30x60", session =>
                                              new FolderOutputProfileChannel(session, 300, 600));
            this.GenerateChannel("35x35", session =>
                                              new FolderOutputProfileChannel(session, 350, 350));
            this.GenerateChannel("35x50", session =>
                                              new FolderOutputProfileChannel(session, 350, 500));
            this.GenerateChannel("35x70", session =>
                                              new FolderOutputProfileChannel(session, 350, 700));
            this.GenerateChannel("40x40", session =>
                                              new FolderOutputProfileChannel(session, 400, 400));
            this.GenerateChannel("40x50", session =>
                                              new FolderOutputProfileChannel(session, 400, 500));
            this.GenerateChannel("40x60", session =>
                                              new FolderOutputProfileChannel(session, 400, 600));
            this.GenerateChannel("40x80", session =>
                                              new FolderOutputProfileChannel(session, 400, 800));
            this.GenerateChannel("50x50", session =>
                                              new FolderOutputProfileChannel(session, 500, 500));
            this.GenerateChannel("50x60", session =>
                                              new FolderOutputProfileChannel(session, 500, 600));
            this.GenerateChannel("50x70", session =>
                                              new FolderOutputProfileChannel(session, 500, 700));
            this.GenerateChannel("50x75", session =>
                                              new FolderOutputProfileChannel(session, 500, 750));
            this.GenerateChannel("70x100", session =>
                                               new FolderOutputProfileChannel(session, 700, 1000));
        }

        public override string GetCustomFields()
        {
            // The Destination field is listed only when the profile does not support order
            // transfer.
            string destHideText = this.SupportsOrderTransfer ? string.Empty : "Destination,";

            return MinilabTransferOrderFields + destHideText + "DirectoryTemplate,FileNameTemplate+DuplicateForQuantity,CanReduceImages+CanEnlargeImages,FillImageBehaviour+FitImageBehaviour,UseOriginalFileFormat,RequiresNotes+IncludeTextFileWithOrderDetails,NumberOfDaysBeforeOrdersElimination";
        }

        /// <summary>
        /// This creates a fixed-size channel with the height first, then the width. The given size
        /// is used only if GenerateChannel builds a new channel from the factory.
        /// </summary>
        public OutputProfileChannel GetOrCreateChannel(string name, int heightInMm, int widthInMm)
        {
            return GenerateChannel(name, (session) =>
                                   new FolderOutputProfileChannel(session, heightInMm, widthInMm));
        }

        /// <summary>
        /// "Var" uses the same ranges as the "10x" channel: a height of 100 mm and widths from 100
        /// to 200 mm.
        /// </summary>
        public OutputProfileChannel GetOrCreateVarChannel()
        {
            return GenerateChannel("Var", session =>
                                            new FolderOutputProfileChannel(session, true, 100, 100, 100, 200));
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(FolderOutputProfileChannel);
        }

        public override int GetOutputProfileTypePriority()
        {
            return 9;
        }

        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            // The destination directory is resolved when the job is created, not when it runs.
            return new FolderProcessOrderEnvelopeJob(orderEnvelopeKey, this.GetDestinationDirectory());
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            // The base checks run first. The file-name check then adds a key string, not display
            // text.
            base.AddValidationErrors(add);

            if (string.IsNullOrEmpty(this.FileNameTemplate))
            {
                add("S_Config_OutputProfiles_Folder_Errors_FileNameTemplateIsMandatory");
            }
        }

        protected override void DoPurgeOrders(DateTime olderThan)
        {
            // A profile that transfers orders writes no order folders, so there is nothing to
            // delete.
            if (SupportsOrderTransfer)    // No orders in this case
                return;

            // This returns early because Directory.GetDirectories throws when the root folder is
            // missing.
            if (!DirectoryUtils.Exists(this.Destination)) return;

            // The search is recursive, so a date-named folder at any depth is a candidate, not
            // only folders directly under the destination.
            var directories = from directory in System.IO.Directory.GetDirectories(this.Destination, "*.*", SearchOption.AllDirectories)
                              select new DirectoryInfo(directory);


            foreach (DirectoryInfo directoryInfo in directories.ToList())
            {
                // Refresh makes Exists reflect the current disk state. A folder whose dated parent
                // was already deleted earlier in this loop is therefore skipped instead of
                // failing.
                directoryInfo.Refresh();
                DateTime date;

                // The whole folder name must match yyyy-MM-dd exactly, so a name like "order-12"
                // is kept.
                if (directoryInfo.Exists && DateTime.TryParseExact(directoryInfo.Name, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    // The parsed date is midnight of that day. If olderThan is at midnight of the
                    // same day, the folder is kept; if olderThan is later on that day, the folder
                    // is deleted.
                    if (date < olderThan)
                    {
                        DirectoryUtils.SafeDelete(directoryInfo.FullName);
                    }
                }
            }
        }
    }
}
