namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0"), DataContractAttribute(Name="OrderQuantity", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataCont" +
        "ract"), DebuggerStepThroughAttribute, Serializable]
    public class OrderQuantity : object, IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private string PvcField;
        
        [OptionalFieldAttribute()]
        private int QuantityField;
        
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
        public string Pvc
        {
            get
            {
                return this.PvcField;
            }
            set
            {
                if ((object.ReferenceEquals(this.PvcField, value) != true))
                {
                    this.PvcField = value;
                    this.RaisePropertyChanged("Pvc");
                }
            }
        }
        
        [DataMemberAttribute()]
        public int Quantity
        {
            get
            {
                return this.QuantityField;
            }
            set
            {
                if ((this.QuantityField.Equals(value) != true))
                {
                    this.QuantityField = value;
                    this.RaisePropertyChanged("Quantity");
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
