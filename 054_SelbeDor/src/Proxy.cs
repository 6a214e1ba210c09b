using System;
using System.ServiceModel;
using System.Threading.Tasks;


namespace ServiceMoneygram.Contracts {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[ServiceContractAttribute(ConfigurationName="IMoneygramUIContract", CallbackContract=typeof(IMoneygramUIContractCallback), SessionMode=SessionMode.Required)]
public interface IMoneygramUIContract
{
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    System.Threading.Tasks.Task UnloadAsync(bool bNotifyServicesController);
    
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    System.Threading.Tasks.Task<bool> PingAsync();
    
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    DiagnosticResponse Diagnostic(DiagnosticRequest request);
    
    [OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    System.Threading.Tasks.Task<DiagnosticResponse> DiagnosticAsync(DiagnosticRequest request);
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/Show", ReplyAction="http://tempuri.org/IMoneygramUIContract/ShowResponse")]
    void Show(bool ModeHandicape);
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/Show", ReplyAction="http://tempuri.org/IMoneygramUIContract/ShowResponse")]
    System.Threading.Tasks.Task ShowAsync(bool ModeHandicape);
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/Hide", ReplyAction="http://tempuri.org/IMoneygramUIContract/HideResponse")]
    void Hide();
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/Hide", ReplyAction="http://tempuri.org/IMoneygramUIContract/HideResponse")]
    System.Threading.Tasks.Task HideAsync();
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/MoneygramUIRegisterCallBack", ReplyAction="http://tempuri.org/IMoneygramUIContract/MoneygramUIRegisterCallBackResponse")]
    void MoneygramUIRegisterCallBack();
    
    [OperationContractAttribute(Action="http://tempuri.org/IMoneygramUIContract/MoneygramUIRegisterCallBack", ReplyAction="http://tempuri.org/IMoneygramUIContract/MoneygramUIRegisterCallBackResponse")]
    System.Threading.Tasks.Task MoneygramUIRegisterCallBackAsync();
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IMoneygramUIContractCallback
{
    
    [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMoneygramUIContract/Exit")]
    void Exit(System.Tuple<System.DateTime, double>[] Statistics);
}
}
