/*
 * Keeps, as one persistent row, the texts of one field of one referenced object in many languages.
 * The row is found through the indexed FieldName and ReferencedObjectGlobalUniqueId. Each language
 * has its own column of up to 1000 characters. GetTranslatedString picks a column by a short
 * language code, and HasTranslations checks whether any of six main languages has text.
 * DefaultValue is held only in memory and is never written to the database.
 */
using System;
using System.Linq;
using System.ComponentModel;

using DevExpress.Data;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Metadata.Helpers;

using ValnoRa.Base;
using ValnoRa.Base.Utils;
using OfficeOpenXml;

namespace ValnoRa.DiLand.Library.Domain
{   
    public class Translation : DomainObject
    {
        #region Contructor

        public Translation(Session session) : base(session) 
        { }
        
        #endregion

        #region Xpo Persistent Properties

        /// <summary>
        /// SizeAttribute sets a column length of 1000 characters. Every language property in this
        /// class uses the same three attributes and the same get/set pattern over a property named
        /// after itself.
        /// </summary>
        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Arabic", DomainFieldType.String)]
        public string Arabic { get { return GetPropertyValue<String>("Arabic"); } set { SetPropertyValue<String>("Arabic", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Catalan", DomainFieldType.String)]
        public string Catalan { get { return GetPropertyValue<String>("Catalan"); } set { SetPropertyValue<String>("Catalan", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Chinese", DomainFieldType.String)]
        public string Chinese { get { return GetPropertyValue<String>("Chinese"); } set { SetPropertyValue<String>("Chinese", value); } }

        /// <summary>
        /// Not persisted, so its value is lost when the object is reloaded from the database. It is
        /// still listed first by GetFields.
        /// </summary>
        [NonPersistent]
        [DomainField("S_Config_Translation_DefaultValue", DomainFieldType.String)]
        public string DefaultValue { get; set; }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Dutch", DomainFieldType.String)]
        public string Dutch { get { return GetPropertyValue<String>("Dutch"); } set { SetPropertyValue<String>("Dutch", value); } }
        
        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_English", DomainFieldType.String)]
        public string English { get { return GetPropertyValue<String>("English"); } set { SetPropertyValue<String>("English", value); } }

        /// <summary>
        /// Together with ReferencedObjectGlobalUniqueId, this identifies which field of which
        /// object the row translates. It has no DomainField attribute and is not listed by
        /// GetFields.
        /// </summary>
        [Exportable]
        [Indexed]
        public string FieldName { get { return GetPropertyValue<String>("FieldName"); } set { SetPropertyValue<String>("FieldName", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Finnish", DomainFieldType.String)]
        public string Finnish { get { return GetPropertyValue<String>("Finnish"); } set { SetPropertyValue<String>("Finnish", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_French", DomainFieldType.String)]
        public string French { get { return GetPropertyValue<String>("French"); } set { SetPropertyValue<String>("French", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_German", DomainFieldType.String)]
        public string German { get { return GetPropertyValue<String>("German"); } set { SetPropertyValue<String>("German", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Greek", DomainFieldType.String)]
        public string Greek { get { return GetPropertyValue<String>("Greek"); } set { SetPropertyValue<String>("Greek", value); } }

        /// <summary>
        /// Only Italian, English, German, French, Spanish and Portuguese are checked. For example,
        /// a row whose only text is in Greek returns false.
        /// </summary>
        public bool HasTranslations
        {
            get
            {
                string[] a = { Italian, English, German, French, Spanish, Portuguese };

                // A language counts as translated when its text is neither null nor empty.
                // Whitespace-only text counts as translated.
                return a.Any(x => !String.IsNullOrEmpty(x));
            }
        }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Hebrew", DomainFieldType.String)]
        public string Hebrew { get { return GetPropertyValue<String>("Hebrew"); } set { SetPropertyValue<String>("Hebrew", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Hindi", DomainFieldType.String)]
        public string Hindi { get { return GetPropertyValue<String>("Hindi"); } set { SetPropertyValue<String>("Hindi", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Irish", DomainFieldType.String)]
        public string Irish { get { return GetPropertyValue<String>("Irish"); } set { SetPropertyValue<String>("Irish", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Italian", DomainFieldType.String)]
        public string Italian { get { return GetPropertyValue<String>("Italian"); } set { SetPropertyValue<String>("Italian", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Japanese", DomainFieldType.String)]
        public string Japanese { get { return GetPropertyValue<String>("Japanese"); } set { SetPropertyValue<String>("Japanese", value); } }
        
        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Norwegian", DomainFieldType.String)]
        public string Norwegian { get { return GetPropertyValue<String>("Norwegian"); } set { SetPropertyValue<String>("Norwegian", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Polish", DomainFieldType.String)]
        public string Polish { get { return GetPropertyValue<String>("Polish"); } set { SetPropertyValue<String>("Polish", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Portuguese", DomainFieldType.String)]
        public string Portuguese { get { return GetPropertyValue<String>("Portuguese"); } set { SetPropertyValue<String>("Portuguese", value); } }

        /// <summary>
        /// Indexed so that translations can be found by the referenced object's id. It is not
        /// listed by GetFields.
        /// </summary>
        [Indexed]
        public Guid ReferencedObjectGlobalUniqueId { get { return GetPropertyValue<Guid>("ReferencedObjectGlobalUniqueId"); } set { SetPropertyValue<Guid>("ReferencedObjectGlobalUniqueId", value); } }
        
        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Russian", DomainFieldType.String)]
        public string Russian { get { return GetPropertyValue<String>("Russian"); } set { SetPropertyValue<String>("Russian", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Slovenian", DomainFieldType.String)]
        public string Slovenian { get { return GetPropertyValue<String>("Slovenian"); } set { SetPropertyValue<String>("Slovenian", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Spanish", DomainFieldType.String)]
        public string Spanish { get { return GetPropertyValue<String>("Spanish"); } set { SetPropertyValue<String>("Spanish", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Swedish", DomainFieldType.String)]
        public string Swedish { get { return GetPropertyValue<String>("Swedish"); } set { SetPropertyValue<String>("Swedish", value); } }

        [SizeAttribute(1000)]
        [Exportable]
        [DomainField("S_Config_Translation_Turkish", DomainFieldType.String)]
        public string Turkish { get { return GetPropertyValue<String>("Turkish"); } set { SetPropertyValue<String>("Turkish", value); } }
        
        #endregion

        #region Base Overrides

        /// <summary>
        /// Lists DefaultValue followed by all 22 language columns in a fixed display order, which
        /// differs from the declaration order. The two key fields are left out.
        /// </summary>
        public override string GetFields()
        {
            return "DefaultValue,Italian,English,French,German,Spanish,Portuguese,Slovenian,Finnish,Swedish,Dutch,Greek,Russian,Japanese,Hindi,Hebrew,Turkish,Chinese,Polish,Irish,Norwegian,Catalan,Arabic";
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Matches the code exactly and case-sensitively, so "EN" or "en-US" fall through to null.
        /// Each of the 22 language columns has exactly one code.
        /// </summary>
        public string GetTranslatedString(string language)
        {
            switch (language)
            {
                case "it": return Italian;
                case "en": return English;
                case "de": return German;
                case "fr": return French;
                case "es": return Spanish;
                case "pt": return Portuguese;
                case "el": return Greek;
                case "ja": return Japanese;
                case "hi": return Hindi;
                case "he": return Hebrew;
                case "sl": return Slovenian;
                case "ru": return Russian;
                case "fi": return Finnish;
                case "sv": return Swedish;
                case "nl": return Dutch;
                case "tr": return Turkish;
                case "zh": return Chinese;
                case "pl": return Polish;
                case "ir": return Irish;
                case "ca": return Catalan;
                case "no": return Norwegian;
                case "ar": return Arabic;
                // An unknown code returns null, just as a known language with no stored text can
                // return null. Callers cannot tell these two cases apart from the result.
                default: return null;
            }
        }

        #endregion
    }
}
