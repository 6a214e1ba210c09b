namespace ValnoRa.DiLand.Library.SmartPhoto
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0"), DataContractAttribute(Name="BaseBlock", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml"), KnownTypeAttribute(typeof(TextPositionBlock)), KnownTypeAttribute(typeof(ImagePositionBlock)), DebuggerStepThroughAttribute, Serializable]
    public class BaseBlock : object, IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerializedAttribute]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private BorderAndShadow BorderAndShadowField;
        
        [OptionalFieldAttribute()]
        private string DataIndexField;
        
        [OptionalFieldAttribute()]
        private string DataSourceField;

        [OptionalFieldAttribute()]
        private string DateCodeField;

        [OptionalFieldAttribute()]
        private int HeightPxField;

        [OptionalFieldAttribute()]
        private int IdField;
        
        [OptionalFieldAttribute()]
        private bool IgnoreEmptyField;

        [OptionalFieldAttribute()]
        private bool IsFixedField;

        [OptionalFieldAttribute()]
        private bool IsHiddenField;

        [OptionalFieldAttribute()]
        private bool IsReadOnlyField;

        [OptionalFieldAttribute()]
        private int LeftPxField;

        [OptionalFieldAttribute()]
        private double RotationField;

        [OptionalFieldAttribute()]
        private int SequenceNumberField;

        [OptionalFieldAttribute()]
        private int TopPxField;

        [OptionalFieldAttribute()]
        private int WidthPxField;

        [OptionalFieldAttribute()]
        private int ZIndexField;

        [Browsable(false)]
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
        public BorderAndShadow BorderAndShadow
        {
            get
            {
                return this.BorderAndShadowField;
            }
            set
            {
                if ((object.ReferenceEquals(this.BorderAndShadowField, value) != true))
                {
                    this.BorderAndShadowField = value;
                    this.RaisePropertyChanged("BorderAndShadow");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string DataIndex
        {
            get
            {
                return this.DataIndexField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DataIndexField, value) != true))
                {
                    this.DataIndexField = value;
                    this.RaisePropertyChanged("DataIndex");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string DataSource
        {
            get
            {
                return this.DataSourceField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DataSourceField, value) != true))
                {
                    this.DataSourceField = value;
                    this.RaisePropertyChanged("DataSource");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string DateCode
        {
            get
            {
                return this.DateCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.DateCodeField, value) != true))
                {
                    this.DateCodeField = value;
                    this.RaisePropertyChanged("DateCode");
                }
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
        public int Id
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
        public bool IgnoreEmpty
        {
            get
            {
                return this.IgnoreEmptyField;
            }
            set
            {
                if ((this.IgnoreEmptyField.Equals(value) != true))
                {
                    this.IgnoreEmptyField = value;
                    this.RaisePropertyChanged("IgnoreEmpty");
                }
            }
        }

        [DataMemberAttribute()]
        public bool IsFixed
        {
            get
            {
                return this.IsFixedField;
            }
            set
            {
                if ((this.IsFixedField.Equals(value) != true))
                {
                    this.IsFixedField = value;
                    this.RaisePropertyChanged("IsFixed");
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool IsHidden
        {
            get
            {
                return this.IsHiddenField;
            }
            set
            {
                if ((this.IsHiddenField.Equals(value) != true))
                {
                    this.IsHiddenField = value;
                    this.RaisePropertyChanged("IsHidden");
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool IsReadOnly
        {
            get
            {
                return this.IsReadOnlyField;
            }
            set
            {
                if ((this.IsReadOnlyField.Equals(value) != true))
                {
                    this.IsReadOnlyField = value;
                    this.RaisePropertyChanged("IsReadOnly");
                }
            }
        }
        
        [DataMemberAttribute()]
        public int LeftPx
        {
            get
            {
                return this.LeftPxField;
            }
            set
            {
                if ((this.LeftPxField.Equals(value) != true))
                {
                    this.LeftPxField = value;
                    this.RaisePropertyChanged("LeftPx");
                }
            }
        }
        
        [DataMemberAttribute()]
        public double Rotation
        {
            get
            {
                return this.RotationField;
            }
            set
            {
                if ((this.RotationField.Equals(value) != true))
                {
                    this.RotationField = value;
                    this.RaisePropertyChanged("Rotation");
                }
            }
        }

        [DataMemberAttribute()]
        public int SequenceNumber
        {
            get
            {
                return this.SequenceNumberField;
            }
            set
            {
                if ((this.SequenceNumberField.Equals(value) != true))
                {
                    this.SequenceNumberField = value;
                    this.RaisePropertyChanged("SequenceNumber");
                }
            }
        }

        [DataMemberAttribute()]
        public int TopPx
        {
            get
            {
                return this.TopPxField;
            }
            set
            {
                if ((this.TopPxField.Equals(value) != true))
                {
                    this.TopPxField = value;
                    this.RaisePropertyChanged("TopPx");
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

        [DataMemberAttribute()]
        public int ZIndex
        {
            get
            {
                return this.ZIndexField;
            }
            set
            {
                if ((this.ZIndexField.Equals(value) != true))
                {
                    this.ZIndexField = value;
                    this.RaisePropertyChanged("ZIndex");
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
