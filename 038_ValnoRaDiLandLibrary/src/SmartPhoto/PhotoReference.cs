namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0"), DataContractAttribute(Name="PhotoReference", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataCont" +
        "ract.MediaStore"), KnownTypeAttribute(typeof(CartItem)), DebuggerStepThroughAttribute, Serializable]
    public class PhotoReference : object, IExtensibleDataObject, INotifyPropertyChanged
    {
        
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private System.Guid AccountIdField;
        
        [OptionalFieldAttribute()]
        private System.Guid IdField;
        
        [OptionalFieldAttribute()]
        private PhotoManipulations ManipulationsField;
        
        [OptionalFieldAttribute()]
        private System.Guid PhotoAccountIdField;
        
        [OptionalFieldAttribute()]
        private System.Guid PhotoIdField;
        
        [BrowsableAttribute(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid AccountId
        {
            get
            {
                return this.AccountIdField;
            }
            set
            {
                if ((this.AccountIdField.Equals(value) != true))
                {
                    this.AccountIdField = value;
                    this.RaisePropertyChanged("AccountId");
                }
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                if ((this.IdField.Equals(value) != true))
                {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [DataMemberAttribute()]
        public PhotoManipulations Manipulations
        {
            get
            {
                return this.ManipulationsField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ManipulationsField, value) != true))
                {
                    this.ManipulationsField = value;
                    this.RaisePropertyChanged("Manipulations");
                }
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid PhotoAccountId
        {
            get
            {
                return this.PhotoAccountIdField;
            }
            set
            {
                if ((this.PhotoAccountIdField.Equals(value) != true))
                {
                    this.PhotoAccountIdField = value;
                    this.RaisePropertyChanged("PhotoAccountId");
                }
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid PhotoId
        {
            get
            {
                return this.PhotoIdField;
            }
            set
            {
                if ((this.PhotoIdField.Equals(value) != true))
                {
                    this.PhotoIdField = value;
                    this.RaisePropertyChanged("PhotoId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
