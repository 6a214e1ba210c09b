namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ImagePositionBlock", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [DebuggerStepThroughAttribute()]
    [SerializableAttribute()]
    public class ImagePositionBlock : SmartPhoto.BaseBlock
    {
        
        [OptionalFieldAttribute()]
        private string EffectCodeField;
        
        [OptionalFieldAttribute()]
        private bool FillField;
        
        [OptionalFieldAttribute()]
        private System.Guid PhotoReferenceIdField;
        
        [OptionalFieldAttribute()]
        private string SymbolCodeField;
        
        [DataMemberAttribute()]
        public string EffectCode
        {
            get
            {
                return this.EffectCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.EffectCodeField, value) != true))
                {
                    this.EffectCodeField = value;
                    this.RaisePropertyChanged("EffectCode");
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool Fill
        {
            get
            {
                return this.FillField;
            }
            set
            {
                if ((this.FillField.Equals(value) != true))
                {
                    this.FillField = value;
                    this.RaisePropertyChanged("Fill");
                }
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid PhotoReferenceId
        {
            get
            {
                return this.PhotoReferenceIdField;
            }
            set
            {
                if ((this.PhotoReferenceIdField.Equals(value) != true))
                {
                    this.PhotoReferenceIdField = value;
                    this.RaisePropertyChanged("PhotoReferenceId");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string SymbolCode
        {
            get
            {
                return this.SymbolCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SymbolCodeField, value) != true))
                {
                    this.SymbolCodeField = value;
                    this.RaisePropertyChanged("SymbolCode");
                }
            }
        }
    }
}
