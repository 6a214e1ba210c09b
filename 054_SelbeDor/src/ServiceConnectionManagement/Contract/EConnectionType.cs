namespace ServiceConnectionManagement.Contract {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks>No caller names a member yet.</remarks>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EConnectionType", Namespace="http://schemas.datacontract.org/2004/07/ServiceConnectionManagement.Contract")]
    public enum EConnectionType : int {
    }
}
