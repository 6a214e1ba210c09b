namespace ValnoRa.DiLand.WindowsApp.InTouchService {
    
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://intouch.valnora.net/")]
    public class RegisterEventRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string data;
    }
}
