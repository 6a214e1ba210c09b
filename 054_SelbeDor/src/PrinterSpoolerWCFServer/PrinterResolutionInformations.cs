namespace PrinterSpoolerWCFServer
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Informations de résolution d'impression
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrinterResolutionInformations", Namespace="http://schemas.datacontract.org/2004/07/PrinterSpoolerWCFServer")]
    public class PrinterResolutionInformations : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private float DpiXField;
        
        private float DpiYField;
        
        private float HeightMMField;
        
        private float WidthMMField;
        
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
        public float DpiX
        {
            get
            {
                return this.DpiXField;
            }
            set
            {
                this.DpiXField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float DpiY
        {
            get
            {
                return this.DpiYField;
            }
            set
            {
                this.DpiYField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float HeightMM
        {
            get
            {
                return this.HeightMMField;
            }
            set
            {
                this.HeightMMField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float WidthMM
        {
            get
            {
                return this.WidthMMField;
            }
            set
            {
                this.WidthMMField = value;
            }
        }
    }
}
