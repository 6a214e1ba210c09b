namespace ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices {
    using System;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://service.example/", ConfigurationName="ValnoRaDiLandWebServices.DiLandServiceSoap")]
    public interface DiLandServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://service.example/GetUpdateUrl", ReplyAction="*")]
        GetUpdateUrlResponse GetUpdateUrl(GetUpdateUrlRequest request);
    }
}
