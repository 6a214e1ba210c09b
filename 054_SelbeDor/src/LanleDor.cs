#pragma warning disable 1591

namespace ServicePrinterSpooler.Contracts {
/// <summary>
///    Classe de proxy permettant d'effectuer des appels pour le service WCF 'IPrinterSpoolerContract'. Ceci est le fichier de code généré.
/// </summary>
/// <remarks>
///    Cette classe a été générée par l'utilitaire ServiceModel Client.
///    Exécutez-le à nouveau ou mettez à jour votre référence de service pour la régénérer
/// </remarks>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IPrinterSpoolerContract", CallbackContract=typeof(IPrinterSpoolerContractCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IPrinterSpoolerContract {
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetSupportedFormat", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetSupportedFormatResponse")]
    string[] GetSupportedFormat(System.Guid SessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetRemainingPaper", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetRemainingPaperResponse")]
    uint GetRemainingPaper(System.Guid SessionGUID, string sFormatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Allocate", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/AllocateResponse")]
    bool Allocate(System.Guid SessionGUID, string sFormatID, uint uiCopyNb);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Free", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/FreeResponse")]
    bool Free(System.Guid SessionGUID, string sFormatID, uint uiCopyNb);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrintDelay", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrintDelayResponse")]
    uint GetPrintDelay(System.Guid SessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/StrategyComputing", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/StrategyComputingResponse")]
    System.Guid[] StrategyComputing(System.Guid SessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/AddJob", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/AddJobResponse")]
    System.Guid AddJob(System.Guid SessionGUID, string sFormatID, uint uiCopyNb);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/PrintJob", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/PrintJobResponse")]
    void PrintJob(System.Guid sessionGUID, System.Guid jobGUID, string imageFile);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/CancelJob", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/CancelJobResponse")]
    void CancelJob(System.Guid sessionGUID, System.Guid jobGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/CancelAllJobs", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/CancelAllJobsResponse")]
    void CancelAllJobs(System.Guid sessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetJobStatus", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetJobStatusResponse")]
    [return: System.ServiceModel.MessageParameter(Name="eStatus")]
    CommonPrinter.EJobStatus GetJobStatus(out uint uiRemainingCopyNb, System.Guid sessionGUID, System.Guid jobGUID);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetRemainingPrints", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetRemainingPrintsResponse")]
    uint GetRemainingPrints(System.Guid sessionGUID, string sFormatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Dispose", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/DisposeResponse")]
    void Dispose();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/IsPrinterSpoolerServiceInitialized", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/IsPrinterSpoolerServiceInitializedResponse")]
    bool IsPrinterSpoolerServiceInitialized();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Connect", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/ConnectResponse")]
    void Connect();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Disconnect", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/DisconnectResponse")]
    void Disconnect();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/PrinterPrint", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/PrinterPrintResponse")]
    void PrinterPrint(System.Guid printerGuid, string sFormatID, uint uiCopyNb, string imageFile);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterRemainingPaper", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterRemainingPaperResponse")]
    uint GetPrinterRemainingPaper(System.Guid printerGuid, string sFormatID);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterSupportedFormat", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterSupportedFormatResponse")]
    string[] GetPrinterSupportedFormat();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterCount", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterCountResponse")]
    uint GetPrinterCount();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterCountByFormat", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterCountByFormatResponse")]
    uint GetPrinterCountByFormat(string sFormatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterGUIDList", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterGUIDListResponse")]
    System.Guid[] GetPrinterGUIDList();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterGUIDListByFormat", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterGUIDListByFormatResponse")]
    System.Guid[] GetPrinterGUIDListByFormat(string sFormatID);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterFormatList", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterFormatListResponse")]
    string[] GetPrinterFormatList(System.Guid PrinterGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterStatus", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterStatusResponse")]
    CommonPrinter.EPrinterStatus GetPrinterStatus(System.Guid printerGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterType", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterTypeResponse")]
    string GetPrinterType(System.Guid printerGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterName", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterNameResponse")]
    string GetPrinterName(System.Guid printerGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterColorCorrections", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterColorCorrectionsResponse")]
    bool GetPrinterColorCorrections(out bool bApply, out int nRed, out int nGreen, out int nBlue, out int nContrast, out int nDensity, out int nFlash, out int nSaturation, System.Guid printerGUID);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/SetPrinterColorCorrections", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/SetPrinterColorCorrectionsResponse")]
    bool SetPrinterColorCorrections(System.Guid printerGUID, bool bApply, int nRed, int nGreen, int nBlue, int nContrast, int nDensity, int nFlash, int nSaturation);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterMargins", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterMarginsResponse")]
    bool GetPrinterMargins(out float fTop, out float fLeft, out float fBottom, out float fRight, System.Guid printerGUID, string sFormatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/SetPrinterMargins", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/SetPrinterMarginsResponse")]
    bool SetPrinterMargins(System.Guid printerGUID, string sFormatID, float fTop, float fLeft, float fBottom, float fRight);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterPrintingDelay", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterPrintingDelayResponse")]
    bool GetPrinterPrintingDelay(out uint nDelay_ms, System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality);

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/SetPrinterPrintingDelay", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/SetPrinterPrintingDelayResponse")]
    bool SetPrinterPrintingDelay(System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality, uint nDelay_ms);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterPrintingMode", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterPrintingModeResponse")]
    bool GetPrinterPrintingMode(out CommonPrinter.EPrintQuality ePrintQuality, System.Guid printerGUID, string sFormatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/SetPrinterPrintingMode", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/SetPrinterPrintingModeResponse")]
    bool SetPrinterPrintingMode(System.Guid printerGUID, string sFormatID, CommonPrinter.EPrintQuality ePrintQuality);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterResolutionInformations", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterResolutionInformationsResponse")]
    PrinterSpoolerWCFServer.PrinterResolutionInformations GetPrinterResolutionInformations(System.Guid printerGUID, string formatID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/GetPrinterSpoolerStatus", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/GetPrinterSpoolerStatusResponse")]
    CommonPrinter.EPrinterSpoolerStatus GetPrinterSpoolerStatus();

    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OpenSession", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OpenSessionResponse")]
    void OpenSession(System.Guid SessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/CloseSession", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/CloseSessionResponse")]
    void CloseSession(System.Guid SessionGUID);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/ResetAllSessions", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/ResetAllSessionsResponse")]
    void ResetAllSessions();
}

