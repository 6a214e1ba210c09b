#pragma warning disable 1591

namespace ServicePrinterSpooler.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PrinterSpoolerContractClient : System.ServiceModel.DuplexClientBase<ServicePrinterSpooler.Contracts.IPrinterSpoolerContract>, ServicePrinterSpooler.Contracts.IPrinterSpoolerContract {
        
        public PrinterSpoolerContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public PrinterSpoolerContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public PrinterSpoolerContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public PrinterSpoolerContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public PrinterSpoolerContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Unload(bool bNotifyServicesController) {
            base.Channel.Unload(bNotifyServicesController);
        }
        
        public bool Ping() {
            return base.Channel.Ping();
        }
        
        public bool Diagnostic(out string sDiagnosticReport) {
            return base.Channel.Diagnostic(out sDiagnosticReport);
        }
        
        public string[] GetSupportedFormat(System.Guid SessionGUID) {
            return base.Channel.GetSupportedFormat(SessionGUID);
        }
        
        public uint GetRemainingPaper(System.Guid SessionGUID, string sFormatID) {
            return base.Channel.GetRemainingPaper(SessionGUID, sFormatID);
        }
        
        public bool Allocate(System.Guid SessionGUID, string sFormatID, uint uiCopyNb) {
            return base.Channel.Allocate(SessionGUID, sFormatID, uiCopyNb);
        }
        
        public bool Free(System.Guid SessionGUID, string sFormatID, uint uiCopyNb) {
            return base.Channel.Free(SessionGUID, sFormatID, uiCopyNb);
        }
        
        public uint GetPrintDelay(System.Guid SessionGUID) {
            return base.Channel.GetPrintDelay(SessionGUID);
        }
        
        public System.Guid[] StrategyComputing(System.Guid SessionGUID) {
            return base.Channel.StrategyComputing(SessionGUID);
        }
        
        public System.Guid AddJob(System.Guid SessionGUID, string sFormatID, uint uiCopyNb) {
            return base.Channel.AddJob(SessionGUID, sFormatID, uiCopyNb);
        }
        
        public void PrintJob(System.Guid sessionGUID, System.Guid jobGUID, string imageFile) {
            base.Channel.PrintJob(sessionGUID, jobGUID, imageFile);
        }
        
        public void CancelJob(System.Guid sessionGUID, System.Guid jobGUID) {
            base.Channel.CancelJob(sessionGUID, jobGUID);
        }
        
        public void CancelAllJobs(System.Guid sessionGUID) {
            base.Channel.CancelAllJobs(sessionGUID);
        }
        
        public CommonPrinter.EJobStatus GetJobStatus(out uint uiRemainingCopyNb, System.Guid sessionGUID, System.Guid jobGUID) {
            return base.Channel.GetJobStatus(out uiRemainingCopyNb, sessionGUID, jobGUID);
        }
        
        public uint GetRemainingPrints(System.Guid sessionGUID, string sFormatID) {
            return base.Channel.GetRemainingPrints(sessionGUID, sFormatID);
        }
        
        public void Dispose() {
            base.Channel.Dispose();
        }
        
        public bool IsPrinterSpoolerServiceInitialized() {
            return base.Channel.IsPrinterSpoolerServiceInitialized();
        }
        
        public void Connect() {
            base.Channel.Connect();
        }
        
        public void Disconnect() {
            base.Channel.Disconnect();
        }
        
        public void PrinterPrint(System.Guid printerGuid, string sFormatID, uint uiCopyNb, string imageFile) {
            base.Channel.PrinterPrint(printerGuid, sFormatID, uiCopyNb, imageFile);
        }
        
        public uint GetPrinterRemainingPaper(System.Guid printerGuid, string sFormatID) {
            return base.Channel.GetPrinterRemainingPaper(printerGuid, sFormatID);
        }
        
        public string[] GetPrinterSupportedFormat() {
            return base.Channel.GetPrinterSupportedFormat();
        }
        
        public uint GetPrinterCount() {
            return base.Channel.GetPrinterCount();
        }
        
