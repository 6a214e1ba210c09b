namespace ServiceMoneygram.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DiagnosticResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class DiagnosticResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool DiagnosticResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string sDiagnosticReport;
    }
}
