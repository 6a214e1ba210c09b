namespace ValnoRa.DiLand.Library.SmartPhoto {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PromotionCodeValidationResult", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    [System.SerializableAttribute()]
    public class PromotionCodeValidationResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PromotionCodeStatus StatusField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorMessageField, value) != true)) {
                    this.ErrorMessageField = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PromotionCodeStatus Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductConfiguration", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml" +
        "")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ProductDefinition))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class ProductConfiguration : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AllowVariableStartField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AllowVariableStartingMonthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Background[] BackgroundsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ClassificationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Constellation[] ConstellationsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private BorderAndShadow DefaultBorderAndShadowField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TextSettings DefaultTextSettingsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DpiField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Effect[] EffectsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FillType FillTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int FixedStartingMonthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int HeightPxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsFixedStyleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Logo LogoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MarginBottomField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MarginLeftField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MarginRightField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MarginTopField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NumberOfSpreadsToAddField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PagesPerSpreadField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PredefinedPage[] PredefinedPagesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PredefinedSpread[] PredefinedSpreadsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProductDescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Symbol[] SymbolsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int WidthPxField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AllowVariableStart {
            get {
                return this.AllowVariableStartField;
            }
            set {
                if ((object.ReferenceEquals(this.AllowVariableStartField, value) != true)) {
                    this.AllowVariableStartField = value;
                    this.RaisePropertyChanged("AllowVariableStart");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowVariableStartingMonth {
            get {
                return this.AllowVariableStartingMonthField;
            }
            set {
                if ((this.AllowVariableStartingMonthField.Equals(value) != true)) {
                    this.AllowVariableStartingMonthField = value;
                    this.RaisePropertyChanged("AllowVariableStartingMonth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Background[] Backgrounds {
            get {
                return this.BackgroundsField;
            }
            set {
                if ((object.ReferenceEquals(this.BackgroundsField, value) != true)) {
                    this.BackgroundsField = value;
                    this.RaisePropertyChanged("Backgrounds");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Classification {
            get {
                return this.ClassificationField;
            }
            set {
                if ((this.ClassificationField.Equals(value) != true)) {
                    this.ClassificationField = value;
                    this.RaisePropertyChanged("Classification");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Constellation[] Constellations {
            get {
                return this.ConstellationsField;
            }
            set {
                if ((object.ReferenceEquals(this.ConstellationsField, value) != true)) {
                    this.ConstellationsField = value;
                    this.RaisePropertyChanged("Constellations");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public BorderAndShadow DefaultBorderAndShadow {
            get {
                return this.DefaultBorderAndShadowField;
            }
            set {
                if ((object.ReferenceEquals(this.DefaultBorderAndShadowField, value) != true)) {
                    this.DefaultBorderAndShadowField = value;
                    this.RaisePropertyChanged("DefaultBorderAndShadow");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TextSettings DefaultTextSettings {
            get {
                return this.DefaultTextSettingsField;
            }
            set {
                if ((object.ReferenceEquals(this.DefaultTextSettingsField, value) != true)) {
                    this.DefaultTextSettingsField = value;
                    this.RaisePropertyChanged("DefaultTextSettings");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Dpi {
            get {
                return this.DpiField;
            }
            set {
                if ((this.DpiField.Equals(value) != true)) {
                    this.DpiField = value;
                    this.RaisePropertyChanged("Dpi");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Effect[] Effects {
            get {
                return this.EffectsField;
            }
            set {
                if ((object.ReferenceEquals(this.EffectsField, value) != true)) {
                    this.EffectsField = value;
                    this.RaisePropertyChanged("Effects");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FillType FillType {
            get {
                return this.FillTypeField;
            }
            set {
                if ((this.FillTypeField.Equals(value) != true)) {
                    this.FillTypeField = value;
                    this.RaisePropertyChanged("FillType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixedStartingMonth {
            get {
                return this.FixedStartingMonthField;
            }
            set {
                if ((this.FixedStartingMonthField.Equals(value) != true)) {
                    this.FixedStartingMonthField = value;
                    this.RaisePropertyChanged("FixedStartingMonth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HeightPx {
            get {
                return this.HeightPxField;
            }
            set {
                if ((this.HeightPxField.Equals(value) != true)) {
                    this.HeightPxField = value;
                    this.RaisePropertyChanged("HeightPx");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFixedStyle {
            get {
                return this.IsFixedStyleField;
            }
            set {
                if ((this.IsFixedStyleField.Equals(value) != true)) {
                    this.IsFixedStyleField = value;
                    this.RaisePropertyChanged("IsFixedStyle");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Logo Logo {
            get {
                return this.LogoField;
            }
            set {
                if ((object.ReferenceEquals(this.LogoField, value) != true)) {
                    this.LogoField = value;
                    this.RaisePropertyChanged("Logo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MarginBottom {
            get {
                return this.MarginBottomField;
            }
            set {
                if ((this.MarginBottomField.Equals(value) != true)) {
                    this.MarginBottomField = value;
                    this.RaisePropertyChanged("MarginBottom");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MarginLeft {
            get {
                return this.MarginLeftField;
            }
            set {
                if ((this.MarginLeftField.Equals(value) != true)) {
                    this.MarginLeftField = value;
                    this.RaisePropertyChanged("MarginLeft");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MarginRight {
            get {
                return this.MarginRightField;
            }
            set {
                if ((this.MarginRightField.Equals(value) != true)) {
                    this.MarginRightField = value;
                    this.RaisePropertyChanged("MarginRight");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MarginTop {
            get {
                return this.MarginTopField;
            }
            set {
                if ((this.MarginTopField.Equals(value) != true)) {
                    this.MarginTopField = value;
                    this.RaisePropertyChanged("MarginTop");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NumberOfSpreadsToAdd {
            get {
                return this.NumberOfSpreadsToAddField;
            }
            set {
                if ((this.NumberOfSpreadsToAddField.Equals(value) != true)) {
                    this.NumberOfSpreadsToAddField = value;
                    this.RaisePropertyChanged("NumberOfSpreadsToAdd");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PagesPerSpread {
            get {
                return this.PagesPerSpreadField;
            }
            set {
                if ((this.PagesPerSpreadField.Equals(value) != true)) {
                    this.PagesPerSpreadField = value;
                    this.RaisePropertyChanged("PagesPerSpread");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PredefinedPage[] PredefinedPages {
            get {
                return this.PredefinedPagesField;
            }
            set {
                if ((object.ReferenceEquals(this.PredefinedPagesField, value) != true)) {
                    this.PredefinedPagesField = value;
                    this.RaisePropertyChanged("PredefinedPages");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PredefinedSpread[] PredefinedSpreads {
            get {
                return this.PredefinedSpreadsField;
            }
            set {
                if ((object.ReferenceEquals(this.PredefinedSpreadsField, value) != true)) {
                    this.PredefinedSpreadsField = value;
                    this.RaisePropertyChanged("PredefinedSpreads");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductDescription {
            get {
                return this.ProductDescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductDescriptionField, value) != true)) {
                    this.ProductDescriptionField = value;
                    this.RaisePropertyChanged("ProductDescription");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Symbol[] Symbols {
            get {
                return this.SymbolsField;
            }
            set {
                if ((object.ReferenceEquals(this.SymbolsField, value) != true)) {
                    this.SymbolsField = value;
                    this.RaisePropertyChanged("Symbols");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WidthPx {
            get {
                return this.WidthPxField;
            }
            set {
                if ((this.WidthPxField.Equals(value) != true)) {
                    this.WidthPxField = value;
                    this.RaisePropertyChanged("WidthPx");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="BorderAndShadow", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml" +
        "")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class BorderAndShadow : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BorderColorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool BorderEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BorderRoundingPxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BorderThicknessPxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool OverrideField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ShadowAlphaField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double ShadowAngleField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ShadowDistancePxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ShadowEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ShadowSmoothnessPxField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BorderColor {
            get {
                return this.BorderColorField;
            }
            set {
                if ((object.ReferenceEquals(this.BorderColorField, value) != true)) {
                    this.BorderColorField = value;
                    this.RaisePropertyChanged("BorderColor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool BorderEnabled {
            get {
                return this.BorderEnabledField;
            }
            set {
                if ((this.BorderEnabledField.Equals(value) != true)) {
                    this.BorderEnabledField = value;
                    this.RaisePropertyChanged("BorderEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BorderRoundingPx {
            get {
                return this.BorderRoundingPxField;
            }
            set {
                if ((this.BorderRoundingPxField.Equals(value) != true)) {
                    this.BorderRoundingPxField = value;
                    this.RaisePropertyChanged("BorderRoundingPx");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BorderThicknessPx {
            get {
                return this.BorderThicknessPxField;
            }
            set {
                if ((this.BorderThicknessPxField.Equals(value) != true)) {
                    this.BorderThicknessPxField = value;
                    this.RaisePropertyChanged("BorderThicknessPx");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Override {
            get {
                return this.OverrideField;
            }
            set {
                if ((this.OverrideField.Equals(value) != true)) {
                    this.OverrideField = value;
                    this.RaisePropertyChanged("Override");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShadowAlpha {
            get {
                return this.ShadowAlphaField;
            }
            set {
                if ((this.ShadowAlphaField.Equals(value) != true)) {
                    this.ShadowAlphaField = value;
                    this.RaisePropertyChanged("ShadowAlpha");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ShadowAngle {
            get {
                return this.ShadowAngleField;
            }
            set {
                if ((this.ShadowAngleField.Equals(value) != true)) {
                    this.ShadowAngleField = value;
                    this.RaisePropertyChanged("ShadowAngle");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShadowDistancePx {
            get {
                return this.ShadowDistancePxField;
            }
            set {
                if ((this.ShadowDistancePxField.Equals(value) != true)) {
                    this.ShadowDistancePxField = value;
                    this.RaisePropertyChanged("ShadowDistancePx");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShadowEnabled {
            get {
                return this.ShadowEnabledField;
            }
            set {
                if ((this.ShadowEnabledField.Equals(value) != true)) {
                    this.ShadowEnabledField = value;
                    this.RaisePropertyChanged("ShadowEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShadowSmoothnessPx {
            get {
                return this.ShadowSmoothnessPxField;
            }
            set {
                if ((this.ShadowSmoothnessPxField.Equals(value) != true)) {
                    this.ShadowSmoothnessPxField = value;
                    this.RaisePropertyChanged("ShadowSmoothnessPx");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="TextSettings", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class TextSettings : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BackgroundColorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool BoldField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FontColorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FontFamilyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool FontFamilyFixedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double FontSizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TextBlockHorizontalAlign HAlignField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ItalicField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double LineSpacingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool OverrideFontField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool UnderlineField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TextBlockVerticalAlign VAlignField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BackgroundColor {
            get {
                return this.BackgroundColorField;
            }
            set {
                if ((object.ReferenceEquals(this.BackgroundColorField, value) != true)) {
                    this.BackgroundColorField = value;
                    this.RaisePropertyChanged("BackgroundColor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Bold {
            get {
                return this.BoldField;
            }
            set {
                if ((this.BoldField.Equals(value) != true)) {
                    this.BoldField = value;
                    this.RaisePropertyChanged("Bold");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FontColor {
            get {
                return this.FontColorField;
            }
            set {
                if ((object.ReferenceEquals(this.FontColorField, value) != true)) {
                    this.FontColorField = value;
                    this.RaisePropertyChanged("FontColor");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FontFamily {
            get {
                return this.FontFamilyField;
            }
            set {
                if ((object.ReferenceEquals(this.FontFamilyField, value) != true)) {
                    this.FontFamilyField = value;
                    this.RaisePropertyChanged("FontFamily");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool FontFamilyFixed {
            get {
                return this.FontFamilyFixedField;
            }
            set {
                if ((this.FontFamilyFixedField.Equals(value) != true)) {
                    this.FontFamilyFixedField = value;
                    this.RaisePropertyChanged("FontFamilyFixed");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double FontSize {
            get {
                return this.FontSizeField;
            }
            set {
                if ((this.FontSizeField.Equals(value) != true)) {
                    this.FontSizeField = value;
                    this.RaisePropertyChanged("FontSize");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TextBlockHorizontalAlign HAlign {
            get {
                return this.HAlignField;
            }
            set {
                if ((this.HAlignField.Equals(value) != true)) {
                    this.HAlignField = value;
                    this.RaisePropertyChanged("HAlign");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Italic {
            get {
                return this.ItalicField;
            }
            set {
                if ((this.ItalicField.Equals(value) != true)) {
                    this.ItalicField = value;
                    this.RaisePropertyChanged("Italic");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double LineSpacing {
            get {
                return this.LineSpacingField;
            }
            set {
                if ((this.LineSpacingField.Equals(value) != true)) {
                    this.LineSpacingField = value;
                    this.RaisePropertyChanged("LineSpacing");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OverrideFont {
            get {
                return this.OverrideFontField;
            }
            set {
                if ((this.OverrideFontField.Equals(value) != true)) {
                    this.OverrideFontField = value;
                    this.RaisePropertyChanged("OverrideFont");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Underline {
            get {
                return this.UnderlineField;
            }
            set {
                if ((this.UnderlineField.Equals(value) != true)) {
                    this.UnderlineField = value;
                    this.RaisePropertyChanged("Underline");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TextBlockVerticalAlign VAlign {
            get {
                return this.VAlignField;
            }
            set {
                if ((this.VAlignField.Equals(value) != true)) {
                    this.VAlignField = value;
                    this.RaisePropertyChanged("VAlign");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent3 = this.PropertyChangedEvent;
                do {
                    PropertyChangedEvent2 = PropertyChangedEvent3;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent4 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChangedEvent2, value)));
                    PropertyChangedEvent3 = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEvent, PropertyChangedEvent4, PropertyChangedEvent2);
                }
                    while ((PropertyChangedEvent3 != PropertyChangedEvent2));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
