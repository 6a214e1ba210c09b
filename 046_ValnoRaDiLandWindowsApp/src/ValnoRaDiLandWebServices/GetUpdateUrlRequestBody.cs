namespace ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices {
    
    
    /// <summary>
    /// The body of a GetUpdateUrl request: the installation's hashed id and its parameters.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://valnora.net/")]
    public class GetUpdateUrlRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string id;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string parameters;
    }
}
