namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ClientTextHints", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.Pr" +
        "oductXml")]
    [DebuggerStepThroughAttribute()]
    [SerializableAttribute()]
    public class ClientTextHints : object, IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private double HeightField;
        
        [OptionalFieldAttribute()]
        private int VersionField;
        
        [OptionalFieldAttribute()]
        private double WidthField;
        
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
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public double Height
        {
            get
            {
                return this.HeightField;
            }
            set
            {
                if ((this.HeightField.Equals(value) != true))
                {
                    this.HeightField = value;
                    this.RaisePropertyChanged("Height");
                }
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public int Version
        {
            get
            {
                return this.VersionField;
            }
            set
            {
                if ((this.VersionField.Equals(value) != true))
                {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public double Width
        {
            get
            {
                return this.WidthField;
            }
            set
            {
                if ((this.WidthField.Equals(value) != true))
                {
                    this.WidthField = value;
                    this.RaisePropertyChanged("Width");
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
