namespace ValnoRa.DiLand.WindowsApp.InTouchService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://intouch.service.example/", ConfigurationName="InTouchService.InTouchServiceSoap")]
    public interface InTouchServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://intouch.service.example/RegisterEvent", ReplyAction="*")]
        RegisterEventResponse RegisterEvent(RegisterEventRequest request);
    }
}
