/*
 * Imports configuration and catalogue data into the local DiLand repository and its XPO database.
 * The input can be a text or XML data file, a zip archive, or an already extracted directory.
 * OnExecute picks one of three paths: a backup restore that copies files, a gift-folder import
 * that builds gadget products and categories from Info.ini files and images, or a data import that
 * parses an XML document. The XML path dispatches the root's child elements in document order to
 * GetObjects, which finds or creates domain objects, sets their properties by reflection and
 * recurses into nested elements. State gathered during the run is kept in instance fields shared
 * by all these methods, so the root attributes are read before any element is processed:
 * registered type tokens, created objects keyed by code or id, the product library and the import
 * strategies. Objects the importing session did not touch can then be deleted by product library.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.Base.Imaging;
using System.Windows;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Auto;

using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Instance fields such as registeredTypes and createdObjects are filled during a run and never
    /// cleared, so a second run on the same instance starts with the first run's entries.
    /// </summary>
    public class ImportDataJob : Job
    {
        /// <summary>
        /// File-mode constructor that also chooses whether the source file is removed afterwards.
        /// Deletion happens only at the end of OnExecute's file branch, so an exception during the
        /// import leaves the file in place.
        /// </summary>
        public ImportDataJob(FileInfoEx sourceFile, bool deleteSourceFile, string password = null) : this(sourceFile, password)
        {
            this.deleteSourceFile = deleteSourceFile;
        }

        #region Fields

        /// <summary>
        /// Static, so one value is shared by every instance. When true,
        /// DeleteObjectsByProductLibrary deletes every untouched object whatever its library, and
        /// ImportPresentationCategory first deletes all descendants of its target category.
        /// </summary>
        public static bool ReplaceConfiguration;

        /// <summary>
        /// Zip password, tried before an attempt with no password. When it is null, both attempts
        /// are identical.
        /// </summary>
        private readonly string password;
        /// <summary>
        /// Exactly one of sourceDirectory and sourceFile is set, depending on the constructor.
        /// OnExecute tests sourceFile and otherwise uses sourceDirectory.
        /// </summary>
        private readonly DirectoryInfoEx sourceDirectory;
        private readonly FileInfoEx sourceFile;

        /// <summary>
        /// Maps element names declared in a Dictionary element to type names, and GetElementType
        /// consults it before its naming conventions. Entries are never removed, and the first
        /// registration of a name wins.
        /// </summary>
        private readonly Dictionary<string, string> registeredTypes = new Dictionary<string, string>();

        /// <summary>
        /// Set from the root attribute AlwaysOverwriteSensibleProperties. While true, every
        /// attribute is also written to existing objects. When false, existing objects keep the
        /// values of properties marked Exportable with Overwrite off.
        /// </summary>
        private bool alwaysOverwriteSensibleProperties = true;
        /// <summary>
        /// Imported objects keyed by Sys_Code, or by Sys_Oid when there is no code, plus entries
        /// keyed by GlobalUniqueId from ImportReferences. Attributes of DomainObject-typed
        /// properties are resolved through this map, so a referenced object must appear earlier in
        /// the document than the element referencing it.
        /// </summary>
        private Dictionary<string, DomainObject> createdObjects = new Dictionary<string, DomainObject>();
        /// <summary>
        /// Strategy for any element named Prices, applied through GetNodeCollectionImportStrategy
        /// and overridable by the root attribute PricesImportStrategy. While it is Replace, the
        /// Visible property is always written.
        /// </summary>
        private CollectionImportStrategy pricesImportStrategy = CollectionImportStrategy.Replace;
        /// <summary>
        /// Fallback per-object strategy for collections that have no EachObjectImportStrategy
        /// attribute. It is set from the root attribute DefaultObjectImportStrategy.
        /// </summary>
        private ObjectImportStrategy defaultObjectImportStrategy;

        private bool deleteSourceFile;
        /// <summary>
        /// Library tag from the root attribute ProductLibrary. It is stamped on every imported
        /// object and decides matches and deletions. When it is empty, library-based deletion is
        /// off unless ReplaceConfiguration is set.
        /// </summary>
        private string productLibrary = string.Empty;
        /// <summary>
        /// When true, ImportDataFile runs RegenerateProductCategoriesJob for the default and
        /// museum-mode category trees after committing.
        /// </summary>
        private bool regenerateProductCategories;
        #endregion

        #region Constructors

        /// <summary>
        /// File mode: the file may be a .txt or .xml data document or a zip archive. The password
        /// is used only for the archive.
        /// </summary>
        public ImportDataJob(FileInfoEx sourceFile, string password = null)
        {
            this.sourceFile = sourceFile;
            this.password = password;
        }

        /// <summary>
        /// Directory mode: the directory is imported in place, with no extraction and no deletion
        /// afterwards.
        /// </summary>
        public ImportDataJob(DirectoryInfoEx sourceDirectory)
        {
            this.sourceDirectory = sourceDirectory;
        }

        #endregion

        #region Properties

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Code of a RemoteConfiguration element whose ProductPresentationCategory and
        /// DigitalSignageSequence children replace the document's default ones. When empty, the
        /// defaults are used.
        /// </summary>
        public string RemoteConfigurationCode { get; set; }

        /// <summary>
        /// True when the library starts with SELVALOR (case-sensitive) or equals DILAND exactly; a
        /// null library is treated as empty. ImportDataFile skips SelvaLorConfigurations when this
        /// is true.
        /// </summary>
        bool IsSelvaLorOrDiLand
        {
            get
            {                
                return StringUtils.OrDefault(productLibrary,"").StartsWith("SELVALOR") || productLibrary == "DILAND";
            }
        }

        #endregion

        #region Methods

        protected override ApartmentState GetThreadApartmentState()
        {
            return ApartmentState.MTA;
        }

        /// <summary>
        /// Dispatches by kind of input. A .txt or .xml file is loaded as XML directly. Any other
        /// file is unzipped into a temporary directory that is discarded with its TemporaryContext.
        /// The extracted or given directory is then imported as a backup if
        /// Default\Database.db.restore exists, as a gift tree if its name marks it as AutoGifts,
        /// and as a data directory otherwise.
        /// </summary>
        protected override void OnExecute()
        {
            if (sourceFile != null)
            {
                if (sourceFile.Extension.Equals(".txt", StringComparison.OrdinalIgnoreCase))
                {
                    ImportDataFile(sourceFile);
                }
                else if (sourceFile.Extension.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    ImportDataFile(sourceFile);
                }
                else
                {
                    using (var tmpCtx = new TemporaryContext())
                    {
                        DirectoryInfoEx tmpDir = tmpCtx.GetDirectory();

                        // The supplied password is tried first, then no password. The first
                        // attempt that does not throw ends the loop, and exceptions from failed
                        // attempts are discarded.
                        string[] passwords = { password, null };

                        var r = false;

                        foreach (string pwd in passwords)
                        {
                            try
                            {
                                ZipUtils.UnZip(sourceFile.FullName, tmpDir.FullName, pwd);
                                r = true;
                                break;
                            }
                            catch { }
                        }

                        // Both attempts failed, so the archive is unzipped once more with the
                        // supplied password. Any failure this time reaches the caller instead of
                        // being swallowed.
                        if (!r)
                            ZipUtils.UnZip(sourceFile.FullName, tmpDir.FullName, password);

                        // The restore marker is checked first, so a backup archive whose name
                        // contains AUTOGIFTS is still restored as a backup. The archive-name test
                        // is case-insensitive through ToUpperInvariant, while the directory-mode
                        // test below needs the name to equal AutoGifts exactly.
                        if (tmpDir.GetChildFile(@"Default\Database.db.restore").Exists)
                        {
                            ImportBackup(tmpDir);
                        }
                        else if (sourceFile.Name.ToUpperInvariant().Contains("AUTOGIFTS"))
                        {
                            ImportGifts(tmpDir);
                        }
                        else
                        {
                            ImportDataDirectory(tmpDir);
                        }
                    }
                }

                // Reached only when the import did not throw. SafeDelete targets the original
                // archive or data file, not the temporary extraction.
                if (deleteSourceFile)
                    sourceFile.SafeDelete();
            }
            else
            {
                if (sourceDirectory.GetChildFile(@"Default\Database.db.restore").Exists)
                {
                    ImportBackup(sourceDirectory);
                }
                else if (sourceDirectory.Name.Equals("AutoGifts"))
                {
                    ImportGifts(sourceDirectory);
                }
                else
                {
                    ImportDataDirectory(sourceDirectory);
                }
            }
        }

        /// <summary>
        /// Deletes objects that the current import did not create or modify. With
        /// ReplaceConfiguration, each such object is deleted; a category is not deleted itself, but
        /// its descendants are handled recursively. Otherwise nothing happens unless a product
        /// library is set. In that case only objects whose ProductLibrary equals it, ignoring case,
        /// are affected, and a category is deleted after the recursion only if it has no children
        /// left. Deletions are collected and applied after the loop. The argument is copied to a
        /// list first, so callers can pass live XPO collections.
        /// </summary>
        private void DeleteObjectsByProductLibrary(ICollection objects1)
        {
            var objects = objects1.Cast<DomainObject>().ToList();

            if (ReplaceConfiguration)
            {
                var objectsToDelete = new List<DomainObject>();
                foreach (var obj in objects)
                {
                    if (!obj.IsCreatedOrModifiedInImportingSession)
                    {
                        var cat = obj as PresentationCategory;
                        if (cat != null)
                        {
                            DeleteObjectsByProductLibrary(cat
                                                              .GetAllChildrenByType<DomainObject>(false).ToList());

                            
                        }
                        else
                        {
                            objectsToDelete.Add(obj);
                        }
                    }
                }
                objectsToDelete.ForEach(x => x.Delete());
            }
            else
            {
                if (!string.IsNullOrEmpty(productLibrary))
                {
                    var objectsToDelete = new List<DomainObject>();
                    foreach (var obj in objects)
                    {
                        if (!obj.IsCreatedOrModifiedInImportingSession)
                        {
                            bool sameLibrary = string.Equals(obj.ProductLibrary, productLibrary, StringComparison.OrdinalIgnoreCase);
                            // When importing any SELVALOR-prefixed library, objects tagged with
                            // plain SELVALOR count as the same library. Example: productLibrary
                            // SELVALOR_X and obj.ProductLibrary selvalor make sameLibrary true.
                            if (productLibrary.StartsWith("SELVALOR") && StringUtils.OrDefault(obj.ProductLibrary, "").Equals("SELVALOR", StringComparison.OrdinalIgnoreCase))
                            {
                                sameLibrary = true;
                            }
                            
                            if (sameLibrary)
                            {
                                var cat = obj as PresentationCategory;
                                if (cat != null)
                                {
                                    DeleteObjectsByProductLibrary(cat
                                                                             .GetAllChildrenByType<DomainObject>(false).ToList());
                                    if (cat.Children.Count == 0)
                                    {
                                        cat.Delete();
                                    }
                                }
                                else
                                {
                                    objectsToDelete.Add(obj);
                                }
                            }
                        }
                    }
                    objectsToDelete.ForEach(x => x.Delete());
                }
            }
        }

        /// <summary>
        /// Runs one named post-import command in its own UnitOfWork, after the main import has
        /// committed. Only UpdateIxvonoProducts is recognised. Any other text does nothing,
        /// including a name with surrounding spaces left by the comma split.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            switch (command)
            {                
                case "UpdateIxvonoProducts":
                    using (var uow = new UnitOfWork())
                    {
                        Settings.GetSettings(uow);
                        // Takes the first Ixvono output profile, if any, and regenerates its
                        // channels. It then regenerates each channel's default product before
                        // committing.
                        var outputProfile = DomainHelper.GetOutputProfiles(uow).Cast<OutputProfile>().OfType<IxvonoOutputProfile>().FirstOrDefault();
                        if (outputProfile != null)
                        {
                            outputProfile.GenerateChannels(null);
                            foreach (var channel in outputProfile.Channels)
                            {
                                channel.GenerateDefaultProduct(true);
                            }
                        }

                        uow.CommitChanges();
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks for an existing object matching an imported element, trying in order: a session
        /// lookup by id, a SelvaLor account and configuration match, and a scan of the collection
        /// being imported into. The session query runs InTransaction, so objects created earlier in
        /// this unit of work are found too. It matches the id against either GlobalUniqueId or
        /// ExportedObjectUniqueId. A null result makes GetObjects create a new object.
        /// </summary>
        private DomainObject FindObject(Session session, ICollection objectsInCollection, XElement node, Type type,
                                        Guid uniqueId, string sysCode)
        {
            DomainObject r =
                session.FindObject(
                    PersistentCriteriaEvaluationBehavior.InTransaction,
                    type,
                    new GroupOperator(GroupOperatorType.Or,new BinaryOperator("GlobalUniqueId", uniqueId),
                                      new BinaryOperator("ExportedObjectUniqueId", uniqueId))) as DomainObject;

            // A session hit must have exactly the requested type. For the SELVALOR and DILAND
            // libraries the id alone is enough. For any other library the element must also pass
            // IsSameObjectComparedToNode.
            if (r != null && r.GetType() == type && productLibrary == "SELVALOR")
            {
                return r;
            }
            if (r != null && r.GetType() == type && productLibrary == "DILAND")
            {
                return r;
            }
            if (r != null && r.GetType() == type && r.IsSameObjectComparedToNode(node))
            {
                return r;
            }

            // Under the exact SELVALOR library, a category that had no id hit is never looked up
            // in the collection, so it is created anew.
            if (type == typeof(PresentationCategory) && productLibrary == "SELVALOR")
            {
                return null;
            }

            // For SELVALOR-prefixed libraries, an output profile in the collection matches when
            // its AccountCode and ConfigurationCode equal the element's SelvaLorAccountCode and
            // SelvaLorConfigurationCode attributes, ignoring case. Missing attributes compare as
            // empty strings.
            if (productLibrary.StartsWith("SELVALOR"))
            {
                foreach (var obj in objectsInCollection.OfType<SelvaLorOutputProfile>())
                {
                    if (string.Equals(obj.AccountCode, node.GetAttributeValueOrDefault("SelvaLorAccountCode", string.Empty), StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(obj.ConfigurationCode, node.GetAttributeValueOrDefault("SelvaLorConfigurationCode", string.Empty), StringComparison.OrdinalIgnoreCase))
                    {
                        return obj;
                    }
                }                
            }

            // When the element has a Sys_Code, only SysCode and ProductLibrary are compared, both
            // case-sensitively and with no type check, and the other tests are skipped for every
            // item. Without a code, an item must have the exact type and match the element. A
            // category additionally has its PresentationItem children searched.
            foreach (DomainObject loopVar in objectsInCollection)
            {
                if (!string.IsNullOrEmpty(sysCode))
                {
                    if (!string.Equals(loopVar.SysCode, sysCode) || !string.Equals(loopVar.ProductLibrary, productLibrary))
                        continue;
                    
                    return loopVar;
                }

                if (loopVar.GetType() == type && loopVar.IsSameObjectComparedToNode(node))
                {
                    return loopVar;
                }

                var c = loopVar as PresentationCategory;
                if (c != null)
                {
                    var children = c.GetAllChildrenByType<PresentationItem>(false);
                    foreach (var child in children)
                    {
                        if (child.GetType() == type && child.IsSameObjectComparedToNode(node))
                        {
                            return child;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Parses an enum attribute by exact member name. Enum.Parse is case-sensitive and throws
        /// on unknown text. A missing attribute yields the default, and callers cast the boxed
        /// result.
        /// </summary>
        private object GetAttribute(XAttribute attr, Type enumType, object defaultValue)
        {
            if (attr != null)
            {
                return Enum.Parse(enumType, attr.Value);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts attribute text with the type's TypeConverter in the invariant culture, so
        /// decimals are written with a dot. A missing attribute yields the default.
        /// </summary>
        private T GetAttribute<T>(XAttribute attr, T defaultValue)
        {
            if (attr != null)
            {
                var converter = TypeDescriptor.GetConverter(typeof (T));
                return (T) converter.ConvertFromInvariantString(attr.Value);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reads an Info.ini value through the inherited directory chain and converts commas to
        /// dots before parsing, so 2,5 and 2.5 both give 2.5. An empty or missing value gives the
        /// default. Text that is still not a number throws from XmlConvert.
        /// </summary>
        private double GetDoubleValue(string name, DirectoryInfoEx d, double defaultValue)
        {
            string sv = GetIniValue(name, d, string.Empty);
            if (sv.IsNullOrEmpty())
                return defaultValue;
            else
                return XmlConvert.ToDouble(sv.Replace(",", "."));
        }

        /// <summary>
        /// Resolves the CLR type of an element. The Sys_Type attribute wins; otherwise the element
        /// name is looked up in registeredTypes and then mapped by suffix. Example: FooProduct
        /// becomes ValnoRa.DiLand.Library.Domain.Products.FooProduct, and FooOutputProfile becomes
        /// ValnoRa.DiLand.Library.Domain.OutputProfiles.Foo.FooOutputProfile. The result is null if
        /// the name does not resolve or is not a DomainObject.
        /// </summary>
        private Type GetElementType(XElement element)
        {
            string typeName = GetAttribute(element.Attribute("Sys_Type"), string.Empty);

            if (String.IsNullOrEmpty(typeName))
            {
                string tokenOrElementName = element.Name.ToString();

                string value;
                if (registeredTypes.TryGetValue(tokenOrElementName, out value))
                {
                    typeName = value;
                }
                else if (tokenOrElementName.EndsWith("Product"))
                {
                    typeName = "ValnoRa.DiLand.Library.Domain.Products." + tokenOrElementName;
                }
                else if (tokenOrElementName.EndsWith("OutputProfile"))
                {
                    typeName = string.Format(
                        "ValnoRa.DiLand.Library.Domain.OutputProfiles.{0}.{1}",
                        tokenOrElementName.Replace("OutputProfile", string.Empty), tokenOrElementName);
                }
                else if (tokenOrElementName.EndsWith("OutputProfileChannel"))
                {
                    // Reached for names ending in OutputProfileChannel, which the OutputProfile
                    // test above cannot match because they end in Channel. Example:
                    // FooOutputProfileChannel maps into the OutputProfiles.Foo namespace.
                    typeName = string.Format(
                        "ValnoRa.DiLand.Library.Domain.OutputProfiles.{0}.{1}",
                        tokenOrElementName.Replace("OutputProfileChannel", string.Empty), tokenOrElementName);
                }
                else
                {
                    typeName = "ValnoRa.DiLand.Library.Domain." + tokenOrElementName;
                }
            }

            // Type.GetType with a name that has no assembly part searches only the calling
            // assembly and the core library. Types elsewhere need an assembly-qualified Sys_Type
            // or dictionary value.
            Type type = Type.GetType(typeName);
            if (type == null || !typeof(DomainObject).IsAssignableFrom(type))
                return null;

            return type;
        }

        /// <summary>
        /// Looks up a key in the Data section of Info.ini in this directory, then in each parent in
        /// turn, so a setting in an upper folder applies to every folder below it. An empty value
        /// counts as missing and the search continues upward. The search stops at the drive root,
        /// without reading the root's own Info.ini, and returns the default.
        /// </summary>
        private string GetIniValue(string name, DirectoryInfoEx d, string defaultValue)
        {
            if (string.Equals(d.Root, d.FullName, StringComparison.OrdinalIgnoreCase))
                return defaultValue;

            FileInfoEx file = d.GetChildFile("Info.ini");
            
            if (file.Exists)
            {
                var reader = new IniReader(file.FullName);
                string value = reader.ReadString("Data", name, string.Empty);       
                if (value.HasContent())
                    return value;
            }

            return GetIniValue(name, d.Parent, defaultValue);
        }

        /// <summary>
        /// Lets some element names override the strategy in effect. Prices always uses
        /// pricesImportStrategy; every other name keeps the strategy passed in.
        /// </summary>
        private CollectionImportStrategy GetNodeCollectionImportStrategy(XElement node,
                                                                         CollectionImportStrategy nodeImportStrategy)
        {
            string tokenOrElementName = node.Name.ToString();

            switch (tokenOrElementName)
            {
                case ("Prices"):
                    return pricesImportStrategy;
                default:
                    return nodeImportStrategy;
            }
        }

        /// <summary>
        /// Imports each child element of node as a domain object matched against
        /// objectsInCollection, and returns the objects the caller should add to its collection.
        /// The node's ImportStrategy attribute overrides the given default.
        /// EachObjectImportStrategy, or a child's Sys_ImportStrategy, sets per-object behaviour.
        /// Nested elements named after properties recurse: a PresentationCategory property goes
        /// through ImportPresentationCategory, a collection property gets the returned objects, and
        /// a single reference gets the first one. New objects are created in the session, so they
        /// are saved on commit even when not returned.
        /// </summary>
        private IEnumerable<DomainObject> GetObjects(Session session, ICollection objectsInCollection, XElement node, CollectionImportStrategy defaultImportStrategy, bool forceAddAtEnd = false)
        {
            var objects = new List<DomainObject>();
            // Copied so the Replace branch can swap in an empty list without affecting the
            // caller's collection.
            objectsInCollection = new ArrayList(objectsInCollection);
            var importStrategy =
                (CollectionImportStrategy)
                GetAttribute(node.Attribute("ImportStrategy"), typeof (CollectionImportStrategy), defaultImportStrategy);

            var nodeImportStrategy = GetNodeCollectionImportStrategy(node, importStrategy);
            var eachObjectImportStrategy =
                (ObjectImportStrategy)
                GetAttribute(node.Attribute("EachObjectImportStrategy"), typeof (ObjectImportStrategy),
                             defaultObjectImportStrategy);

            // Initialize only fills an empty collection. When items already exist, matches are
            // still stamped with the import flags, but no attributes are applied and nothing is
            // created or returned.
            bool createObjects = nodeImportStrategy != CollectionImportStrategy.Initialize || objectsInCollection.Count == 0;

            // Replace deletes every existing item and empties the search list, so the collection
            // scan cannot match any of them.
            if (nodeImportStrategy == CollectionImportStrategy.Replace)
            {
                foreach (DomainObject obj in objectsInCollection)
                {
                    obj.Delete();
                }
                objectsInCollection = new ArrayList();
            }

            foreach (XElement child in node.Elements())
            {
                bool addToOutputList = true;
                string sysCode = GetAttribute(child.Attribute("Sys_Code"), string.Empty);
                string uniqueId = GetAttribute(child.Attribute("Sys_Oid"), string.Empty);
                // A missing Sys_Oid gets a fresh GUID, which matches no existing object by id. A
                // present value must be GUID text, or new Guid throws.
                if (string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = Guid.NewGuid().ToString();
                }
                Type type = GetElementType(child);
                var objImportStrategy =
                    (ObjectImportStrategy)
                    GetAttribute(child.Attribute("Sys_ImportStrategy"), typeof (ObjectImportStrategy),
                                 eachObjectImportStrategy);
                var id = new Guid(uniqueId);

                DomainObject obj = null;

                // With Add no lookup happens: UpdateOnly children are skipped, Delete children do
                // nothing, and every other child is created new.
                bool canFind = nodeImportStrategy != CollectionImportStrategy.Add;

                if (canFind)
                {
                    obj = FindObject(session, objectsInCollection, child, type, id, sysCode);
                }

                // UpdateOnly never creates objects. Delete removes a match and never reaches the
                // output list.
                if (objImportStrategy == ObjectImportStrategy.UpdateOnly && obj == null)
                {
                    continue;
                }
                if (objImportStrategy == ObjectImportStrategy.Delete)
                {
                    if (obj != null)
                        obj.Delete();
                    continue;
                }

                // Objects created by users are updated but not returned, unless forceAddAtEnd is
                // set. ImportPresentationCategory sets it so its root always comes back.
                if (obj != null && obj.IsManuallyCreated)
                {
                    addToOutputList = false;
                }

                if (forceAddAtEnd)
                    addToOutputList = true;


                if (obj == null)
                {
                    if (createObjects)
                    {
                        // Creation needs a constructor that takes the session. A child whose type
                        // could not be resolved fails here when it has to be created.
                        obj = (DomainObject) Activator.CreateInstance(type, session);

                        //quando gli oggetti vengono creati a partire da file importati, non devono risultare gli user che li hanno creati
                        obj.IsManuallyCreated = false;
                    }
                }

                if (obj != null)
                {
                    // Stamping IsCreatedOrModifiedInImportingSession is what keeps the object out
                    // of DeleteObjectsByProductLibrary later in this run. Every match is stamped,
                    // even when createObjects is false.
                    obj.IsImporting = true;
                    obj.ExportedObjectUniqueId = id;
                    obj.IsCreatedOrModifiedInImportingSession = true;
                    obj.ProductLibrary = productLibrary;

                    obj.SysCode = sysCode;

                    // The first object stored under a key is kept, so later elements with the same
                    // code or id do not change what references resolve to. Example: two elements
                    // with Sys_Code A both leave the map pointing at the first.
                    string createdObjKey = !string.IsNullOrEmpty(sysCode) ? sysCode : uniqueId;

                    if (!createdObjects.ContainsKey(createdObjKey))
                        createdObjects.Add(createdObjKey, obj);

                    if (createObjects)
                    {
                        foreach (XAttribute attribute in child.Attributes())
                        {
                            // InsertOnly: attributes are applied only to newly created objects. An
                            // existing match keeps its values but still goes through the nested
                            // elements and the output list.
                            if (objImportStrategy == ObjectImportStrategy.InsertOnly && !session.IsNewObject(obj))
                                continue;

                            string attributeName = attribute.Name.ToString();
                            // Sys_ attributes are import metadata. The price and auto-channel ones
                            // are read by TryImportProductSpecialAttributes instead.
                            if (attributeName.StartsWith("Sys_"))
                                continue;

                            PropertyInfo prop = type.GetProperty(attributeName);
                            if (prop == null || !prop.CanRead || !prop.CanWrite)
                                continue;
                            
                            var expAttr = prop.GetCustomAttributes(typeof(ExportableAttribute), true).SingleOrDefault() as ExportableAttribute;
                            
                            // The write is skipped only when all of these hold: the object already
                            // exists, alwaysOverwriteSensibleProperties is false, and the property
                            // has an Exportable attribute with Overwrite off.
                            bool overwrite = obj.Session.IsNewObject(obj);
                            overwrite |= alwaysOverwriteSensibleProperties;
                            overwrite |= expAttr == null;
                            overwrite |= expAttr != null && expAttr.Overwrite;
                            
                            if (string.Equals(prop.Name, "Visible",StringComparison.OrdinalIgnoreCase) && pricesImportStrategy == CollectionImportStrategy.Replace)
                            {
                                overwrite = true;
                            }

                            if (overwrite)
                            {
                                // Reference properties are resolved through createdObjects using
                                // the attribute text, and an unknown key leaves the property
                                // unchanged. IsSubclassOf excludes a property typed exactly
                                // DomainObject, which goes to the converter branch instead.
                                if (prop.PropertyType.IsSubclassOf(typeof(DomainObject)))
                                { 
                                     if (createdObjects.ContainsKey(attribute.Value))
                                     {
                                         var dataObj = createdObjects[attribute.Value];
                                         prop.SetValue(obj, dataObj, null);
                                     }                                    
                                }
                                else
                                { 
                                    // Other values go through the property type's TypeConverter in
                                    // the invariant culture. Text the converter rejects throws and
                                    // aborts the whole import.
                                    var converter = TypeDescriptor.GetConverter(prop.PropertyType);
                                    object value = converter.ConvertFromInvariantString(attribute.Value);

                                    prop.SetValue(obj, value, null);
                                }
                            }
                        }

                        // DILAND only: hidden orderable objects are made invisible. This runs
                        // after the attributes, so it overrides an imported Visible value.
                        if (string.Equals(productLibrary, "DILAND", StringComparison.OrdinalIgnoreCase))
                        {
                            var ord = obj as OrderableObject;
                            if (ord != null && ord.OrderableObjectVisibility == OrderableObjectVisibility.Hidden)
                            {
                                ord.Visible = false;
                            }
                        }


                        // Applied again after the attribute loop, so a ProductLibrary attribute on
                        // the element cannot replace a non-empty library set on the root.
                        if (!string.IsNullOrEmpty(productLibrary))
                        {
                            obj.ProductLibrary = productLibrary;
                        }

                        TryImportProductSpecialAttributes(obj, child);

                        // Child elements named after a readable property are imported into that
                        // property. Every child element, matched or not, is also passed to
                        // TryToImportNode.
                        foreach (XElement grandChild in child.Elements())
                        {
                            PropertyInfo childProp = type.GetProperty(grandChild.Name.ToString());

                            if (childProp != null && childProp.CanRead)
                            {
                                var propertyValue = childProp.GetValue(obj, null);

                                // A missing category is created and assigned before importing into
                                // it. The nested import uses this node's resolved strategy.
                                if (childProp.PropertyType == typeof (PresentationCategory))
                                {
                                    var category = propertyValue as PresentationCategory;
                                    if (category == null)
                                    {
                                        category = new PresentationCategory(session);
                                        childProp.SetValue(obj, category, null);
                                    }
                                    ImportPresentationCategory(session, grandChild, category, nodeImportStrategy);
                                }
                                else
                                {
                                    // Collection property: returned objects are added. Then
                                    // untouched same-library items are removed, unless the
                                    // element's own ImportStrategy, with defaultImportStrategy as
                                    // fallback, is Initialize.
                                    var col = propertyValue as XPBaseCollection;
                                    if (col != null)
                                    {
                                        foreach (DomainObject childObj in
                                            GetObjects(session, col, grandChild, nodeImportStrategy, false))
                                        {
                                            col.BaseAdd(childObj);
                                        }

                                        var xxx = (CollectionImportStrategy)
                                            GetAttribute(grandChild.Attribute("ImportStrategy"), typeof (CollectionImportStrategy),
                                                 defaultImportStrategy);

                                        if (xxx != CollectionImportStrategy.Initialize)
                                            DeleteObjectsByProductLibrary(col);
                                    }
                                    else
                                    {
                                        // Single reference: with Add no lookup happens, so the
                                        // property receives a newly created object. It receives
                                        // null when the element has no child or its child was
                                        // skipped.
                                        var dummyList = new ArrayList();
                                        if (propertyValue != null)
                                            dummyList.Add(propertyValue);
                                        DomainObject childObj =
                                            GetObjects(session, dummyList, grandChild, CollectionImportStrategy.Add, false).
                                                FirstOrDefault();

                                        childProp.SetValue(obj, childObj, null);
                                    }
                                }
                            }

                            obj.TryToImportNode(grandChild);
                        }

                        // Each imported ProductVisibility is also added to the default price
                        // list's Visibilities.
                        var visibility = obj as ProductVisibility;
                        if (visibility != null)
                        {
                            var sett = Settings.GetSettings(session);

                            sett.DefaultPriceList.Visibilities.Add(visibility);
                        }

                        if (addToOutputList)
                        {
                            objects.Add(obj);
                        }
                    }
                }
            }

            // Purge deletes existing items the import did not return, except those created by
            // users. Those are never returned by a match, so the IsManuallyCreated test is what
            // keeps them.
            if (nodeImportStrategy == CollectionImportStrategy.Purge)
            {
                foreach (DomainObject obj in objectsInCollection)
                {
                    if (!obj.IsManuallyCreated)
                    {

                        if (!objects.Contains(obj))
                        {
                            obj.Delete();
                        }
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Imports the channels of the Settings' AutoOutputProfile. Matched or created channels are
        /// added to its Channels, then untouched same-library channels are deleted. Every returned
        /// object is cast to AutoOutputProfileChannel, so any other element type throws here.
        /// </summary>
        private void ImportAutoOutputProfileChannels(Session session, XElement node, CollectionImportStrategy importStrategy)
        {
            OutputProfile c = Settings.GetSettings(session).AutoOutputProfile;

            var channels = c.Channels;

            var importedChannels = GetObjects(session, channels, node, importStrategy);

            foreach (AutoOutputProfileChannel obj in importedChannels)
            {
                c.Channels.Add(obj);
            }

            DeleteObjectsByProductLibrary(channels);
        }

        /// <summary>
        /// Restores a backup by plain file copying, with no XML parsing. Each subdirectory and file
        /// of Default goes into the repository directory, with files overwriting existing ones.
        /// Each file of AllUsersData goes into Data\AllUsersData under the application's base
        /// directory. In that second step, per-file copy failures are logged and skipped; failures
        /// in the first step propagate.
        /// </summary>
        private void ImportBackup(DirectoryInfoEx tmpDir)
        {
            DirectoryInfoEx defaultDirInTmp = tmpDir.GetChildDirectory("Default");

            var dirs = defaultDirInTmp.GetDirectories("*");
            foreach (DirectoryInfoEx dir in dirs)
            {
                dir.CopyTo(DiLandRepository.Current.Directory.GetChildDirectory(dir.Name).FullName);
            }
            var files = defaultDirInTmp.GetFiles("*");
            foreach (FileInfoEx file in files)
            {
                file.CopyTo(DiLandRepository.Current.Directory.GetChildFile(file.Name).FullName, true);
            }
            {
                // all users data directory
                string allUsersDataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AllUsersData");
                {
                    DirectoryInfoEx dir = tmpDir.GetChildDirectory("AllUsersData");
                    foreach (string file in Directory.GetFiles(dir.FullName))
                    {
                        try
                        {
                            File.Copy(file, Path.Combine(allUsersDataDir, Path.GetFileName(file)), true);
                        }
                        catch (Exception ex)
                        {
                            this.Logger.Error(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each subdirectory into the repository first, so files the data refers to are in
        /// place. It then imports Data.txt and finally renames the repository's .importing files.
        /// </summary>
        private void ImportDataDirectory(DirectoryInfoEx directory)
        {
            foreach (DirectoryInfoEx dir in directory.GetDirectories("*"))
            {
                dir.CopyTo(DiLandRepository.Current.Directory.GetChildDirectory(dir.Name).FullName);
            }

            {
                FileInfoEx dataFile = directory.GetChildFile("Data.txt");
                ImportDataFile(dataFile);
                ImportImportingFiles();
            }
        }

        /// <summary>
        /// Imports one XML document. Root attributes set the shared state first. Then, inside one
        /// UnitOfWork, each top-level element is dispatched by name in document order: a Dictionary
        /// must come before elements using its tokens, and referenced objects before those
        /// referencing them. Unknown names are ignored. After the first commit, the index print
        /// product is wired up and priced, commands run and categories may be regenerated. A second
        /// UnitOfWork then merges special presentation categories.
        /// </summary>
        private void ImportDataFile(FileInfoEx dataFile)
        {
            XDocument doc = XDocument.Load(dataFile.FullName);
            XElement root = doc.Root;

            InitializeDictionaries();

            pricesImportStrategy =
                (CollectionImportStrategy)
                GetAttribute(root.Attribute("PricesImportStrategy"), typeof (CollectionImportStrategy), pricesImportStrategy);

            defaultObjectImportStrategy =
                (ObjectImportStrategy)
                GetAttribute(root.Attribute("DefaultObjectImportStrategy"), typeof (ObjectImportStrategy), defaultObjectImportStrategy);

            productLibrary = GetAttribute(doc.Root.Attribute("ProductLibrary"), string.Empty);
            // A non-empty library resets product libraries before anything is imported.
            if (!string.IsNullOrEmpty(productLibrary))
            {
                DomainHelper.ResetProductProductLibraries();
            }
            alwaysOverwriteSensibleProperties = GetAttribute(doc.Root.Attribute("AlwaysOverwriteSensibleProperties"), true);
            regenerateProductCategories = GetAttribute(doc.Root.Attribute("RegenerateProductCategories"), false);
            string patchId = GetAttribute(doc.Root.Attribute("PatchId"), string.Empty);
            // The default of -1 means no VAT rate was given. Only values of zero or more replace
            // settings.VatRate.
            decimal defaultVatRate = GetAttribute(doc.Root.Attribute("DefaultVatRate"), new decimal(-1));
            string commands = GetAttribute(doc.Root.Attribute("Commands"), string.Empty);
            var overwriteDefaultProductPresentationCategoryTemplate = GetAttribute(doc.Root.Attribute("OverwriteDefaultProductPresentationCategoryTemplate"), false);

            using (var uow = new UnitOfWork())
            {
                Settings settings = Settings.GetSettings(uow);

                if (defaultVatRate >= new decimal(0))
                    settings.VatRate = defaultVatRate;

                // Each patch id is applied once. Applied ids are kept in one string, each followed
                // by *. Example: with AppliedPatches P1*P2*, PatchId P2 finds P2* and returns
                // before importing or committing anything, including the second UnitOfWork below.
                // PatchId P3 instead appends to give P1*P2*P3*.
                if (patchId.HasContent())
                {
                    string ap = patchId + "*";
                    if (settings.AppliedPatches.OrDefault("").Contains(ap))
                        return;
                    else
                        settings.AppliedPatches = settings.AppliedPatches.OrDefault("") + ap;
                }

                XElement remoteClaimPcat = null;
                XElement remoteClaimDsseq = null;
                // The first RemoteConfiguration anywhere in the document whose Code equals
                // RemoteConfigurationCode, ignoring case, supplies the replacement elements. If
                // several of its children share a name, the last one wins.
                if (RemoteConfigurationCode.HasContent())
                {
                    var cfgs = doc.Root.Descendants("RemoteConfiguration")
                                  .FirstOrDefault(
                                      x =>
                                      x.Attribute("Code").Value.Equals(RemoteConfigurationCode,
                                                                       StringComparison.OrdinalIgnoreCase));


                    if (cfgs != null)
                    {
                        foreach (XElement cfg in cfgs.Elements())
                        {
                            if (cfg.Name == "ProductPresentationCategory")
                            {
                                remoteClaimPcat = cfg;
                            }
                            else if (cfg.Name == "DigitalSignageSequence")
                            {
                                remoteClaimDsseq = cfg;
                            }
                        }
                    }
                }
                                                                    

                // Each branch fixes the target type and default strategy. An ImportStrategy
                // attribute on the element can still override the strategy inside GetObjects.
                foreach (XElement element in doc.Root.Elements())
                {
                    if (element.Name == "Dictionary")
                    {
                        ImportDictionary(element);
                    }
                    else if (element.Name == "DatabaseSettings")
                    {
                        // DatabaseSettings are read straight into this unit of work's Settings
                        // object.
                        settings.ReadFromXElement(element);
                    }
                    else if (element.Name == "Patches")
                    {
                        // Patches use a separate UnitOfWork that commits on its own, before this
                        // one does.
                        ImportPatches(element);
                    }
                    else if (element.Name == "Translations")
                    {
                        ImportTranslations(uow, element);
                    }
                    else if (element.Name == "ShippingMethodsReferences")
                    {
                        ImportReferences(uow, typeof (ShippingMethod), element);
                    }
                    else if (element.Name == "OutputProfiles")
                    {
                        ImportObjects(uow, typeof (OutputProfile), element, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Products")
                    {
                        ImportObjects(uow, typeof (Product), element, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "SelvaLorConfigurations")
                    {
                        if (!IsSelvaLorOrDiLand)
                        {
                            ImportObjects(uow, typeof (SelvaLorConfiguration), element, CollectionImportStrategy.Replace);
                        }
                    }
                    else if (element.Name == "OrderOperators")
                    {
                        ImportObjects(uow, typeof(OrderOperator), element, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "OrderTags")
                    {
                        ImportObjects(uow, typeof (OrderTag), element, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "OutputProfileFixFees")
                    {
                        ImportObjects(uow, typeof (OutputProfileFixFee), element, CollectionImportStrategy.Replace);
                    }
                    else if (element.Name == "AutoOutputProfileChannels")
                    {
                        ImportAutoOutputProfileChannels(uow, element, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "DefaultProductPresentationCategory")
                    {
                        var x = remoteClaimPcat ?? element;

                        // For the CALMELIOGDO library, the whole default category tree is deleted
                        // before the merge.
                        if (productLibrary == "CALMELIOGDO")
                        {
                            uow.Delete(settings.DefaultProductPresentationCategory.GetAllChildrenByType<DomainObject>(false));
                        }

                        // The element actually imported, which may be the remote override, is also
                        // stored as the template text when the root requests it.
                        ImportPresentationCategory(uow, x, settings.DefaultProductPresentationCategory, CollectionImportStrategy.Merge);
                        if (overwriteDefaultProductPresentationCategoryTemplate)
                        {
                            settings.DefaultProductPresentationCategoryTemplate = x.ToString(SaveOptions.DisableFormatting);
                        }
                    }
                    else if (element.Name == "MuseumModeDefaultPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.MuseumModeDefaultPresentationCategory, CollectionImportStrategy.Merge);
                        if (overwriteDefaultProductPresentationCategoryTemplate)
                        {
                            settings.DefaultProductPresentationCategoryTemplate = element.ToString(SaveOptions.DisableFormatting);
                        }
                    }
                    else if (element.Name == "DefaultDigitalSignageSequence")
                    {
                        var x = remoteClaimDsseq ?? element;                        

                        // With Replace, GetObjects deletes the current sequence from its candidate
                        // list. Only a non-null first result replaces the setting.
                        var newDsSeq = GetObjects(uow, new ArrayList { settings.DefaultDigitalSignageSequence }, x,
                                                  CollectionImportStrategy.Replace).FirstOrDefault() as
                                       DigitalSignageSequence;

                        if (newDsSeq != null)
                        {
                            settings.DefaultDigitalSignageSequence.Delete();
                            settings.DefaultDigitalSignageSequence = newDsSeq;
                        }
                    }
                    else if (element.Name == "ServerDigitalSignageSequence")
                    {
                        var newDsSeq =
                            GetObjects(uow, new ArrayList {settings.ServerDigitalSignageSequence}, element,
                                       CollectionImportStrategy.Replace).FirstOrDefault() as DigitalSignageSequence;

                        if (newDsSeq != null)
                        {
                            settings.ServerDigitalSignageSequence.Delete();
                            settings.ServerDigitalSignageSequence = newDsSeq;
                        }
                    }
                    else if (element.Name == "MuseumModeDefaultDigitalSignageSequence")
                    {                        
                        var newDsSeq =
                            GetObjects(uow, new ArrayList { settings.MuseumModeDefaultDigitalSignageSequence }, element,
                                       CollectionImportStrategy.Replace).FirstOrDefault() as DigitalSignageSequence;

                        if (newDsSeq != null)
                        {
                            settings.MuseumModeDefaultDigitalSignageSequence.Delete();
                            settings.MuseumModeDefaultDigitalSignageSequence = newDsSeq;
                        }
                                               
                    }
                    else if (element.Name == "DefaultBackgroundPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.DefaultBackgroundPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "DefaultCoverBackgroundPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.DefaultCoverBackgroundPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "DefaultQuickBookThemePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.DefaultQuickBookThemePresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "SingleSidePhotoCardThemePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.SingleSidePhotoCardThemePresentationCategory, CollectionImportStrategy.Merge);
                    } 
                    else if (element.Name == "DefaultKioskServiceTypePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element, settings.DefaultKioskServiceTypePresentationCategory, CollectionImportStrategy.Replace);
                    }
                    else if (element.Name == "DefaultProductFramePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.DefaultProductFramePresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "UncategorizedFrameFramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.UncategorizedFrameFramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "PrintWithFrameFramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.PrintWithFrameFramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "DefaultHomeShippingMethodPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.DefaultHomeShippingMethodPresentationCategory, CollectionImportStrategy.Replace);
                    }
                    else if (element.Name == "DefaultIDPhotoCardGraphicsPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.DefaultIDPhotoCardGraphicsPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "DefaultIDPhotoCardFramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.DefaultIDPhotoCardFramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo1FramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo1FramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo2FramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo2FramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo3FramesPresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo3FramesPresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo1QuickBookThemePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo1QuickBookThemePresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo2QuickBookThemePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo2QuickBookThemePresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "Perfo3QuickBookThemePresentationCategory")
                    {
                        ImportPresentationCategory(uow, element,
                                                   settings.Perfo3QuickBookThemePresentationCategory, CollectionImportStrategy.Merge);
                    }
                    else if (element.Name == "RetailerConfigurations")
                    {
                        ImportObjects(uow, typeof (RetailerConfiguration), element, CollectionImportStrategy.Replace);
                    }
                    else if (element.Name == "RetroPrintThemePresentationCategory")
                    {   
                        ImportPresentationCategory(uow, element, settings.RetroPrintThemePresentationCategory, CollectionImportStrategy.Merge);
                    }
                }

                // This first commit saves the imported objects, so the collection query below also
                // finds channels created by this import.
                uow.CommitChanges();

                // The channel is matched by comparing each OutputProfileChannel's ReplicationId
                // text with the stored setting string. With no match, the channel is null.
                settings.IndexPrintProduct.DefaultOutputProfileChannel =
                    new XPCollection<OutputProfileChannel>(uow).FirstOrDefault(
                        x => x.ReplicationId.ToString() == settings.IndexPrintProductDefaultOutputProfileChannel);

                // Prices the index print product on the default price list for end-user photos,
                // using the settings' unit price and fix fee.
                settings.IndexPrintProduct.SetPrice(settings.DefaultPriceList, settings.IndexPrintUnitPrice, settings.IndexPrintFixFee, PhotoSource.EndUserPhotos, true);
                
                uow.CommitChanges();

                if (commands.HasContent())
                {
                    // Commands run after the commit, each in its own UnitOfWork, so they work on
                    // the imported data as stored.
                    foreach (string c in commands.Split(','))
                    {
                        ExecuteCommand(c);
                    }
                }

                if (regenerateProductCategories)
                {
                    new RegenerateProductCategoriesJob(settings.DefaultProductPresentationCategory.Oid).Execute();
                    new RegenerateProductCategoriesJob(settings.MuseumModeDefaultPresentationCategory.Oid).Execute();
                }
            }
               

            // A fresh UnitOfWork opened after the main one is disposed merges the special
            // categories in both trees, then commits.
            using (var uow = new UnitOfWork())
            {
                Settings.GetSettings(uow).DefaultProductPresentationCategory.MergeSpecialPresentationCategoriesAndPurge();
                Settings.GetSettings(uow).MuseumModeDefaultPresentationCategory.MergeSpecialPresentationCategoriesAndPurge();
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Registers token-to-type mappings from every Type descendant; a Type without a Name or
        /// Value attribute throws. Only the first mapping for each name is kept.
        /// </summary>
        private void ImportDictionary(XElement element)
        {
            foreach (XElement typeElement in element.Descendants("Type"))
            {
                string name = typeElement.Attribute("Name").Value;
                if (!registeredTypes.ContainsKey(name))
                    registeredTypes.Add(name, typeElement.Attribute("Value").Value);
            }
        }

        /// <summary>
        /// Imports a gift folder tree under the default product category in one UnitOfWork,
        /// committed once at the end.
        /// </summary>
        private void ImportGifts(DirectoryInfoEx d)
        {
            var uow = new UnitOfWork();
            Settings s = Settings.GetSettings(uow);
            PresentationCategory pc = s.DefaultProductPresentationCategory;

            PresentationCategory parentCategory = pc;

            ImportGiftsInternal(uow, d, parentCategory);

            uow.CommitChanges();
        }

        /// <summary>
        /// Walks the gift folder tree. Each subdirectory name loses its first integer token through
        /// RemoveFirstInt32Token. A name then starting with _ is a product folder; any other name
        /// is a category folder, created or reused under parentCategory and recursed into. Folder
        /// settings come from its Info.ini. Products are matched by name, ignoring case, and
        /// updated in place, so running the import again updates existing products rather than
        /// adding copies.
        /// </summary>
        private void ImportGiftsInternal(UnitOfWork uow, DirectoryInfoEx d, PresentationCategory parentCategory)
        {
            foreach (DirectoryInfoEx dir in d.GetDirectories("*"))
            {
                var iniReader = new IniReader(dir.GetChildFile("Info.ini").FullName);
                var dirName = dir.Name.RemoveFirstInt32Token();

                if (dirName.StartsWith("_"))
                {
                    dirName = dirName.Substring(1);

                    FileInfoEx printFile = dir.GetChildFile("Print.png");

                    string name = iniReader.ReadString("Data", "Name", dirName);
                    string nameEn = iniReader.ReadString("Data", "NameEn", name);
                    // Channels always come from the first output profile. Fallback order: the
                    // channel named in the ini (defaulting to the product name), a newly created
                    // channel of that name, Default, 10x15, then the profile's first channel. With
                    // none of these, the folder is skipped.
                    OutputProfile op = DomainHelper.GetOutputProfiles(uow).FirstOrDefault();
                    string channel = iniReader.ReadString("Data", "Channel", name);
                    double width = XmlConvert.ToDouble(iniReader.ReadString("Data", "Width", "0").Replace(",", "."));
                    double height = XmlConvert.ToDouble(iniReader.ReadString("Data", "Height", "0").Replace(",", "."));

                    OutputProfileChannel outputProfileChannel = op.GetChannelByName(channel);
                    if (outputProfileChannel == null)
                        outputProfileChannel = op.CreateChannelByName(channel);
                    if (outputProfileChannel == null)
                        outputProfileChannel = op.GetChannelByName("Default");
                    if (outputProfileChannel == null)
                        outputProfileChannel = op.GetChannelByName("10x15");
                    if (outputProfileChannel == null)
                        outputProfileChannel = op.Channels.FirstOrDefault();

                    if (outputProfileChannel != null)
                    {
                        // A size is applied only when both dimensions are positive or a Print.png
                        // exists. If a print image exists, it replaces the ini size with values
                        // computed from its pixel size and marks the channel as not variable.
                        if ((width > 0 && height > 0) || printFile.Exists)
                        {
                            outputProfileChannel.WidthInMm = width;
                            outputProfileChannel.HeightInMm = height;

                            if (printFile.Exists)
                            {
                                var printImageSize = ImagingUtils.GetImageSizeInPixel(printFile.FullName);
                                outputProfileChannel.IsVariable = false;
                                outputProfileChannel.WidthInMm = MeasureUtils.ConvertPixelToPx(printImageSize.Width, 300);
                                outputProfileChannel.HeightInMm = MeasureUtils.ConvertPixelToPx(printImageSize.Height, 300);
                            }
                        }

                        // These settings are inherited, because GetIniValue searches this folder's
                        // Info.ini and then its parents'. White matches true in any letter case.
                        bool white = string.Equals("true", GetIniValue("White", dir, bool.FalseString), StringComparison.OrdinalIgnoreCase);

                        outputProfileChannel.PrintXInMm = GetDoubleValue("PrintX", dir, 0);
                        outputProfileChannel.PrintYInMm = GetDoubleValue("PrintY", dir, 0);
                        outputProfileChannel.PageWidthInMm = GetDoubleValue("PageWidth", dir, 0);
                        outputProfileChannel.PageHeightInMm = GetDoubleValue("PageHeight", dir, 0);

                        // The White setting is used only when the channel is a Welsalio channel.
                        var welsalioOpc = outputProfileChannel as WelsalioOutputProfileChannel;
                        if (welsalioOpc != null)
                        {
                            welsalioOpc.ProducesWhite = white;
                        }

                        // A Pages subfolder makes a multi-page product; otherwise the folder
                        // becomes a single-page gadget.
                        DirectoryInfoEx pagesDir = dir.GetChildDirectory("Pages", false);
                        if (pagesDir.Exists)
                        {
                            MultiPageGiftProduct g =
                                DomainHelper.GetAllProducts(uow).OfType<MultiPageGiftProduct>().FirstOrDefault(
                                    x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)) ??
                                new MultiPageGiftProduct(uow);

                            g.DesignMode = ProductDesignMode.Creative;
                            g.Name = name;

                            g.GetOrCreateTranslation("Name").English = nameEn;

                            g.LinkName = iniReader.ReadString("Data", "LinkName", string.Empty);

                            g.ObjectTag = iniReader.ReadString("Data", "ObjectTag", string.Empty);

                            g.OrderSummaryName = iniReader.ReadString("Data", "OrderSummaryName", string.Empty);

                            g.SpecialPresentationCategory = parentCategory.SpecialPresentationCategory;
                            g.Description = iniReader.ReadString("Data", "Description", string.Empty);
                            g.Orientation = outputProfileChannel.WidthInMm > outputProfileChannel.HeightInMm
                                                ? GadgetProductOrientation.Horizontally
                                                : GadgetProductOrientation.Vertically;
                            g.Icon = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Icon.png"));

                            g.DefaultOutputProfileChannel = outputProfileChannel;

                            g.IsImporting = true;

                            g.UsePrintImageOnlyForPositioning = outputProfileChannel is WelsalioOutputProfileChannel;
                            
                            // Existing pages are removed and rebuilt. Pages are numbered from 1 in
                            // the order GetDirectories returns them, and NumberOfPages counts the
                            // page folders.
                            g.MultiPageGiftProductPages.ToList().ForEach(x => g.MultiPageGiftProductPages.Remove(x));
                            int pageNumber = 1;
                            foreach (DirectoryInfoEx pageDir in pagesDir.GetDirectories("*"))
                            {
                                var iniReader2 = new IniReader(pageDir.GetChildFile("Info.ini").FullName);

                                var mpp = new MultiPageGiftProductPage(uow)
                                              {
                                                  Page = pageNumber,

                                                  PreviewImage =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("Preview.png")),

                                                  ImagePositionOpacityMask =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("Position.png")),


                                                  PreviewOverlay = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("Overlay.png")),

                                                  PrintImage =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("Print.png")),

                                                  PreviewRotationAngle =
                                                      iniReader2.ReadInteger("Data", "PreviewRotationAngle", 0),

                                                  PrintRotationAngle = iniReader2.ReadInteger("Data", "PrintRotationAngle", 0),

                                                  FlexyPreviewImage =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("FlexyPreview.png")),

                                                  FlexyImagePositionOpacityMask =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("FlexyPosition.png")),


                                                  FlexyPreviewOverlay =
                                                      DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(
                                                          pageDir.GetChildFile("FlexyOverlay.png")),
                                              };
                                g.MultiPageGiftProductPages.Add(mpp);

                                pageNumber++;
                            }

                            g.NumberOfPages = pagesDir.GetDirectories("*").Count;
                        
                            // Deleting all presentation links and then creating one to
                            // parentCategory leaves the product linked only under the current
                            // folder's category.
                            g.PresentationLinks.DeleteObjectOnRemove = true;
                            uow.Delete(g.PresentationLinks);
                            
                            g.CreatePresentationLink(parentCategory);
                        }   
                        else
                        {

                            GadgetProduct g = DomainHelper.GetAllProducts(uow).OfType<GadgetProduct>().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new GadgetProduct(uow);

                            g.Name = name;

                            g.GetOrCreateTranslation("Name").English = nameEn;

                            // When the ini Name differs from the folder name, the folder name
                            // becomes the default LinkName; otherwise the default is null.
                            // Example: folder _Mug with Name Coffee mug gives LinkName Mug unless
                            // the ini sets one. The special folder names below override it in any
                            // case.
                            g.LinkName = iniReader.ReadString("Data", "LinkName", dirName != name ? dirName : null);

                            g.SpecialPresentationCategory = parentCategory.SpecialPresentationCategory;

                            if (string.Equals(dirName, "Prodotto", StringComparison.OrdinalIgnoreCase))
                            {
                                g.LinkName = "S_Galvorio_Device";
                            }

                            if (string.Equals(dirName, "Device", StringComparison.OrdinalIgnoreCase))
                            {
                                g.LinkName = "S_Galvorio_Device";
                            }

                            if (string.Equals(dirName, "Cover", StringComparison.OrdinalIgnoreCase))
                            {
                                g.LinkName = "S_Galvorio_Cover";
                            }

                            g.Description = iniReader.ReadString("Data", "Description", string.Empty);

                            g.Orientation = outputProfileChannel.WidthInMm > outputProfileChannel.HeightInMm ? GadgetProductOrientation.Horizontally : GadgetProductOrientation.Vertically;
                            g.Icon = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Icon.png"));

                            g.DefaultOutputProfileChannel = outputProfileChannel;

                            g.IsImporting = true;

                            g.PreviewImage = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Preview.png"));
                            g.ImagePositionOpacityMask = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Position.png"));


                            g.PreviewOverlay = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Overlay.png"));
                            g.PrintImage = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Print.png"));

                            g.PresentationLinks.DeleteObjectOnRemove = true;
                            uow.Delete(g.PresentationLinks);

                            g.CreatePresentationLink(parentCategory);

                            // Colors are matched by name in the product's color category and
                            // created when missing. Position defaults to the folder's index among
                            // the color folders, because index++ runs for every folder: the third
                            // color without a Position gets 2.
                            DirectoryInfoEx colorsDir = dir.GetChildDirectory("Colors", false);
                            if (colorsDir.Exists)
                            {
                                int index = 0;
                                foreach (DirectoryInfoEx colorDir in colorsDir.GetDirectories("*"))
                                {
                                    var iniReader2 = new IniReader(colorDir.GetChildFile("Info.ini").FullName);

                                    if (g.ColorPresentationCategory == null)
                                        g.ColorPresentationCategory = new PresentationCategory(uow);

                                    var existingColors = g.ColorPresentationCategory.GetAllChildrenByType<ProductColor>(false);

                                    var color = existingColors.FirstOrDefault(x => x.Name == iniReader2.ReadString("Data", "Name", colorDir.Name));
                                    if (color == null)
                                    {
                                        color = new ProductColor(uow) { Name = iniReader2.ReadString("Data", "Name", colorDir.Name) };

                                        color.GetOrCreateTranslation("Name").English = iniReader2.ReadString("Data", "NameEn", color.Name);

                                        g.ColorPresentationCategory.Children.Add(color);

                                    }

                                    color.Position = iniReader2.ReadInteger("Data", "Position", index++);
                                    color.SupportsTextureOnly = iniReader2.ReadBoolean("Data", "SupportsTextureOnly", false);

                                    color.Icon = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(colorDir.GetChildFile("Icon.png"));

                                    color.PreviewImage = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(colorDir.GetChildFile("Preview.png"));
                                    
                                }
                            }

                            // Each PNG in Frames becomes a frame keyed by its file name without
                            // extension. Only frames not yet present are copied into the frames
                            // directory and added; existing ones are left unchanged.
                            DirectoryInfoEx framesDir = dir.GetChildDirectory("Frames", false);
                            if (framesDir.Exists)
                            {
                                if (g.FramePresentationCategory == null)   
                                    g.FramePresentationCategory = new PresentationCategory(uow);

                                foreach (FileInfoEx frameFile in framesDir.GetFiles("*.png"))
                                {
                                    var existingFrames = g.FramePresentationCategory.GetAllChildrenByType<ProductFrame>(false);

                                    var frameProd = existingFrames.FirstOrDefault(x => string.Equals(x.SysCode, frameFile.NameWithoutExtension, StringComparison.OrdinalIgnoreCase));
                                    if (frameProd == null)
                                    {
                                        var frameImage = DiLandRepository.Current.FramesDirectory.GetChildFile(frameFile.Name);
                                        frameFile.CopyTo(frameImage.FullName, true);

                                        g.FramePresentationCategory.AddChild(new StandardProductFrame(g.Session)
                                                                                 {
                                                                                     HasToPrepare = true, 
                                                                                     SysCode = frameFile.NameWithoutExtension,
                                                                                     FrameImage = frameImage.Name,
                                                                                     DirectoryName = frameFile.Hash()
                                                                                 });
                                        
                                    }

                                }

                            }

                        }
                    }
                }
                else
                {
                    // GiftBoxes maps to the special category. Any other name is found or created
                    // by name, then renamed from the ini.
                    string name = dir.Name.RemoveFirstInt32Token();
                    PresentationCategory category = null;
                    if (name.Equals("GiftBoxes"))
                    {
                        category = parentCategory.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.GiftBoxes);
                    }
                    else
                    {
                        category = parentCategory.GetOrCreateChildCategoryByName(name);
                        category.Name = iniReader.ReadString("Data", "Name", name);
                    }
                    category.Description = iniReader.ReadString("Data", "Description", string.Empty);

                    var dirs = dir.GetDirectories("*");

                    // The step title is the first match of: exactly two subfolders with one named
                    // _Cover (any case), Series.txt here, Series.txt in the parent, Models.txt
                    // here. Otherwise it comes from the ini.
                    if (dirs.Count == 2 && dirs.Select(x => x.Name.ToLowerInvariant()).Contains("_Cover".ToLowerInvariant()))
                    {
                        category.ViewStepTitle = "S_Texts_WhatDoYouWantToCustomize";
                    }
                    else if (dir.GetChildFile("Series.txt").Exists)
                    {
                        category.ViewStepTitle = "S_Texts_SelectTheSeries";
                    }
                    else if (dir.Parent.GetChildFile("Series.txt").Exists)
                    {
                        category.ViewStepTitle = "S_Texts_SelectTheModel";
                    }
                    else if (dir.GetChildFile("Models.txt").Exists)
                    {
                        category.ViewStepTitle = "S_Texts_SelectTheModel";
                    }
                    else
                    {
                        category.ViewStepTitle = iniReader.ReadString("Data", "ViewStepTitle", string.Empty);
                    }

                    category.Icon = DiLandRepository.Current.CopyToResourcesAndGetFileNameOrNull(dir.GetChildFile("Icon.png"));

                    ImportGiftsInternal(uow, dir, category);
                }
            }
        }

        /// <summary>
        /// Each file ending in .importing, searched recursively in the repository's subdirectories,
        /// is moved to the same name without that suffix, overwriting any existing file. Example:
        /// a\b.png.importing becomes a\b.png. Top-level folders listed in exclude are skipped;
        /// names are matched case-sensitively.
        /// </summary>
        private void ImportImportingFiles()
        {
            var exclude = new[] { "Orders", "Backups", "Burns", "TransferOrders", "IncomingOrders" };

            foreach (var dir in DiLandRepository.Current.Directory.GetDirectories("*"))
            {
                if (!exclude.Contains(dir.Name))
                {
                    foreach (var file in Directory.GetFiles(dir.FullName, "*.importing", SearchOption.AllDirectories))
                    {
                        var toMove = new FileInfoEx(file);
                        var moveToFileName = toMove.FullName;
                        var moveTo = new FileInfoEx(moveToFileName.Substring(0, moveToFileName.Length - ".importing".Length));
                        toMove.MoveTo(moveTo.FullName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Imports into all persisted objects of the type. The returned list is not needed here,
        /// because new objects belong to the session and are saved on commit. Untouched objects of
        /// the current library are deleted afterwards, so the import leaves that library's objects
        /// matching the document.
        /// </summary>
        private void ImportObjects(Session session, Type objectType, XElement node, CollectionImportStrategy importStrategy)
        {
            var collection = new XPCollection(session, objectType);
            GetObjects(session, collection, node, importStrategy);
            DeleteObjectsByProductLibrary(collection);
        }

        /// <summary>
        /// Applies property patches in their own UnitOfWork, committed separately. Each Patch
        /// element names an object by Sys_Oid, matched against GlobalUniqueId or
        /// ExportedObjectUniqueId. Unknown objects, and properties that cannot be both read and
        /// written, are skipped. A Property's NewValue is written only when OldValue is absent or
        /// equals the current value after conversion, so a value changed locally since the patch
        /// was made is left alone.
        /// </summary>
        private void ImportPatches(XElement element)
        {
            using (var uow = new UnitOfWork())
            {
                foreach (XElement patchElement in element.Descendants("Patch"))
                {
                    string uniqueId = GetAttribute(patchElement.Attribute("Sys_Oid"), string.Empty);
                    Type type = GetElementType(patchElement);

                    var id = new GroupOperator(GroupOperatorType.Or, new BinaryOperator("GlobalUniqueId", uniqueId),
                                      new BinaryOperator("ExportedObjectUniqueId", uniqueId));
                    
                    DomainObject obj = uow.FindObject(PersistentCriteriaEvaluationBehavior.InTransaction, type,
                                                        id)
                                           as DomainObject;
                    if (obj != null)
                    {
                        foreach (XElement propertyElement in patchElement.Descendants("Property"))
                        {
                            string name = propertyElement.Attribute("Name").Value;
                            string newValue = propertyElement.Attribute("NewValue").Value;
                            string oldValue = propertyElement.GetAttributeValueOrDefault("OldValue", (string)null);
                            
                            PropertyInfo prop = type.GetProperty(name);
                            if (prop != null && prop.CanRead && prop.CanWrite)
                            {
                                var converter = TypeDescriptor.GetConverter(prop.PropertyType);
                                object value = converter.ConvertFromInvariantString(newValue);

                                if (oldValue != null)
                                {
                                    var oldPropValue = prop.GetValue(obj, null);
                                    object expectedOldValue = converter.ConvertFromInvariantString(oldValue);
                                    if (!Equals(expectedOldValue, oldPropValue))
                                        continue;
                                }

                                prop.SetValue(obj, value, null);
                            }
                        }
                    }
                }
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Imports node into an existing root category. The root is passed to GetObjects as the
        /// only candidate, with forceAddAtEnd, so a matched root is returned even if users created
        /// it. If a different category comes back, its sorted children move under the root and that
        /// category is deleted. Initialize becomes Replace when the root is empty or not manually
        /// changed; otherwise the root is left alone. IsManuallyChanged is restored at the end, or
        /// cleared after Replace. SingleOrDefault requires node to describe at most one category.
        /// </summary>
        private void ImportPresentationCategory(Session session, XElement node, PresentationCategory rootCategory, CollectionImportStrategy importingStrategy)
        {
            if (ReplaceConfiguration)
            {
                session.Delete(rootCategory.GetAllChildrenByType<DomainObject>(false));
            }

            // Before the import, descendants of the current library that this run has not touched
            // yet are removed, so they are rebuilt from the document.
            DeleteObjectsByProductLibrary(rootCategory
                                                                           .GetAllChildrenByType<DomainObject>(false).ToList());

            Settings.GetSettings(session);
            
            bool manuallyChanged = rootCategory.IsManuallyChanged;

            if (importingStrategy == CollectionImportStrategy.Initialize)
            {
                if (rootCategory.Children.Count == 0 || !rootCategory.IsManuallyChanged)
                {
                    importingStrategy = CollectionImportStrategy.Replace;
                }
                else
                {
                    return;
                }
            }

            if (importingStrategy == CollectionImportStrategy.Replace)
            {
                manuallyChanged = false;
                // With DeleteObjectOnRemove set, removing a child also deletes it.
                rootCategory.Children.DeleteObjectOnRemove = true;
                foreach (var child in rootCategory.Children.ToList())
                {
                    rootCategory.Children.Remove(child);
                }
            }

            var cat = GetObjects(session, new List<PresentationCategory>(new PresentationCategory[] { rootCategory }), node, importingStrategy, true).SingleOrDefault() as PresentationCategory;

            if (cat != null)
            {
                if (!ReferenceEquals(cat, rootCategory))
                {
                    foreach (PresentationItem child in (cat.GetSortedChildren()))
                    {
                        rootCategory.AddChild(child);
                    }
                    cat.Delete();
                }

                // After the import, untouched same-library descendants still in the returned tree
                // are removed.
                DeleteObjectsByProductLibrary(cat.GetAllChildrenByType<DomainObject>(false).ToList());
            }

            rootCategory.IsManuallyChanged = manuallyChanged;
        }

        /// <summary>
        /// Maps exported references to local objects by name. Each element's GlobalUniqueId becomes
        /// a createdObjects key for the local object of the given type with the same Name, so later
        /// attributes holding that id resolve to it. Names with no local match are ignored, and an
        /// existing key is overwritten.
        /// </summary>
        private void ImportReferences(Session session, Type type, XElement node)
        {
            foreach (XElement refElement in node.Elements())
            {
                string name = refElement.Attribute("Name").Value;
                string uid = refElement.Attribute("GlobalUniqueId").Value;

                DomainObject obj =
                    session.FindObject(type,
                                       new BinaryOperator("Name", name)) as DomainObject;
                if (obj != null)
                    createdObjects[uid] = obj;
            }
        }

        /// <summary>
        /// Applies translations to every product and presentation item. For each Translation
        /// element, the object's string property named by FieldName must have content equal to
        /// SetValue or DefaultValue. When it does, each attribute of the element is copied as a
        /// string onto the like-named property of the object's Translation. Work grows with the
        /// number of objects times the number of elements.
        /// </summary>
        private void ImportTranslations(Session session, XElement node)
        {
            var objs = new List<DomainObject>();

            objs.AddRange(DomainHelper.GetAllProducts(session).Cast<DomainObject>());
            objs.AddRange(new XPCollection<PresentationItem>(session).Cast<DomainObject>());

            foreach (DomainObject obj in objs)
            {
                foreach (XElement trans in node.Elements("Translation"))
                {
                    string fieldName = trans.GetAttributeValueOrDefault<string>("FieldName", null);

                    PropertyInfo prop = obj.GetType().GetProperty(fieldName);

                    if (prop != null && prop.PropertyType == typeof(string) && prop.CanRead && prop.CanWrite)
                    {

                        string val = Convert.ToString(prop.GetValue(obj, null));

                        if (val.HasContent())
                        {
                            string setValue = trans.GetAttributeValueOrDefault<string>("SetValue", null);
                            string defaultValue = trans.GetAttributeValueOrDefault<string>("DefaultValue", null);

                            if (string.Equals(setValue, val) || string.Equals(defaultValue, val))
                            {
                                Translation translation = obj.GetOrCreateTranslation(fieldName);

                                foreach (var attribute in trans.Attributes())
                                {
                                    PropertyInfo prop2 = translation.GetType().GetProperty(attribute.Name.ToString());

                                    if (prop2 != null)
                                    {
                                        prop2.SetValue(translation, attribute.Value, null);
                                    }
                                }
                            }
                        }                        
                    }
                }
            }
        }

        private void InitializeDictionaries()
        {
        }

        /// <summary>
        /// Reads the Sys_ attributes that the generic loop skips, for products only. A starting
        /// price row is added only when some fee or price is positive and the end-user visibility
        /// has no prices yet, so existing prices are kept. Example: Sys_Price 2.50 alone adds a row
        /// from quantity 1 with both fees zero.
        /// </summary>
        private void TryImportProductSpecialAttributes(DomainObject obj, XElement child)
        {
            var product = obj as Product;

            if (product == null)
                return;

            var priceList = Settings.GetSettings(obj.Session).DefaultPriceList;

            decimal serviceFee = this.GetAttribute(child.Attribute("Sys_ServiceFee"), new decimal(0));
            decimal fixFee = this.GetAttribute(child.Attribute("Sys_FixFee"), new decimal(0));
            decimal price = this.GetAttribute(child.Attribute("Sys_Price"), new decimal(0));

            if (serviceFee > new decimal(0) || fixFee > new decimal(0) || price > new decimal(0))
            {
                var endUserVisibility = product.GetVisibility(priceList, PhotoSource.EndUserPhotos);

                if (endUserVisibility.Prices.Count == 0)
                {
                    // The price is per order line when the product supports that, otherwise per
                    // page.
                    ProductPriceType priceType = product.SupportsPricesPerOrderLine ? ProductPriceType.PerOrderLineQuantity : ProductPriceType.PerPageQuantity;

                    endUserVisibility.Prices.Add(new ProductPrice(product.Session)
                    {
                        FromQuantity = 1,
                        ProductPriceType = priceType,
                        FixFee = fixFee,
                        ServiceFee = serviceFee,
                        Price = price
                    });
                }
            }

            // Sets both the auto and the default channel to the AutoOutputProfile channel with
            // that name, ignoring case. With no match, both are set to null.
            string autoOpc = this.GetAttribute(child.Attribute("Sys_AutoOutputProfileChannel_Name"), (string)null);
            if (!string.IsNullOrEmpty(autoOpc))
            {
                product.AutoOutputProfileChannel = Settings.GetSettings(product.Session).AutoOutputProfile.Channels.FirstOrDefault(x => x.Name.Equals(autoOpc, StringComparison.OrdinalIgnoreCase));
                product.DefaultOutputProfileChannel = product.AutoOutputProfileChannel;
     
            }
        }
        #endregion
    }
}
