namespace ServicePaymentManagement.Contract {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EServiceCode", Namespace="http://schemas.datacontract.org/2004/07/ServicePaymentManagement.Contract")]
    public enum EServiceCode : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SERVICE_OK = 0,
    }
}