        public uint GetPrinterCountByFormat(string sFormatID) {
            return base.Channel.GetPrinterCountByFormat(sFormatID);
        }
        
        public System.Guid[] GetPrinterGUIDList() {
            return base.Channel.GetPrinterGUIDList();
        }
        
        public System.Guid[] GetPrinterGUIDListByFormat(string sFormatID) {
            return base.Channel.GetPrinterGUIDListByFormat(sFormatID);
        }
        
        public string[] GetPrinterFormatList(System.Guid PrinterGUID) {
            return base.Channel.GetPrinterFormatList(PrinterGUID);
        }
        
        public CommonPrinter.EPrinterStatus GetPrinterStatus(System.Guid printerGUID) {
            return base.Channel.GetPrinterStatus(printerGUID);
        }
        
        public string GetPrinterType(System.Guid printerGUID) {
            return base.Channel.GetPrinterType(printerGUID);
        }
        
        public string GetPrinterName(System.Guid printerGUID) {
            return base.Channel.GetPrinterName(printerGUID);
        }
        
        public bool GetPrinterColorCorrections(out bool bApply, out int nRed, out int nGreen, out int nBlue, out int nContrast, out int nDensity, out int nFlash, out int nSaturation, System.Guid printerGUID) {
            return base.Channel.GetPrinterColorCorrections(out bApply, out nRed, out nGreen, out nBlue, out nContrast, out nDensity, out nFlash, out nSaturation, printerGUID);
        }
        
        public bool SetPrinterColorCorrections(System.Guid printerGUID, bool bApply, int nRed, int nGreen, int nBlue, int nContrast, int nDensity, int nFlash, int nSaturation) {
            return base.Channel.SetPrinterColorCorrections(printerGUID, bApply, nRed, nGreen, nBlue, nContrast, nDensity, nFlash, nSaturation);
        }
        
        public bool GetPrinterMargins(out float fTop, out float fLeft, out float fBottom, out float fRight, System.Guid printerGUID, string sFormatID) {
            return base.Channel.GetPrinterMargins(out fTop, out fLeft, out fBottom, out fRight, printerGUID, sFormatID);
        }
        
        public bool SetPrinterMargins(System.Guid printerGUID, string sFormatID, float fTop, float fLeft, float fBottom, float fRight) {
            return base.Channel.SetPrinterMargins(printerGUID, sFormatID, fTop, fLeft, fBottom, fRight);
        }
        
        public bool GetPrinterPrintingDelay(out uint nDelay_ms, System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality) {
            return base.Channel.GetPrinterPrintingDelay(out nDelay_ms, printerGUID, sFormatID, ePrintQuality);
        }
        
        public bool SetPrinterPrintingDelay(System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality, uint nDelay_ms) {
            return base.Channel.SetPrinterPrintingDelay(printerGUID, sFormatID, ePrintQuality, nDelay_ms);
        }
        
        public bool GetPrinterPrintingMode(out CommonPrinter.EPrintQuality ePrintQuality, System.Guid printerGUID, string sFormatID) {
            return base.Channel.GetPrinterPrintingMode(out ePrintQuality, printerGUID, sFormatID);
        }
        
        public bool SetPrinterPrintingMode(System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality) {
            return base.Channel.SetPrinterPrintingMode(printerGUID, sFormatID, ePrintQuality);
        }
        
        public PrinterSpoolerWCFServer.PrinterResolutionInformations GetPrinterResolutionInformations(System.Guid printerGUID, string formatID) {
            return base.Channel.GetPrinterResolutionInformations(printerGUID, formatID);
        }
        
        public CommonPrinter.EPrinterSpoolerStatus GetPrinterSpoolerStatus() {
            return base.Channel.GetPrinterSpoolerStatus();
        }
        
        public void OpenSession(System.Guid SessionGUID) {
            base.Channel.OpenSession(SessionGUID);
        }
        
        public void CloseSession(System.Guid SessionGUID) {
            base.Channel.CloseSession(SessionGUID);
        }
        
        public void ResetAllSessions() {
            base.Channel.ResetAllSessions();
        }
    }
}

#pragma warning restore 1591
