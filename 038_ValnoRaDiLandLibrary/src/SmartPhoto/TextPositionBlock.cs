namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="TextPositionBlock", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [DebuggerStepThroughAttribute()]
    [SerializableAttribute()]
    public class TextPositionBlock : SmartPhoto.BaseBlock
    {
        
        [OptionalFieldAttribute()]
        private SmartPhoto.ClientTextHints ClientTextHintsField;
        
        [OptionalFieldAttribute()]
        private string DataFormattingField;
        
        [OptionalFieldAttribute()]
        private string QuoteCodeField;
        
        [OptionalFieldAttribute()]
        private SmartPhoto.QuoteType QuoteTypeField;
        
        [OptionalFieldAttribute()]
        private string TextField;
        
        [OptionalFieldAttribute()]
        private SmartPhoto.TextPath TextPathField;
        
        [OptionalFieldAttribute()]
        private SmartPhoto.TextSettings TextSettingsField;
        
        [DataMemberAttribute()]
        public SmartPhoto.ClientTextHints ClientTextHints
        {
            get
            {
                return this.ClientTextHintsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ClientTextHintsField, value) != true))
                {
                    this.ClientTextHintsField = value;
                    this.RaisePropertyChanged("ClientTextHints");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string DataFormatting
        {
            get
            {
                return this.DataFormattingField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DataFormattingField, value) != true))
                {
                    this.DataFormattingField = value;
                    this.RaisePropertyChanged("DataFormatting");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string QuoteCode
        {
            get
            {
                return this.QuoteCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.QuoteCodeField, value) != true))
                {
                    this.QuoteCodeField = value;
                    this.RaisePropertyChanged("QuoteCode");
                }
            }
        }
        
        [DataMemberAttribute()]
        public SmartPhoto.QuoteType QuoteType
        {
            get
            {
                return this.QuoteTypeField;
            }
            set
            {
                if ((this.QuoteTypeField.Equals(value) != true))
                {
                    this.QuoteTypeField = value;
                    this.RaisePropertyChanged("QuoteType");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string Text
        {
            get
            {
                return this.TextField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TextField, value) != true))
                {
                    this.TextField = value;
                    this.RaisePropertyChanged("Text");
                }
            }
        }
        
        [DataMemberAttribute()]
        public SmartPhoto.TextPath TextPath
        {
            get
            {
                return this.TextPathField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TextPathField, value) != true))
                {
                    this.TextPathField = value;
                    this.RaisePropertyChanged("TextPath");
                }
            }
        }
        
        [DataMemberAttribute()]
        public SmartPhoto.TextSettings TextSettings
        {
            get
            {
                return this.TextSettingsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TextSettingsField, value) != true))
                {
                    this.TextSettingsField = value;
                    this.RaisePropertyChanged("TextSettings");
                }
            }
        }
    }
}
