namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0"), DataContractAttribute(Name="TextPath", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.Pr" +
        "oductXml"), DebuggerStepThroughAttribute, Serializable]
    public class TextPath : object, IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private int HeightPxField;
        
        [OptionalFieldAttribute()]
        private string PathField;
        
        [OptionalFieldAttribute()]
        private int WidthPxField;
        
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
        public int HeightPx
        {
            get
            {
                return this.HeightPxField;
            }
            set
            {
                if ((this.HeightPxField.Equals(value) != true))
                {
                    this.HeightPxField = value;
                    this.RaisePropertyChanged("HeightPx");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string Path
        {
            get
            {
                return this.PathField;
            }
            set
            {
                if ((object.ReferenceEquals(this.PathField, value) != true))
                {
                    this.PathField = value;
                    this.RaisePropertyChanged("Path");
                }
            }
        }
        
        [DataMemberAttribute()]
        public int WidthPx
        {
            get
            {
                return this.WidthPxField;
            }
            set
            {
                if ((this.WidthPxField.Equals(value) != true))
                {
                    this.WidthPxField = value;
                    this.RaisePropertyChanged("WidthPx");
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
