namespace CommonPrinter {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EJobStatus", Namespace="http://schemas.datacontract.org/2004/07/CommonPrinter")]
    public enum EJobStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UNKNOWN = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KO = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AWAITING = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RUNNING = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CANCELED = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DONE = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPrintQuality", Namespace="http://schemas.datacontract.org/2004/07/CommonPrinter")]
    public enum EPrintQuality : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Quick = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standard = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fine = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPrinterSpoolerStatus", Namespace="http://schemas.datacontract.org/2004/07/CommonPrinter")]
    public enum EPrinterSpoolerStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NOTINITIALIZED = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KO = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INACTIVE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ACTIVE = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPrinterStatus", Namespace="http://schemas.datacontract.org/2004/07/CommonPrinter")]
    public enum EPrinterStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UNKNOWN = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KO = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INITIALIZING = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        READY = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BUSY = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FULL = 3,
    }
}
