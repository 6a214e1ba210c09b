namespace ServiceConnectionManagement.Contract
{
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SGPRSSettings", Namespace="http://schemas.datacontract.org/2004/07/ServiceConnectionManagement.Contract" +
        "")]
    public struct SGPRSSettings : System.Runtime.Serialization.IExtensibleDataObject
    {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string comPortField;
        
        private string comPortSpeedField;
        
        private string connectionNameField;
        
        private int contextField;
        
        private bool defaultContextField;
        
        private string extraInitField;
        
        private string mdmExeField;
        
        private string phoneBookField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string comPort
        {
            get
            {
                return this.comPortField;
            }
            set
            {
                this.comPortField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string comPortSpeed
        {
            get
            {
                return this.comPortSpeedField;
            }
            set
            {
                this.comPortSpeedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string connectionName
        {
            get
            {
                return this.connectionNameField;
            }
            set
            {
                this.connectionNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool defaultContext
        {
            get
            {
                return this.defaultContextField;
            }
            set
            {
                this.defaultContextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string extraInit
        {
            get
            {
                return this.extraInitField;
            }
            set
            {
                this.extraInitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string mdmExe
        {
            get
            {
                return this.mdmExeField;
            }
            set
            {
                this.mdmExeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string phoneBook
        {
            get
            {
                return this.phoneBookField;
            }
            set
            {
                this.phoneBookField = value;
            }
        }
    }
}
