namespace ServiceMoneygram.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Diagnostic", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class DiagnosticRequest {
        
        public DiagnosticRequest() {
        }
    }
}