/// <summary>
/// Interface de rappel pour le '<see cref="IPrinterSpoolerContract" />'.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IPrinterSpoolerContractCallback {
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Initialized", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/InitializedResponse")]
    void Initialized(bool bSuccess);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/Connected", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/ConnectedResponse")]
    void Connected(bool bSuccess);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OnShutdownEventHandler", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OnShutdownEventHandlerResponse")]
    void OnShutdownEventHandler(int nExitCode);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OnStatusChangedEventHandler", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OnStatusChangedEventHandlerResponse")]
    void OnStatusChangedEventHandler(CommonPrinter.EPrinterSpoolerStatus eNewState);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OnPrintDoneEventHandler", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OnPrintDoneEventHandlerResponse")]
    void OnPrintDoneEventHandler(System.Guid sessionGUID, System.Guid jobGUID, uint uiRemainingCopyNb);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OnJobFinishedEventHandler", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OnJobFinishedEventHandlerResponse")]
    void OnJobFinishedEventHandler(System.Guid sessionGUID, System.Guid jobGUID, bool bError, uint uiRemainingCopyNb);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IPrinterSpoolerContract/OnSessionFinishedEventHandler", ReplyAction="http://tempuri.org/IPrinterSpoolerContract/OnSessionFinishedEventHandlerResponse")]
    void OnSessionFinishedEventHandler(System.Guid sessionGUID, bool bError, System.Collections.Generic.Dictionary<System.Guid, uint> remainingCopyNbList);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IPrinterSpoolerContract/OnPrinterStatusChangedEventHandler")]
    void OnPrinterStatusChangedEventHandler(System.Guid printerGUID, CommonPrinter.EPrinterStatus eNewState);
}
}

