using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Base of the persistent domain: an int key numbered by the database, a global unique id, the
    /// custom properties kept together in one column, validation and the editor field lists.
    /// </summary>
    [NonPersistent]
    public abstract class DomainObject : XPBaseObject, IValidable, INotifyPresentationChanged, ISessionProvider, INotifyPropertyChanged
    {
        private Dictionary<string, string> customProperties;

        protected DomainObject(Session session)
            : base(session)
        { }

        public event EventHandler PresentationChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        [Key(true)]
        public int Oid
        {
            get { return GetPropertyValue<int>("Oid"); }
            set { SetPropertyValue("Oid", value); }
        }

        [Indexed]
        public Guid GlobalUniqueId
        {
            get { return GetPropertyValue<Guid>("GlobalUniqueId"); }
            set { SetPropertyValue("GlobalUniqueId", value); }
        }

        public DateTime CreatedOn
        {
            get { return GetPropertyValue<DateTime>("CreatedOn"); }
            set { SetPropertyValue("CreatedOn", value); }
        }

        /// <summary>
        /// The id the object had in the data it was imported from.
        /// </summary>
        [Indexed]
        public Guid ExportedObjectUniqueId
        {
            get { return GetPropertyValue<Guid>("ExportedObjectUniqueId"); }
            set { SetPropertyValue("ExportedObjectUniqueId", value); }
        }

        /// <summary>
        /// Set while an import runs on the object, so that its defaults and side effects are
        /// left out.
        /// </summary>
        [NonPersistent]
        public bool IsImporting { get; set; }

        [NonPersistent]
        public bool IsCreatedOrModifiedInImportingSession { get; set; }

        public bool IsManuallyChanged
        {
            get { return GetPropertyValue<bool>("IsManuallyChanged"); }
            set { SetPropertyValue("IsManuallyChanged", value); }
        }

        public bool IsManuallyCreated
        {
            get { return GetPropertyValue<bool>("IsManuallyCreated"); }
            set { SetPropertyValue("IsManuallyCreated", value); }
        }

        /// <summary>
        /// The library (configuration source) the object was imported from.
        /// </summary>
        public string ProductLibrary
        {
            get { return GetPropertyValue<string>("ProductLibrary"); }
            set { SetPropertyValue("ProductLibrary", value); }
        }

        /// <summary>
        /// The id by which copies of the object on other machines are recognised.
        /// </summary>
        [Indexed]
        public Guid ReplicationId
        {
            get { return GetPropertyValue<Guid>("ReplicationId"); }
            set { SetPropertyValue("ReplicationId", value); }
        }

        /// <summary>
        /// The code the object has in the library it was imported from.
        /// </summary>
        public string SysCode
        {
            get { return GetPropertyValue<string>("SysCode"); }
            set { SetPropertyValue("SysCode", value); }
        }

        /// <summary>
        /// The custom properties as stored: an XML element with one attribute per property.
        /// </summary>
        [Persistent("CustomProperties"), Size(SizeAttribute.Unlimited)]
        private string CustomPropertiesXml
        {
            get
            {
                if (customProperties == null)
                {
                    return GetPropertyValue<string>("CustomProperties");
                }
                return new XElement("P", customProperties.Select(x => new XAttribute(x.Key, x.Value))).ToString(SaveOptions.DisableFormatting);
            }
            set
            {
                customProperties = null;
                SetPropertyValue("CustomProperties", value);
            }
        }

        public UnitOfWork UnitOfWork
        {
            get { return Session as UnitOfWork; }
        }

        protected virtual bool HasToRegistryGlobalUniqueIdOnDeleting
        {
            get { return false; }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            GlobalUniqueId = Guid.NewGuid();
            ReplicationId = Guid.NewGuid();
            CreatedOn = DateTime.Now;
        }

        public virtual bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// A copy of the object (with its aggregated parts when asked) under new ids.
        /// </summary>
        public DomainObject Clone(bool includeAggregated)
        {
            var result = (DomainObject)XpoHelper.CloneObject(this, includeAggregated);
            result.GlobalUniqueId = Guid.NewGuid();
            result.ReplicationId = Guid.NewGuid();
            return result;
        }

        /// <summary>
        /// Adds what the object's own type exports beyond its exportable values (a name, the
        /// files to copy) to its node of the exported DiLand data.
        /// </summary>
        public virtual void AddToDiLandNode(XElement node, ICollection<ExportDataJobFileInfo> filesToCopy, bool useTinies) { }

        /// <summary>
        /// The object as exported data: its type and ids, its exportable values as attributes (a
        /// referenced object by its code or id, or whole when so marked), its exportable
        /// collections as child elements. Files its values name in a folder are added to
        /// filesToCopy.
        /// </summary>
        public virtual XElement GetExpNode(ICollection<ExportDataJobFileInfo> filesToCopy, bool useTinies)
        {
            var node = new XElement(GetType().Name,
                new XAttribute("Sys_Type", GetType().FullName),
                new XAttribute("Sys_Oid", GlobalUniqueId));
            if (SysCode.HasContent())
            {
                node.SetAttributeValue("Sys_Code", SysCode);
            }
            foreach (PropertyInfo property in GetType().GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
            {
                var exportable = (ExportableAttribute)Attribute.GetCustomAttribute(property, typeof(ExportableAttribute), true);
                if (exportable == null)
                {
                    continue;
                }
                object value = property.GetValue(this, null);
                var collection = value as XPBaseCollection;
                var reference = value as DomainObject;
                if (collection != null)
                {
                    var collectionNode = new XElement(property.Name, new XAttribute("ImportStrategy", exportable.ImportStrategy));
                    foreach (DomainObject item in collection)
                    {
                        collectionNode.Add(item.GetExpNode(filesToCopy, useTinies));
                    }
                    node.Add(collectionNode);
                }
                else if (reference != null)
                {
                    if (exportable.DomainObjectExportationMode == DomainObjectExportationMode.FullObject || reference is PresentationCategory)
                    {
                        node.Add(new XElement(property.Name, reference.GetExpNode(filesToCopy, useTinies)));
                    }
                    else
                    {
                        node.SetAttributeValue(property.Name, reference.SysCode.HasContent() ? reference.SysCode : reference.GlobalUniqueId.ToString());
                    }
                }
                else if (value != null && !(value is System.Collections.IEnumerable && !(value is string)))
                {
                    string text = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
                    node.SetAttributeValue(property.Name, text);
                    if (exportable.FileInFolder.HasContent() && text.HasContent())
                    {
                        filesToCopy.Add(new ExportDataJobFileInfo(DiLandRepository.Current.Directory.GetChildDirectory(exportable.FileInFolder).GetChildFile(text).FullName, useTinies));
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// The translation of the field, or null when it has none.
        /// </summary>
        public Translation GetTranslation(string fieldName)
        {
            return FindTranslation(fieldName);
        }

        /// <summary>
        /// The translation of the field, made when missing.
        /// </summary>
        public Translation GetOrCreateTranslation(string fieldName)
        {
            Translation result = FindTranslation(fieldName);
            if (result == null)
            {
                result = new Translation(Session) { ReferencedObjectGlobalUniqueId = GlobalUniqueId, FieldName = fieldName };
            }
            return result;
        }

        /// <summary>
        /// The field's text in the language (a two-letter code), or defaultValue when it has no
        /// translation there.
        /// </summary>
        public string GetTranslatedString(string language, string fieldName, string defaultValue)
        {
            Translation translation = FindTranslation(fieldName);
            string result = translation == null ? null : translation.GetTranslatedString(language);
            return String.IsNullOrEmpty(result) ? defaultValue : result;
        }

        /// <summary>
        /// Writes the object's plain values (text, numbers, dates, flags, enums, ids) as attributes
        /// of the element, for the API's answers.
        /// </summary>
        public void CopyPropertiesForApi(XElement element)
        {
            foreach (PropertyInfo property in GetType().GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid))
                {
                    element.SetAttributeValue(property.Name, TypeDescriptor.GetConverter(type).ConvertToInvariantString(property.GetValue(this, null)));
                }
            }
        }

        /// <summary>
        /// Translations are read from the session each time, so no cache is kept to clear.
        /// </summary>
        public static void ResetCachedTranslations()
        {
        }

        /// <summary>
        /// The translations of the object's fields.
        /// </summary>
        public ICollection<Translation> GetTranslations()
        {
            return new XPCollection<Translation>(Session, new BinaryOperator("ReferencedObjectGlobalUniqueId", GlobalUniqueId)).ToList();
        }

        /// <summary>
        /// Sets the object's plain values (not references, not the key) from the attributes of
        /// the element that are named after them, as GetExpNode writes them.
        /// </summary>
        public void SetPropertiesFromXElement(XElement node)
        {
            foreach (XAttribute attribute in node.Attributes())
            {
                PropertyInfo property = GetType().GetProperty(attribute.Name.LocalName);
                if (property == null || property.Name == "Oid" || property.GetSetMethod() == null || typeof(DomainObject).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    property.SetValue(this, converter.ConvertFromInvariantString(attribute.Value), null);
                }
            }
        }

        /// <summary>
        /// Whether the exported node stands for this object: all its values marked comparable
        /// match the node's (false when it has none).
        /// </summary>
        public virtual bool IsSameObjectComparedToNode(XElement node)
        {
            bool any = false;
            foreach (PropertyInfo property in GetType().GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
            {
                var exportable = (ExportableAttribute)Attribute.GetCustomAttribute(property, typeof(ExportableAttribute), true);
                if (exportable == null || !exportable.Comparable)
                {
                    continue;
                }
                any = true;
                XAttribute attribute = node.Attribute(property.Name);
                string value = System.ComponentModel.TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(this, null));
                if (attribute == null || !String.Equals(attribute.Value, value ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return any;
        }

        /// <summary>
        /// Lets an object read a child element of its exported node that the import does not
        /// handle by itself.
        /// </summary>
        public virtual void TryToImportNode(XElement node)
        { }

        /// <summary>
        /// Adds the objects that go with this one (deleted with it, listed when it is exported).
        /// </summary>
        protected virtual void AddRelatedObjects(ICollection<DomainObject> objects)
        { }

        /// <summary>
        /// Whether a copy of the object may be made (Duplicate).
        /// </summary>
        public virtual bool CanDuplicate()
        {
            return true;
        }

        public ICollection<DomainObject> GetRelatedObjects()
        {
            var objects = new List<DomainObject>();
            AddRelatedObjects(objects);
            return objects;
        }

        public void DeleteRelatedObjects()
        {
            foreach (var obj in GetRelatedObjects())
                obj.Delete();
        }

        protected override void OnDeleting()
        {
            base.OnDeleting();
            if (HasToRegistryGlobalUniqueIdOnDeleting)
            {
                DeletedObjectRegistry.RegisterGlobalUniqueId(Session, GlobalUniqueId);
            }
        }

        private Translation FindTranslation(string fieldName)
        {
            return (Translation)Session.FindObject(PersistentCriteriaEvaluationBehavior.InTransaction, typeof(Translation),
                new GroupOperator(new BinaryOperator("ReferencedObjectGlobalUniqueId", GlobalUniqueId), new BinaryOperator("FieldName", fieldName)));
        }

        protected T GetCustomPropertyValue<T>(string propertyName)
        {
            return GetCustomPropertyValue(propertyName, default(T));
        }

        /// <summary>
        /// The property's value, or defaultValue when it was never set.
        /// </summary>
        protected T GetCustomPropertyValue<T>(string propertyName, T defaultValue)
        {
            string text;
            if (!CustomProperties.TryGetValue(propertyName, out text))
            {
                return defaultValue;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, text);
            }
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores the value (null removes the property) and marks the object changed.
        /// </summary>
        protected void SetCustomPropertyValue<T>(string propertyName, T value)
        {
            if (value == null)
            {
                CustomProperties.Remove(propertyName);
            }
            else
            {
                CustomProperties[propertyName] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            SetPropertyValue("CustomProperties", CustomPropertiesXml);
            OnPropertyChanged(propertyName);
        }

        private Dictionary<string, string> CustomProperties
        {
            get
            {
                if (customProperties == null)
                {
                    string xml = GetPropertyValue<string>("CustomProperties");
                    customProperties = String.IsNullOrEmpty(xml)
                        ? new Dictionary<string, string>()
                        : XElement.Parse(xml).Attributes().ToDictionary(x => x.Name.LocalName, x => x.Value);
                }
                return customProperties;
            }
        }

        public virtual string GetFields()
        {
            return String.Empty;
        }

        public virtual string GetAlviVikFields()
        {
            return GetFields();
        }

        public virtual string GetBramerenLabFields()
        {
            return GetFields();
        }

        public virtual string GetPrintToolFields()
        {
            return GetFields();
        }

        public virtual string GetSLProFields()
        {
            return GetFields();
        }

        /// <summary>
        /// The header the editor shows for a field, or null to use the field's own label.
        /// </summary>
        public virtual string GetTranslatedFieldHeader(string fieldName)
        {
            return null;
        }

        /// <summary>
        /// The keys of the validation errors; empty when the object is valid.
        /// </summary>
        public ICollection<string> Validate()
        {
            var errors = new List<string>();
            AddValidationErrors(errors.Add);
            return errors;
        }

        protected virtual void AddValidationErrors(Action<string> add)
        { }

        protected void OnPresentationChanged()
        {
            if (PresentationChanged != null)
            {
                PresentationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tells bound views that every property changed (an empty property name).
        /// </summary>
        public void RaisePropertyChangeForAllProperties()
        {
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
