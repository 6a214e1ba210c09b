/*
 * Defines an output profile that turns kiosk orders into lab transfer folders, each holding a job
 * file in INI form that the lab reads, and a helper that writes multi-envelope fields into such
 * job files. The profile keeps its lab-specific settings (lab code, shop code, web portal, folder
 * extension, 3D code, KnownLab) in custom property values rather than in mapped columns. Channels
 * come from an embedded Products.xml keyed by KnownLab, plus two fixed channels. Process3dOrder
 * builds a transfer folder and its job file directly. SetTransferOrderMode and TransferOrderAgain
 * later rewrite job files that already exist on disk.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using DevExpress.Xpo;

    using ValnoRa.Base;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Utils;

    using ValnoRa.DiLand.Library.Domain.UploadProfiles;
    using ValnoRa.DiLand.Library.Jobs;

    using Org.Mentalis.Files;

    using Bitmap = System.Drawing.Bitmap;
    using Rectangle = System.Drawing.Rectangle;
    using StringUtils = ValnoRa.Base.StringUtils;

    #endregion

    /// <summary>
    /// The profile gets its own XPO table. Every setting declared here is NonPersistent and goes
    /// through GetCustomPropertyValue/SetCustomPropertyValue, so the class adds no mapped columns
    /// of its own.
    /// </summary>
    [MapInheritance(MapInheritanceType.OwnTable)]
    [CreableType("LuminSys")]
    public class LuminSysOutputProfile : TransferOrderOutputProfile
    {
        #region Constructors and Destructors

        public LuminSysOutputProfile(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Presets one known lab and builds its channels. An unmatched value such as Unknown skips
        /// the switch, so name, codes and upload profiles stay unset.
        /// </summary>
        public LuminSysOutputProfile(Session session, LuminSysKnownLab knownLab)
            : this(session)
        {
            // KnownLab must be assigned before GenerateChannels at the end, because that method
            // picks the lab node in Products.xml by this value.
            this.KnownLab = knownLab;

            switch (knownLab)
            {
                case LuminSysKnownLab.Unicolor:
                    this.Name = "Unicolor";
                    this.InitialEnvelopeNumber = 80000000;
                    this.LabCode = "70";
                    this.WebPortal = "riky";
                    this.UploadProfiles.Add(new FtpUploadProfile(session, "ftp-a.example", "<ftp-user>", "<ftp-password>"));
                    break;

                case LuminSysKnownLab.FotoService:
                    this.Name = "FotoService";
                    this.InitialEnvelopeNumber = 80000000;
                    this.LabCode = "70";
                    this.WebPortal = "kiosk";
                    this.UploadProfiles.Add(new FtpUploadProfile(session, "ftp-b.example", "<ftp-user>", "<ftp-password>"));
                    break;

                case LuminSysKnownLab.Extracolor:
                    this.Name = "Extracolor";
                    this.InitialEnvelopeNumber = 25000000;
                    this.LabCode = "60";
                    this.WebPortal = "riky";
                    this.UploadProfiles.Add(new FtpUploadProfile(session, "ftp-a.example", "<ftp-user>", "<ftp-password>"));
                    break;

                case LuminSysKnownLab.Photorec:
                    this.Name = "Photorec";
                    this.InitialEnvelopeNumber = 500000;
                    this.LabCode = "20";
                    this.WebPortal = "GDO";
                    this.OrderDirectoryExtension = "COM"; // COD generava problemi.
                    this.UploadProfiles.Add(new FtpUploadProfile(session, "ftp-c.example", "<ftp-user>", "<ftp-password>"));
                    break;

                case LuminSysKnownLab.Labocolor:
                    this.Name = "Labocolor";
                    this.InitialEnvelopeNumber = 300100;
                    this.LabCode = "50";
                    this.WebPortal = "riky";
                    this.UploadProfiles.Add(new FtpUploadProfile(session, "ftp-d.example", "<ftp-user>", "<ftp-password>"));
                    break;

                case LuminSysKnownLab.Velatec:
                    this.Name = "Velatec";
                    // With zero, FormatEnvelopeNumber skips its fixed-length branch and always
                    // defers to the base formatting. This is also the only preset that adds no
                    // upload profile.
                    this.InitialEnvelopeNumber = 0;
                    this.LabCode = "57";
                    this.WebPortal = "VelatecKiosk";
                    this.OrderDirectoryExtension = "COM";
                    break;
            }

            this.GenerateChannels(null);
        }

        #endregion

        #region Public Properties

        public override bool CanBePublished
        {
            get
            {
                return true;
            }
        }

        [NonPersistent]
        [DomainField("Crea prodotti gadget (se disponibili)", DomainFieldType.Boolean)]
        [Exportable]
        public bool CreateGetPhotoProducts
        {
            get
            {
                return this.GetCustomPropertyValue("CreateGetPhotoProducts", false);
            }

            set
            {
                this.SetCustomPropertyValue("CreateGetPhotoProducts", value);
            }
        }

        /// <summary>
        /// Folder of GetPhoto files for this lab, named "GetPhoto" plus the KnownLab enum name. For
        /// example, Unknown gives "GetPhotoUnknown". Both export methods queue everything found
        /// here.
        /// </summary>
        public DirectoryInfoEx GetDrariNoory
        {
            get
            {
                return DiLandRepository.Current.Directory.GetChildDirectory("GetPhoto" + this.KnownLab);
            }
        }

        /// <summary>
        /// Drives channel generation, the GetPhoto folder name and GetCustomFields. OnSaving can
        /// overwrite it from Name.
        /// </summary>
        [Exportable]
        [NonPersistent]
        public LuminSysKnownLab KnownLab
        {
            get
            {
                return this.GetCustomPropertyValue("KnownLab", LuminSysKnownLab.Unknown);
            }

            set
            {
                this.SetCustomPropertyValue("KnownLab", value);
            }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_LuminSys_LabCode", DomainFieldType.String)]
        [Exportable]
        public string LabCode
        {
            get
            {
                return this.GetCustomPropertyValue<string>("LabCode", null);
            }

            set
            {
                this.SetCustomPropertyValue<string>("LabCode", value);
            }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_LuminSys_OrderDirectoryExtension", DomainFieldType.String)]
        [Exportable]
        public string OrderDirectoryExtension
        {
            get
            {
                return this.GetCustomPropertyValue<string>("OrderDirectoryExtension", null);
            }

            set
            {
                this.SetCustomPropertyValue<string>("OrderDirectoryExtension", value);
            }
        }

        [NonPersistent]
        [DomainField("Codice articolo stampa 3D", DomainFieldType.String)]
        [Exportable]
        public string Product3dCode
        {
            get
            {
                return this.GetCustomPropertyValue<string>("Product3dCode", null);
            }

            set
            {
                this.SetCustomPropertyValue<string>("Product3dCode", value);
            }
        }

        /// <summary>
        /// Required by AddValidationErrors. Process3dOrder applies a stricter check that rejects
        /// codes made only of zeros and spaces.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_LuminSys_ShopCode", DomainFieldType.String)]
        [Exportable(Overwrite = false)]
        public string ShopCode
        {
            get
            {
                return this.GetCustomPropertyValue<string>("ShopCode", null);
            }

            set
            {
                this.SetCustomPropertyValue<string>("ShopCode", value);
            }
        }

        /// <summary>
        /// A 3D product code switches on 3D support, with HasContent deciding whether the code
        /// counts as set.
        /// </summary>
        public override bool Supports3dOrders
        {
            get
            {
                return this.Product3dCode.HasContent();
            }
        }

        public override bool SupportsCmyk
        {
            get
            {
                return false;
            }
        }

        [NonPersistent]
        [DomainField("S_Config_OutputProfiles_LuminSys_WebPortal", DomainFieldType.String)]
        [Exportable]
        public string WebPortal
        {
            get
            {
                return this.GetCustomPropertyValue<string>("WebPortal", null);
            }

            set
            {
                this.SetCustomPropertyValue<string>("WebPortal", value);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The node is left untouched. Only the GetPhoto files are queued so they travel with the
        /// export.
        /// </summary>
        public override void AddToDiLandNode(XElement node, ICollection<ExportDataJobFileInfo> filesToCopy, bool useTinies)
        {
            // Copiamo gli eventuali file di GetPhoto
            foreach (var file in this.GetDrariNoory.GetFiles("*"))
            {
                filesToCopy.Add(new ExportDataJobFileInfo(file.FullName));
            }
        }

        public override bool ApplyWhiteBorders()
        {
            return true;
        }

        public override bool CanEnlarge()
        {
            return false;
        }

        public override bool CanReduce()
        {
            return true;
        }

        /// <summary>
        /// Runs after the base fixes and patches stored channels in place. Both code comparisons
        /// ignore case.
        /// </summary>
        public override void FixSomeParameters()
        {
            base.FixSomeParameters();

            foreach (var item in this.Channels.OfType<LuminSysOutputProfileChannel>())
            {
                // Channels holding this exact matte code have it replaced with an empty string.
                if (string.Equals(item.MatteCode, "AVT11X-AC-PE", StringComparison.OrdinalIgnoreCase))
                {
                    item.MatteCode = string.Empty;
                }

                // Every product that uses a channel with this glossy code as its default gets a
                // fixed name and size description.
                if (string.Equals(item.GlossyCode, "k-cuscinofull", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Product product in item.ProductsWhereThisIsTheDefaultOutputProfileChannel)
                    {
                        product.Name = "Cuscino Big Full";
                        product.Description = "55 x 55 cm";
                    }
                }
            }
        }

        /// <summary>
        /// The file argument is not read; channels always come from the embedded resource. The
        /// constructor calls this with null.
        /// </summary>
        public override void GenerateChannels(FileInfoEx file)
        {
            // The resource is loaded through a WPF pack URI relative to this assembly's component
            // path, so a WPF application context is needed.
            Stream productsStream = System.Windows.Application.GetResourceStream(new Uri("/ValnoRa.DiLand.Library;component/Domain/OutputProfiles/LuminSys/Products.xml", UriKind.Relative)).Stream;
            XDocument doc = XDocument.Load(productsStream);
            // Lab elements are matched on their Id attribute against the KnownLab name, ignoring
            // case. If two elements match, SingleOrDefault throws; if none match, only the two
            // fixed channels below are produced.
            var labNode = doc.Descendants("KnownLab").SingleOrDefault(
                x => x.Attribute("Id").Value.Equals(this.KnownLab.ToString(), StringComparison.OrdinalIgnoreCase));
            if (labNode != null)
            {
                foreach (XElement productNode in labNode.Descendants("Product"))
                {
                    string name = productNode.Attribute("Name").Value;
                    string glossyCode = productNode.Attribute("GlossyCode").Value;
                    string matteCode = productNode.Attribute("MatteCode").Value;
                    // Each Product needs Name, GlossyCode, MatteCode and Height, plus either Width
                    // or MaxWidth. Width takes precedence when both are present.
                    double height = double.Parse(productNode.Attribute("Height").Value);
                    double width = 0;
                    double maxWidth = 0;
                    if (productNode.Attribute("Width") != null)
                    {
                        width = double.Parse(productNode.Attribute("Width").Value);
                    }
                    else
                    {
                        maxWidth = double.Parse(productNode.Attribute("MaxWidth").Value);
                    }

                    // Only a LuminSysOutputProfileChannel returned by GenerateChannel gets its
                    // codes and sizes filled. Any other result, including null, is left alone.
                    var newProduct = this.GenerateChannel(name, session => new LuminSysOutputProfileChannel(session)) as LuminSysOutputProfileChannel;
                    if (newProduct != null)
                    {
                        newProduct.GlossyCode = glossyCode;
                        newProduct.MatteCode = matteCode;
                        newProduct.HeightInMm = height;
                        // A MaxWidth above zero makes the channel variable, and its minimum width
                        // reuses the height. For example, Height 100 with MaxWidth 300 gives a
                        // fixed 100 mm height and a width from 100 to 300 mm. Otherwise the
                        // channel is fixed at Width, which can be 0.
                        if (maxWidth > 0)
                        {
                            newProduct.IsVariable = true;
                            newProduct.MinWidthInMm = height;
                            newProduct.MaxWidthInMm = maxWidth;
                        }
                        else
                        {
                            newProduct.IsVariable = false;
                            newProduct.WidthInMm = width;
                        }
                    }
                }
            }

            #region Cartoline

            this.GenerateChannel(
                "SnapBook",
                session => new LuminSysOutputProfileChannel(session, "SnapBook", "SnapBook", 100, 100, 1000, 1000));

            #endregion

            #region Gadget

            this.GenerateChannel(
                "GetPhoto",
                session => new LuminSysOutputProfileChannel(session, "GetPhoto", string.Empty, 10, 1000, 10, 1000));

            #endregion
        }

        /// <summary>
        /// Returns the field names shown for editing, using '+' and ',' separators. Product3dCode
        /// is appended only for the two KnownLab values tested below.
        /// </summary>
        public override string GetCustomFields()
        {
            var fields = "ShopCode+LabCode,WebPortal+OrderDirectoryExtension,CreateGetPhotoProducts";
            if (this.KnownLab == LuminSysKnownLab.Unicolor || this.KnownLab == LuminSysKnownLab.FotoService)
            {
                fields += ",Product3dCode";
            }

            return fields;
        }

        /// <summary>
        /// Keeps the base export node and adds the same GetPhoto file copying as AddToDiLandNode.
        /// </summary>
        public override XElement GetExpNode(ICollection<ExportDataJobFileInfo> filesToCopy, bool useTinies)
        {
            var node = base.GetExpNode(filesToCopy, useTinies);

            // Copiamo gli eventuali file di GetPhoto
            foreach (var file in this.GetDrariNoory.GetFiles("*"))
            {
                filesToCopy.Add(new ExportDataJobFileInfo(file.FullName));
            }

            return node;
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(LuminSysOutputProfileChannel);
        }

        /// <summary>
        /// Chooses the job from the channel of the envelope's first order line. SnapBook (name
        /// compared ignoring case) gets the SnapBook job; everything else falls back to the prints
        /// job, including an envelope with no lines. Only the key is passed on, so the job holds
        /// nothing from this disposed unit of work.
        /// </summary>
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            using (var uow = new UnitOfWork())
            {
                var orderEnvelope = uow.GetObjectByKey<OrderEnvelope>(orderEnvelopeKey);
                var orderLine = orderEnvelope.OrderLinesInThisEnvelope.FirstOrDefault();
                if (orderLine != null)
                {
                    var opc = orderLine.OutputProfileChannel as LuminSysOutputProfileChannel;
                    if (opc != null && opc.Name.Equals("SnapBook", StringComparison.OrdinalIgnoreCase))
                    {
                        return new SnapBookLuminSysProcessOrderEnvelopeJob(orderEnvelopeKey);
                    }
                }
            }

            return new PrintsLuminSysProcessOrderEnvelopeJob(orderEnvelopeKey);
        }

        public override Job GetUpdateProductsJob(bool forceRegeneration)
        {
            return new UpdateGetPhotoProductsJob(this, forceRegeneration);
        }

        /// <summary>
        /// Builds a ready-to-transfer order folder for one 3D print. It validates the shop code,
        /// creates a TransferOrder, copies the model files, writes the job file and finally
        /// commits. Only the first order line is priced.
        /// </summary>
        public override void Process3dOrder(Order order, Product3d product, Product3dMaterial material, Product3dColor color, string directory, string filePath)
        {
            // One fresh envelope number is drawn and formatted through GetEnvelopeNumber. The same
            // string serves as the transfer order number, the folder name part and the envelope
            // entries.
            var envelopeNumbers = DomainHelper.GenerateEnvelopeNumbers(1);
            var envelopeNumber = this.GetEnvelopeNumber(envelopeNumbers.Dequeue());
            var outputProfile = this;

            // Zeros and surrounding spaces are stripped before the length check, and null counts
            // as empty. So null, "000" and " 0 " throw, while "012" passes. The check runs before
            // the unit of work opens, so nothing is created on failure.
            if ((outputProfile.ShopCode ?? string.Empty).Replace("0", string.Empty).Trim().Length == 0)
            {
                throw new InvalidOperationException("Shop Code is not valid!");
            }

            using (var uow = new UnitOfWork())
            {
                var settings = Settings.GetSettings(uow);

                // Created in the Creating status. The profile is reloaded by Oid inside this unit
                // of work because this instance belongs to a different session.
                var transferOrder = new TransferOrder(uow)
                                        {
                                            Status = TransferOrderStatus.Creating,
                                            TransferredDate = DateTime.MinValue,
                                            OutputProfile = uow.GetObjectByKey<OutputProfile>(this.Oid),
                                            EndUserName = order.EndUserName,
                                            Number = envelopeNumber,
                                            Price = order.Price,
                                            Products = product.Name
                                        };

                // Without a Product3dCode, a fixed default article code is used for both the
                // folder name and the job file.
                var prodId = this.Product3dCode.OrDefault("statuette3d-a15");

                // The folder name is timestamp, article code, shop code, envelope number and "00",
                // then the extension. OrderDirectoryExtension falls back to "COR" when it is not
                // set.
                string orderName = string.Format(
                    "{0}_{1}_{2}_{3}_00.{4}",
                    order.Date.ToString("yyyy_MM_dd_HH_mmss"),
                    prodId,
                    this.ShopCode,
                    envelopeNumber,
                    this.OrderDirectoryExtension.OrDefault("COR"));

                var destData = transferOrder.Directory.GetChildDirectory(orderName);
                // Clears anything already in the target folder, so files left from an earlier
                // attempt with the same name do not mix with the new ones.
                destData.SafeDeleteContent();

                // Copies only the top-level files of the source directory and overwrites any file
                // with the same name. Subfolders are not copied.
                foreach (var item in System.IO.Directory.GetFiles(directory))
                {
                    var file = destData.GetChildFile(Path.GetFileName(item));
                    File.Copy(item, file.FullName, true);
                }

                // Replaces the folder extension, so a name ending "_00.COR" gives "_00.job".
                // SetTransferOrderMode relies on this match between the job file name and the
                // folder name.
                var jobFileName = Path.ChangeExtension(orderName, ".job");

                var file2 = destData.GetChildFile(jobFileName).FullName;
                var ini = new IniReader(file2);
                // A new DateTimeFormatInfo carries invariant settings, so the date separator is
                // "/" whatever the machine culture.
                ini.Write("General", "Start", DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss", new System.Globalization.DateTimeFormatInfo()));
                ini.Write("General", "Ver", new AssemblyInformation(System.Reflection.Assembly.GetEntryAssembly()).InformationalVersion);
                ini.Write("General", "Input", "DiLandKiosk");
                ini.Write("General", "CognomeReg", order.EndUserName);
                // Phone and email keys are written only when they have a value, so the job file
                // may lack them.
                if (!string.IsNullOrEmpty(order.EndUserPhone))
                {
                    ini.Write("General", "TelReg", order.EndUserPhone);
                }

                if (!string.IsNullOrEmpty(order.EndUserEmail))
                {
                    ini.Write("General", "EmailReg", order.EndUserEmail);
                }

                // Starts as not online; SetTransferOrderMode later sets 1 or 0 according to the
                // transfer mode.
                ini.Write("General", "OnLineReg", 0);
                ini.Write("General", "NAME", order.EndUserName);
                ini.Write("General", "WEBPORTAL", outputProfile.WebPortal);
                ini.Write("General", "UserNameUtente", string.Empty);
                ini.Write("General", "Customer", outputProfile.ShopCode);
                ini.Write("General", "WEBENVELOPE", envelopeNumber);
                ini.Write("General", "Envelope", envelopeNumber);
                ini.Write("General", "LabReg", outputProfile.LabCode);
                ini.Write("General", "PagamReg", "FIDO");
                ini.Write("General", "NoteReg", Path.GetFileName(filePath));
                ini.Write("General", "Article", prodId);

                // Fixes two decimals and a dot separator so prices do not follow the machine
                // culture. For example, unit price 12.5 and total 25 are written as "12.50" and
                // "25.00".
                var nfi = new System.Globalization.NumberFormatInfo() { NumberDecimalDigits = 2, NumberDecimalSeparator = "." };
                const string Format = "{0}\t\t\t{1}\t\t{2}\t{3:N}\t{4:N}\t";
                var productDescription = StringUtils.Left(product.Name, 20);
                // First throws InvalidOperationException when the order has no lines. Only this
                // line is written into the tab-separated price entry.
                var orderLine = order.Lines.First();
                var line = string.Format(
                    nfi,
                    Format,
                    prodId,
                    productDescription,
                    orderLine.Quantity,
                    orderLine.UnitPrice,
                    orderLine.Price);

                ini.Write("General", "Prezzo001Reg", line);
                ini.Write("General", "totaleOrdineReg", order.Price.ToString("N", nfi));

                // Sposto l'ordine da In Creazione a Pronto per il trasferimento
                transferOrder.Status = settings.RequiresManualConfirmationBeforeOrderTransfer
                                           ? TransferOrderStatus.Suspended
                                           : TransferOrderStatus.Transferible;
                // The status leaves Creating only after the files and the job file are in place.
                // It becomes Suspended when settings demand manual confirmation, otherwise
                // Transferible. The size update runs after the copy, and everything is saved by a
                // single commit.
                transferOrder.UpdateSizeInMB();
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Updates the online flag in each subfolder's job file. Subfolders without a matching job
        /// file are skipped. An unsupported mode throws only once an existing job file is reached.
        /// </summary>
        public override void SetTransferOrderMode(TransferOrder order, TransferOrderMode mode)
        {
            foreach (var directory in order.Directory.GetDirectories("*"))
            {
                // The job file is looked up by the folder's own name with a ".job" extension,
                // mirroring how Process3dOrder names it.
                var jobFile = directory.GetChildFile(directory.GetNameWithChangedExtension(".job"));
                if (jobFile.Exists)
                {
                    var ini = new IniReader(jobFile.FullName);

                    switch (mode)
                    {
                        case TransferOrderMode.Internet:
                            ini.Write("General", "OnLineReg", 1);
                            break;

                        case TransferOrderMode.RemovableDevice:
                            ini.Write("General", "OnLineReg", 0);
                            break;

                        default:
                            throw new NotSupportedException();
                    }
                }
            }
        }

        /// <summary>
        /// Re-numbers an existing transfer order before it is sent again. Only the first subfolder
        /// and its first ".job" file are handled, and First throws when either is missing.
        /// </summary>
        public override void TransferOrderAgain(TransferOrder order)
        {
            var orderFolder = order.Directory.GetDirectories("*").First();
            var jobFile = orderFolder.GetFiles("*.job").First();
            var ini = new IniReader(jobFile.FullName);

            // Recupero il numero di busta
            var envelopeNumber = ini.ReadInteger("General", "Envelope", -1);
            // Stays at the -1 default when no Envelope entry can be read, in which case the order
            // and the files are left as they are.
            if (envelopeNumber >= 0)
            {
                var envelopeNumbers = DomainHelper.GenerateEnvelopeNumbers(1);
                var envelopeNumberString = this.GetEnvelopeNumber(envelopeNumbers.Dequeue());

                // Aggiorno il TransferOrder
                order.Number = envelopeNumberString;
                ini.Write("General", "Envelope", envelopeNumberString);
                ini.Write("General", "WEBENVELOPE", envelopeNumberString);

                // Aggiorno il nome dell'ordine e della cartella
                var orderName = orderFolder.Name.Replace("_" + envelopeNumber + "_", "_" + envelopeNumberString + "_");
                // The folder name is rewritten by swapping the old number framed by underscores,
                // for example "_80000123_" becomes "_80000456_". The job file section named after
                // the old folder is renamed to match.
                CommonUtils.RenameIniSection(jobFile.FullName, orderFolder.Name, orderName);

                // Aggiorno il nome del file JOB
                var newOrderFileName = orderFolder.GetChildFile(Path.ChangeExtension(orderName, ".job"));
                // The job file is moved while it still sits under the old folder path held in
                // jobFile. The folder is renamed only afterwards, so this path stays valid.
                jobFile.MoveTo(newOrderFileName.FullName, true);

                // Aggiorno il nome della cartella
                orderFolder.Rename(orderName);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds FTP to the upload profile types accepted by the base class.
        /// </summary>
        protected override void AddSupportedUploadProfileType(Action<Type> add)
        {
            base.AddSupportedUploadProfileType(add);
            add(typeof(FtpUploadProfile));
        }

        /// <summary>
        /// Shop code, lab code and web portal are each required. A shop code such as "000" passes
        /// here but is rejected by Process3dOrder.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
            if (string.IsNullOrEmpty(this.ShopCode))
            {
                add("Il codice negozio è obbligatorio.");
            }

            if (string.IsNullOrEmpty(this.LabCode))
            {
                add("Il codice laboratorio è obbligatorio.");
            }

            if (string.IsNullOrEmpty(this.WebPortal))
            {
                add("Il webportal è obbligatorio.");
            }
        }

        /// <summary>
        /// Keeps envelope numbers at a constant length when an initial number is set. For example,
        /// with 80000000 (8 digits), a 9-digit candidate is replaced by 80000000 plus a freshly
        /// generated number. A candidate of 8 digits or fewer goes to the base formatting
        /// unchanged.
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            // Ho aggiunto questo pezzo di codice perchè l'azienda ha bisogno di buste di dimensione costante.
            if (this.InitialEnvelopeNumber > 0)
            {
                if (candidateNumber.ToString().Length > this.InitialEnvelopeNumber.ToString().Length)
                {
                    var queue = DomainHelper.GenerateEnvelopeNumbers(1);
                    var result = this.InitialEnvelopeNumber + queue.Dequeue();
                    return result.ToString();
                }
            }

            return base.FormatEnvelopeNumber(candidateNumber);
        }

        /// <summary>
        /// When Name parses as a KnownLab value, ignoring case, KnownLab is updated before the base
        /// save. Enum.TryParse also accepts numeric strings, so a name such as "3" maps to that
        /// underlying value. Any other name leaves KnownLab as it is.
        /// </summary>
        protected override void OnSaving()
        {
            LuminSysKnownLab labId;
            if (Enum.TryParse(this.Name, true, out labId))
            {
                this.KnownLab = labId;
            }

            base.OnSaving();
        }

        #endregion
    }

    internal static class LuminSysHelper
    {
        #region Methods

        /// <summary>
        /// Writes multi-envelope fields for one order line into the given job file section. The
        /// group is every line of the same order whose channel has the same output profile, sorted
        /// by envelope number. For example, envelopes A, B and C with the line in B give master A,
        /// position 2, "2 di 3" and list "A;B;C".
        /// </summary>
        internal static void AddMultiOrderFields(OrderLine orderLine, IniReader ini, string section)
        {
            var env = orderLine.Order.Lines.Where(x => x.OutputProfileChannel.OutputProfile == orderLine.OutputProfileChannel.OutputProfile).OrderBy(x => x.OrderEnvelope.Number).ToList();
            if (env.Count > 0)
            {
                var env1 = env.First();
                // The position is 1-based, taken from the line's index in the sorted group.
                var position = env.IndexOf(orderLine) + 1;

                ini.Write(section, "BustaMasterReg", env1.OrderEnvelope.Number);
                ini.Write(section, "ProgressivoBustaReg", position);
                ini.Write(section, "TotaleBusteReg", env.Count);
                ini.Write(section, "Ordine", string.Format("{0} di {1}", position, env.Count));
                // One entry is listed per line, so an envelope holding two lines of the group
                // appears twice.
                ini.Write(section, "ListaBusteReg", string.Join(";", env.Select(x => x.OrderEnvelope.Number)));
            }
        }

        #endregion
    }
}
