namespace ServicePaymentManagement.Contract {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPaymentActionMaintenance", Namespace="http://schemas.datacontract.org/2004/07/ServicePaymentManagement.Contract")]
    public enum EPaymentActionMaintenance : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ENTRYMAINTENANCEMODE = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXITMAINTENANCEMODE = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MAINTENANCEVALIDATEDEVICE = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MAINTENANCEINHIBITDEVICE = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PRIVATEMAINTENANCE = 4,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPaymentSettings", Namespace="http://schemas.datacontract.org/2004/07/ServicePaymentManagement.Contract")]
    public enum EPaymentSettings : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KIOSK_NAME = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SHOP_ID = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KIOSK_GUID = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VERSION_ID = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPaymentStatus", Namespace="http://schemas.datacontract.org/2004/07/ServicePaymentManagement.Contract")]
    public enum EPaymentStatus : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_INIT = 1000,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_OK = 1001,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_KO = 1002,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_AWAITING = 1003,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_RUNNING = 1004,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_SUSPENDED = 1005,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_CASHINGBACK = 1006,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_REFUNDING = 1007,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_UNLOADING = 1008,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENT_STATUS_TRANSITION = 1009,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EPaymentType", Namespace="http://schemas.datacontract.org/2004/07/ServicePaymentManagement.Contract"
        )]
    public enum EPaymentType : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NOT_DEFINED = -1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        COINS = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NOTES = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CASH = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CB = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SMS = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PREPAID = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PINCODE = 32,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALL = 65535,
    }
}