namespace ServiceConnectionManagement.Contracts {
/// <summary>
///    Classe de proxy permettant d'effectuer des appels pour le service WCF 'IServiceConnectionManagementContract'. Ceci est le fichier de code généré.
/// </summary>
/// <remarks>
///    Cette classe a été générée par l'utilitaire ServiceModel Client.
///    Exécutez-le à nouveau ou mettez à jour votre référence de service pour la régénérer
/// </remarks>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServiceConnectionManagementContract", CallbackContract=typeof(IServiceConnectionManagementContractCallback))]
public interface IServiceConnectionManagementContract {
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceConnectionManagementContract/ConnectNetwork")]
    void ConnectNetwork(int context, int priority);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceConnectionManagementContract/DisconnectNetwork")]
    void DisconnectNetwork();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceConnectionManagementContract/DisconnectNetworkSync", ReplyAction="http://tempuri.org/IServiceConnectionManagementContract/DisconnectNetworkSyncResponse")]
    void DisconnectNetworkSync();
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceConnectionManagementContract/ConnectDefaultNetwork")]
    void ConnectDefaultNetwork(int priority);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceConnectionManagementContract/ConnectDefaultNetworkSync", ReplyAction="http://tempuri.org/IServiceConnectionManagementContract/ConnectDefaultNetworkSyncResponse")]
    bool ConnectDefaultNetworkSync(int priority);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceConnectionManagementContract/IsNetworkConnected", ReplyAction="http://tempuri.org/IServiceConnectionManagementContract/IsNetworkConnectedResponse")]
    bool IsNetworkConnected();
}

/// <summary>
/// Interface de rappel pour le '<see cref="IServiceConnectionManagementContract" />'.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IServiceConnectionManagementContractCallback {
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceConnectionManagementContract/OnNetworkConnected")]
    void OnNetworkConnected(int context, bool bResult);
}
}

namespace ServiceIOBoard.Contracts {
/// <summary>
///    Classe de proxy permettant d'effectuer des appels pour le service WCF 'IServiceIOBoardContract'. Ceci est le fichier de code généré.
/// </summary>
/// <remarks>
///    Cette classe a été générée par l'utilitaire ServiceModel Client.
///    Exécutez-le à nouveau ou mettez à jour votre référence de service pour la régénérer
/// </remarks>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServiceIOBoardContract", CallbackContract=typeof(IServiceIOBoardContractCallback))]
public interface IServiceIOBoardContract {
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceIOBoardContract/IsStatusValid", ReplyAction="http://tempuri.org/IServiceIOBoardContract/IsStatusValidResponse")]
    bool IsStatusValid();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceIOBoardContract/Initialize", ReplyAction="http://tempuri.org/IServiceIOBoardContract/InitializeResponse")]
    bool Initialize();
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/SwitchAllUSBHubs")]
    void SwitchAllUSBHubs(bool bOn);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/EnableUSBDevice")]
    void EnableUSBDevice(int device, bool enable);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/SwitchOnMotor")]
    void SwitchOnMotor(int motorId, int switchId, IOBoard.IOBoardWrapperESwitchState stoppingState, int timeout, int electroMagnetDuration);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/SwitchPowerMotorWithSwitch")]
    void SwitchPowerMotorWithSwitch(IOBoard.IOBoardWrapperEPowerMotor powerMotor, bool on, int switchId, string switchName, int timeout);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/SwitchPowerMotor")]
    void SwitchPowerMotor(IOBoard.IOBoardWrapperEPowerMotor powerMotor, bool on);

    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/SwitchOutputPeriph")]
    void SwitchOutputPeriph(IOBoard.IOBoardWrapperEOutputPeriph outputPeriph, bool on, int switchId, string switchName, int timeout);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/PulsePhotoCounter")]
    void PulsePhotoCounter(int iTicks);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/PulseCaseCounter")]
    void PulseCaseCounter(int iTicks);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/OpenShutter")]
    void OpenShutter(bool yes);
}

/// <summary>
/// Interface de rappel pour le '<see cref="IServiceIOBoardContract" />'.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IServiceIOBoardContractCallback {
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceIOBoardContract/OnIoBoardSwitchChanged")]
    void OnIoBoardSwitchChanged(int switchId, bool bSuccess);
}
}

/// <summary>
///    Classe de proxy permettant d'effectuer des appels pour le service WCF 'IServiceLogger'. Ceci est le fichier de code généré.
/// </summary>
/// <remarks>
///    Cette classe a été générée par l'utilitaire ServiceModel Client.
///    Exécutez-le à nouveau ou mettez à jour votre référence de service pour la régénérer
/// </remarks>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServiceLogger")]
public interface IServiceLogger {
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContract(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContract(IsOneWay=true, Action="http://tempuri.org/IServiceLogger/WriteLog")]
    void WriteLog(string sSender, ProxyServiceLogger.ELogCriticity eCriticity, string sText);
}
#pragma warning restore 1591
