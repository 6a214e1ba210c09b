/*
 * An abstract XPO domain base for orderable items: it stores their display, visibility and
 * language settings as persistent properties and turns them into the data a button is drawn from.
 * New objects get their visibility defaults in AfterConstruction. OnLoaded caches the localized
 * name in centimeter and inch form, and NameInCentimetersOrInches later chooses between the two.
 * GetButtonContentContext joins the translated name and description with the brushes, font and
 * repository images. When there is no image, it falls back to GetDefaultIcon, which reads the
 * static CurrentPaperMediaType that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.Products;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library;

namespace ValnoRa.DiLand.Library.Domain
{
    [NonPersistent]
    public abstract class OrderableObject : DomainObject
    {
        /// <summary>
        /// Groups are separated by commas and fields inside a group by "+". This list differs from
        /// BramerenLabCustomFields only by the trailing ObjectTag group.
        /// </summary>
        public const string CustomFields = "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName,ObjectTag";
        public const string BramerenLabCustomFields = "Description,Visible+MinDate+MaxDate+OrderableObjectVisibility,BackgroundColor+CustomUniformColor+BoxTextColor,TextFont,Icon+Image,AccessPassword+SupportedLanguages+UnsupportedLanguages,ExtendedInformationUrl,UrlUniqueId,LinkName+OrderSummaryName";

        /// <summary>
        /// To be refactored better, this static var is for passing the current PaperMediaType into GetDefaultIcon
        /// </summary>
        public static PaperMediaType CurrentPaperMediaType = PaperMediaType.Normal;

        public OrderableObject(Session session)
            : base(session)
        {
        }

        [DomainField("S_Texts_Password", DomainFieldType.Password, ImplementationDate = "2019-01")]
        [Exportable]
        public string AccessPassword
        {
            get { return GetPropertyValue<string>("AccessPassword"); }
            set { SetPropertyValue<string>("AccessPassword", value); }
        }

        [Exportable]
        [DomainField("S_Config_OrderableObjects_BackgroundColor", "S_Config_OrderableObjects_BackgroundColor_Help", DomainFieldType.BackgroundColor)]
        public BackgroundColor BackgroundColor
        {
            get { return GetPropertyValue<BackgroundColor>("BackgroundColor"); }
            set { SetPropertyValue<BackgroundColor>("BackgroundColor", value); }
        }

        [DomainField("S_Config_OrderableObjects_TextColor", DomainFieldType.Color, AlviVik = false)]
        [Exportable]
        public string BoxTextColor
        {
            get { return GetPropertyValue<string>("BoxTextColor"); }
            set { SetPropertyValue<string>("BoxTextColor", value); }
        }

        [DomainField("Colore 1", DomainFieldType.Color)]
        [Exportable]
        public string Color1
        {
            get { return GetPropertyValue<string>("Color1"); }
            set { SetPropertyValue<string>("Color1", value); }
        }

        [DomainField("Colore 2", DomainFieldType.Color)]
        [Exportable]
        public string Color2
        {
            get { return GetPropertyValue<string>("Color2"); }
            set { SetPropertyValue<string>("Color2", value); }
        }

        /// <summary>
        /// False whenever IsUnusableByLicense is set, whatever the other fields say. Otherwise
        /// Visible must be true and the local time must lie within MinDate and MaxDate, with both
        /// ends inclusive. If MinDate is later than MaxDate, the window is empty and the result is
        /// always false.
        /// </summary>
        public virtual bool ComputedVisible
        {
            get
            {
                if (this.IsUnusableByLicense)
                    return false;
                else
                {
                    DateTime now = DateTime.Now;
                    return Visible && this.MinDate <= now && now <= this.MaxDate;
                }               
            }
        }

        /// <summary>
        /// Reads CreableTypeAttribute from the runtime type, so a subclass reports its own
        /// attribute. The attribute's Name is treated as a localization key. Without the attribute,
        /// the plain CLR type name is returned unlocalized.
        /// </summary>
        public string CreableTypeName
        {
            get
            {
                Type t = this.GetType();
                var attribute = System.Attribute.GetCustomAttribute(t, typeof (CreableTypeAttribute)) as CreableTypeAttribute;
                if (attribute != null)
                    return LocManager.GetString(attribute.Name);

                return t.Name;
            }
        }

        /// <summary>
        /// Has no storage of its own and reads back Color1. Writing stores the same value into both
        /// Color1 and Color2, so GetBackground draws a gradient between two equal colors, which
        /// looks uniform. Writing null or empty clears both, so GetBackground falls back to
        /// BackgroundColor. The change event is raised by hand because no SetPropertyValue call is
        /// made for this name.
        /// </summary>
        [DomainField("S_Config_OrderableObjects_CustomUniformColor", DomainFieldType.Color)]
        public string CustomUniformColor
        {
            get { return this.Color1; }
            set
            {
                this.Color1 = value;
                this.Color2 = value;
                this.OnPropertyChanged("CustomUniformColor");
            }
        }

        [Exportable]
        [DomainField("S_Config_OrderableObjects_Description", "S_Config_OrderableObjects_Description_Help", DomainFieldType.LocalizableString)]
        [Size(1000)]
        public string Description
        {
            get { return GetPropertyValue<string>("Description"); }
            set { SetPropertyValue<string>("Description", value); }
        }

        [DomainField("S_Config_Products_ExtendedInformationUrl", DomainFieldType.String, SelvaLorOnly = true)]
        [Size(300)]
        [Exportable]
        public string ExtendedInformationUrl
        {
            get { return GetPropertyValue<string>("ExtendedInformationUrl"); }
            set { SetPropertyValue<string>("ExtendedInformationUrl", value); }
        }

        [DomainField("S_Config_OrderableObjects_Icon", "S_Config_OrderableObjects_Icon_Help", DomainFieldType.RepositoryImage, AlviVik = false)]
        [Exportable(FileInFolder = "Resources")]
        public string Icon
        {
            get { return GetPropertyValue<string>("Icon"); }
            set { SetPropertyValue<string>("Icon", value); }
        }

        [DomainField("S_Config_OrderableObjects_Image", "S_Config_OrderableObjects_Image_Help", DomainFieldType.RepositoryImage, AlviVik = false)]
        [Exportable(FileInFolder = "Resources")]
        public string Image
        {
            get { return GetPropertyValue<string>("Image"); }
            set { SetPropertyValue<string>("Image", value); }
        }


        /// <summary>
        /// When true, ComputedVisible returns false regardless of Visible and the date window.
        /// </summary>
        [Exportable]
        public bool IsUnusableByLicense
        {
            get { return GetPropertyValue<bool>("IsUnusableByLicense"); }
            set { SetPropertyValue<bool>("IsUnusableByLicense", value); }
        }

        [DomainField("Link name", DomainFieldType.String, FeatureName = "Welsalio")]
        [Exportable]
        public string LinkName
        {
            get { return GetPropertyValue<string>("LinkName"); }
            set { SetPropertyValue<string>("LinkName", value); }
        }

        [DomainField("S_Config_OrderableObjects_MaxDate", "S_Config_OrderableObjects_MinAndMaxDate_Help", DomainFieldType.DateTime)]
        [Exportable]
        public DateTime MaxDate
        {
            get { return GetPropertyValue<DateTime>("MaxDate"); }
            set { SetPropertyValue<DateTime>("MaxDate", value); }
        }

        [Exportable]
        [DomainField("S_Config_OrderableObjects_MinDate", "S_Config_OrderableObjects_MinAndMaxDate_Help", DomainFieldType.DateTime)]
        public DateTime MinDate
        {
            get { return GetPropertyValue<DateTime>("MinDate"); }
            set { SetPropertyValue<DateTime>("MinDate", value); }
        }

        [DomainField("S_Config_OrderableObjects_Name", "S_Config_OrderableObjects_Name_Help", DomainFieldType.LocalizableString, Mandatory = true)]
        [Exportable(Comparable = true, NullValue = "")]
        public string Name
        {
            get { return GetPropertyValue<string>("Name"); }
            set { SetPropertyValue<string>("Name", value); }
        }

        /// <summary>
        /// Filled only in OnLoaded and never stored. A new object that has not been loaded keeps
        /// null here, and later edits to Name are not reflected until the object is loaded again.
        /// </summary>
        [NonPersistent]
        public string NameInCentimeters { get; set; }

        /// <summary>
        /// Reads DomainHelper.ShowNameInInches on every access, so changing that flag switches
        /// between the two cached names without recomputing them.
        /// </summary>
        [NonPersistent]
        public string NameInCentimetersOrInches
        {
            get
            {
                return DomainHelper.ShowNameInInches ? NameInInches : NameInCentimeters;
            }
        }

        [NonPersistent]
        public string NameInInches { get; private set; }

        [DomainField("Tag", DomainFieldType.String)]
        [Exportable]
        public string ObjectTag
        {
            get { return GetPropertyValue<string>("ObjectTag"); }
            set { SetPropertyValue<string>("ObjectTag", value); }
        }

        [DomainField("S_Config_OrderableObjects_OrderableObjectVisibility", DomainFieldType.OrderableObjectVisibility)]
        [Exportable]
        public OrderableObjectVisibility OrderableObjectVisibility
        {
            get { return GetPropertyValue<OrderableObjectVisibility>("OrderableObjectVisibility"); }
            set { SetPropertyValue<OrderableObjectVisibility>("OrderableObjectVisibility", value); }
        }

        [Exportable]
        [Indexed]
        public string OriginalGraphicFileHash
        {
            get { return GetPropertyValue<string>("OriginalGraphicFileHash"); }
            set { SetPropertyValue<string>("OriginalGraphicFileHash", value); }
        }

        [Exportable]
        [DomainField("Order summary name", DomainFieldType.String, FeatureName = "Welsalio")]
        public string OrderSummaryName
        {
            get { return GetPropertyValue<string>("OrderSummaryName"); }
            set { SetPropertyValue<string>("OrderSummaryName", value); }
        }

        [DomainField("S_Config_OrderableObjects_SupportedLanguages", DomainFieldType.Languages, ImplementationDate = "2020-01")]
        [Exportable]
        public string SupportedLanguages
        {
            get { return GetPropertyValue<string>("SupportedLanguages"); }
            set { SetPropertyValue<string>("SupportedLanguages", value); }
        }
        
        [Exportable]
        [DomainField("S_Config_OrderableObjects_TextFont", DomainFieldType.FontFamily)]
        public string TextFont
        {
            get { return GetPropertyValue<string>("TextFont"); }
            set { SetPropertyValue<string>("TextFont", value); }
        }

        /// <summary>
        /// Uses the stored Name as the fallback that GetTranslatedString is given for the current
        /// language.
        /// </summary>
        public string TranslatedName
        {
            get { return GetTranslatedString(LocManager.CurrentLanguage, "Name", this.Name); }
        }

        [Exportable]
        [DomainField("S_Config_OrderableObjects_UnsupportedLanguages", DomainFieldType.Languages, ImplementationDate = "2021-10")]
        public string UnsupportedLanguages
        {
            get { return GetPropertyValue<string>("UnsupportedLanguages"); }
            set { SetPropertyValue<string>("UnsupportedLanguages", value); }
        }

        [Exportable]
        [DomainField("S_Config_Products_UrlUniqueId", DomainFieldType.String, SelvaLorOnly = true)]
        public string UrlUniqueId
        {
            get { return GetPropertyValue<string>("UrlUniqueId"); }
            set { SetPropertyValue<string>("UrlUniqueId", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("S_Config_OrderableObjects_Visible", "S_Config_OrderableObjects_Visible_Help", DomainFieldType.Boolean)]
        public bool Visible
        {
            get { return GetPropertyValue<bool>("Visible"); }
            set { SetPropertyValue<bool>("Visible", value); }
        }

        /// <summary>
        /// Only newly created objects pass through here. It opens the date window from a far past
        /// date to a far future date and sets Visible, so ComputedVisible starts true unless the
        /// license flag is set.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.MinDate = new DateTime(1900, 01, 01);
            this.MaxDate = new DateTime(2999, 12, 31);
            this.Visible = true;
        }

        /// <summary>
        /// Only Color1 set gives a solid brush of that color, and only Color2 set gives a solid
        /// brush of Color2. When both are set, the result is a 45 degree linear gradient from
        /// Color1 to Color2. When neither is set, BackgroundColor supplies the brush. For example,
        /// Color1 "Red" with an empty Color2 yields a solid red brush.
        /// </summary>
        public virtual Brush GetBackground()
        {
            if (!string.IsNullOrEmpty(this.Color1) || !string.IsNullOrEmpty(this.Color2))
            {
                if (string.IsNullOrEmpty(this.Color2))
                {
                    System.Windows.Media.Color color = WindowsUtils.ConvertStringToColor(this.Color1);
                    return new SolidColorBrush(color);
                }
                else if (string.IsNullOrEmpty(this.Color1))
                {
                    System.Windows.Media.Color color = WindowsUtils.ConvertStringToColor(this.Color2);
                    return new SolidColorBrush(color);
                }
                else
                {
                    System.Windows.Media.Color color1 = WindowsUtils.ConvertStringToColor(this.Color1);
                    System.Windows.Media.Color color2 = WindowsUtils.ConvertStringToColor(this.Color2);                    
                    return new LinearGradientBrush(color1, color2, 45);
                }                
            }
            return this.BackgroundColor.ConvertBackgroundColorToBrush();

        }

        /// <summary>
        /// The filter is ignored here and the call is forwarded to the two-argument overload.
        /// Subclasses can override this to use it.
        /// </summary>
        public virtual ButtonContentContext GetButtonContentContext(string language, bool loadImages, Func<object, bool> filter)
        {
            return this.GetButtonContentContext(language, loadImages);
        }

        public virtual ButtonContentContext GetButtonContentContext(string language, bool loadImages)
        {           
            string title = string.Empty;
            if (StringUtils.HasContent(title) && title.StartsWith("S_"))
                title = LocManager.GetString(title);
            // Because title starts empty, the translated name in the unit chosen by
            // NameInCentimetersOrInches is what normally becomes the title.
            if (StringUtils.IsNullOrEmpty(title))
                title = this.GetTranslatedString(language, "Name", NameInCentimetersOrInches);

            // The stored Description is the fallback when no translation exists for the given
            // language.
            string description = this.GetTranslatedString(language, "Description", this.Description);

            ButtonContentContext context = new ButtonContentContext()
            {
                Title = title,
                Content = description,
            };

            // GetDefaultTitle returns empty in this class, so a nameless object keeps an empty
            // title unless a subclass overrides it.
            if (String.IsNullOrEmpty(context.Title))
                context.Title = GetDefaultTitle(language);

            // With loadImages false, only Title and Content are set, and brushes, font and images
            // keep the context's defaults.
            if (loadImages)
            {
                context.Background = this.GetBackground();
                // An explicit BoxTextColor is parsed by WPF's BrushConverter, which throws on a
                // string it cannot parse. Without one, white text is chosen unless the background
                // is the shared Brushes.Transparent instance. The check compares references, so
                // only that exact object counts.
                if (StringUtils.HasContent(this.BoxTextColor))
                    context.TextColor = (Brush)new System.Windows.Media.BrushConverter().ConvertFromInvariantString(this.BoxTextColor);
                else if (!ReferenceEquals(context.Background, System.Windows.Media.Brushes.Transparent))
                    context.TextColor = System.Windows.Media.Brushes.White;

                if (StringUtils.HasContent(this.TextFont))
                    context.TextFont = new System.Windows.Media.FontFamily(this.TextFont);

                // Icon and Image hold repository file names, as written by SetIconByFile,
                // SetImageByFile or SaveToRepositoryImage, and are resolved through
                // DiLandRepository.
                context.Icon = DiLandRepository.Current.GetImage(Icon);
                context.Image = DiLandRepository.Current.GetImage(Image);

                // The default icon is used only when neither repository image resolved, so an
                // Image alone suppresses it.
                if (context.Icon == null && context.Image == null)
                    context.Icon = this.GetDefaultIcon();
            }

            return context;
        }

        /// <summary>
        /// Candidate names are tried in the order GetDefaultIconNames gives them, and empty names
        /// are skipped. Each name is looked up first in a subfolder named after
        /// CurrentPaperMediaType and then directly under Icons. For a media type X and the name
        /// "a.png", the paths tried are "Icons/X/a.png" and then "Icons/a.png". Under Normal, both
        /// lookups use the same path. The first hit is returned, and null means no candidate
        /// resolved.
        /// </summary>
        public virtual ImageSource GetDefaultIcon()
        {
            foreach (string iconName in this.GetDefaultIconNames())
            {
                if (!string.IsNullOrEmpty(iconName))
                {
                    string folder = string.Empty;
                    if (CurrentPaperMediaType != PaperMediaType.Normal)
                    {
                        folder = CurrentPaperMediaType.ToString() + "/";
                    }
                    var imageSource = PresentationHelper.GetImage("Icons/" + folder + iconName) ?? PresentationHelper.GetImage("Icons/" + iconName);
                    if (imageSource != null)
                    {
                        return imageSource;
                    }
                }
            }

            return null;
        }

        public virtual string GetPrintToolDefaultDescription()
        {
            return null;
        }

        /// <summary>
        /// ObjectTag is a comma-separated list. Each entry is trimmed and lowercased, and empty
        /// entries are dropped. The match is exact and ignores case. For example, " Sale, NEW ,"
        /// gives ["sale","new"], so "New" matches and "ne" does not. The argument itself is not
        /// trimmed, and a null tag throws.
        /// </summary>
        public bool HasObjectTag(string tag)
        {
            var tags = StringUtils.OrDefault(this.ObjectTag, "");
            if (StringUtils.IsNullOrEmpty(tags))
                return false;

            var parts = tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().ToLowerInvariant()).Where(x => x.Length > 0).ToList();
            if (parts.Contains(tag.ToLowerInvariant()))
                return true;

            return false;
        }

        /// <summary>
        /// Returns null for a null or nonexistent source. Otherwise the destination comes from
        /// GetExistingOrUniqueChildFile in the repository images folder, and the file is copied
        /// only when that destination does not exist yet. Only the file name is returned, which is
        /// the form Icon and Image store.
        /// </summary>
        public string SaveToRepositoryImage(FileInfoEx file)
        {
            if (file == null)
                return null;

            if (!file.Exists)
                return null;

            var destinationFile = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(file);
            if (!destinationFile.Exists)
            {
                file.CopyTo(destinationFile.FullName, true);
            }

            return destinationFile.Name;
        }

        /// <summary>
        /// Follows the same destination and copy-if-absent steps as SaveToRepositoryImage but
        /// copies with CopyThroughtTo. The file is used without a null or existence check, and the
        /// resulting name is written to Icon.
        /// </summary>
        public void SetIconByFile(FileInfoEx file)
        {
            var iconFile = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(file);
            if (!iconFile.Exists)
            {
                file.CopyThroughtTo(iconFile.FullName);
            }

            this.Icon = iconFile.Name;
        }

        /// <summary>
        /// Same as SetIconByFile, except that the resulting file name is written to Image.
        /// </summary>
        public void SetImageByFile(FileInfoEx file)
        {
            var iconFile = DiLandRepository.Current.ImagesDirectory.GetExistingOrUniqueChildFile(file);
            if (!iconFile.Exists)
            {
                file.CopyThroughtTo(iconFile.FullName);
            }

            this.Image = iconFile.Name;
        }

        /// <summary>
        /// Subclasses can turn the mandatory-name rule off by overriding IsNameRequired. The error
        /// is reported as a localization key.
        /// </summary>
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            if (this.IsNameRequired && string.IsNullOrEmpty(this.Name))
                add("S_Config_OrderableObjects_Errors_NameIsMandatory");
        }

        protected virtual string GetDefaultIconName()
        {
            return null;
        }

        /// <summary>
        /// Yields at most one name, from GetDefaultIconName, and an empty list when that is null.
        /// Overrides can supply several fallbacks, which GetDefaultIcon tries in order.
        /// </summary>
        protected virtual IEnumerable<string> GetDefaultIconNames()
        {
            var result = new List<string>();
            var defaultIcon = this.GetDefaultIconName();
            if (defaultIcon != null)
            {
                result.Add(defaultIcon);
            }
            return result;
        }
        
        protected virtual string GetDefaultTitle(string language)
        {
            return string.Empty;
        }

        protected virtual bool IsNameRequired
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Both variants are built once, using the language that is current at load time.
        /// NameInCentimetersOrInches can then switch units without redoing the translation and
        /// replacements.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.NameInCentimeters = GetNameInCentimetersOrInches(false);
            this.NameInInches = GetNameInCentimetersOrInches(true);
        }

        /// <summary>
        /// Starts from the translated Name, or empty when Name is null, and swaps fixed English
        /// terms for localized texts. The order of the replacements matters. "IDPhotoCard Duplex"
        /// is replaced before "IDPhotoCard" and "Duplex", otherwise those shorter terms would split
        /// the longer phrase. After the replacements, a few whole names are matched exactly and
        /// case-sensitively. "All Countries" is rewritten only for
        /// InternationalPassportPhotoProduct. DomainHelper then produces the centimeter or inch
        /// form.
        /// </summary>
        private string GetNameInCentimetersOrInches(bool inches)
        {            
            var result = GetTranslatedString(LocManager.CurrentLanguage, "Name", StringUtils.OrDefault(this.Name, String.Empty));
            result = result.Replace("IDPhotoCard Duplex", LocManager.GetString("S_Texts_IDPhotoCards_DoubleSided"))
                .Replace("IDPhotoCard", LocManager.GetString("S_Texts_IDPhotoCards_SingleSided"))
                .Replace("Double Sided", LocManager.GetString("S_Texts_DoubleSided"))
                .Replace("Duplex", LocManager.GetString("S_Texts_DoubleSided"))
                .Replace("WhiteBack", LocManager.GetString("S_Texts_WhiteBack"))
                .Replace("Panorama", LocManager.GetString("S_Texts_Panorama"))
                .Replace("%page%", LocManager.GetString("S_Texts_SingularPage"))
                .Replace("%pages%", LocManager.GetString("S_Texts_PluralPage"))
                .Replace("Landscape", LocManager.GetString("S_Texts_Landscape"))
                .Replace("Portrait", LocManager.GetString("S_Texts_Portrait"))
                    .Replace("S_Texts_IndexPrint", LocManager.GetString("S_Texts_IndexPrint"));

            if (result.Equals("Passport Photo"))
                result = LocManager.GetString("S_Config_CategoryName_PassportPhotos");
            if (result.Equals("Bio Passport Photo"))
                result = LocManager.GetString("S_Config_CategoryName_BioPassportPhotos");
            if (this is InternationalPassportPhotoProduct && result.Equals("All Countries"))
                result = LocManager.GetString("S_Views_SelectInternationalPassportPhotosParams_OtherCountries");

            return DomainHelper.GetNameInCentimetersOrInches(result, inches);
        }
    }
}
