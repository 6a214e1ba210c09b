namespace ValnoRa.DiLand.WindowsApp.InTouchService {
    
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEventResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegisterEventResponse", Namespace="http://intouch.valnora.net/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://intouch.valnora.net/")]
    public class RegisterEventResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string RegisterEventResult;
    }
}
