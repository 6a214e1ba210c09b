#pragma warning disable 1591

namespace ServiceIOBoard.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceIOBoardContractClient : System.ServiceModel.DuplexClientBase<ServiceIOBoard.Contracts.IServiceIOBoardContract>, ServiceIOBoard.Contracts.IServiceIOBoardContract {
        
        public ServiceIOBoardContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServiceIOBoardContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ServiceIOBoardContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceIOBoardContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceIOBoardContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
        
        public bool IsStatusValid() {
            return base.Channel.IsStatusValid();
        }
        
        public bool Initialize() {
            return base.Channel.Initialize();
        }
        
        public void SwitchAllUSBHubs(bool bOn) {
            base.Channel.SwitchAllUSBHubs(bOn);
        }
        
        public void EnableUSBDevice(int device, bool enable) {
            base.Channel.EnableUSBDevice(device, enable);
        }
        
        public void SwitchOnMotor(int motorId, int switchId, IOBoard.IOBoardWrapperESwitchState stoppingState, int timeout, int electroMagnetDuration) {
            base.Channel.SwitchOnMotor(motorId, switchId, stoppingState, timeout, electroMagnetDuration);
        }
        
        public void SwitchPowerMotorWithSwitch(IOBoard.IOBoardWrapperEPowerMotor powerMotor, bool on, int switchId, string switchName, int timeout) {
            base.Channel.SwitchPowerMotorWithSwitch(powerMotor, on, switchId, switchName, timeout);
        }
        
        public void SwitchPowerMotor(IOBoard.IOBoardWrapperEPowerMotor powerMotor, bool on) {
            base.Channel.SwitchPowerMotor(powerMotor, on);
        }
        
        public void SwitchOutputPeriph(IOBoard.IOBoardWrapperEOutputPeriph outputPeriph, bool on, int switchId, string switchName, int timeout) {
            base.Channel.SwitchOutputPeriph(outputPeriph, on, switchId, switchName, timeout);
        }
        
        public void PulsePhotoCounter(int iTicks) {
            base.Channel.PulsePhotoCounter(iTicks);
        }
        
        public void PulseCaseCounter(int iTicks) {
            base.Channel.PulseCaseCounter(iTicks);
        }
        
        public void OpenShutter(bool yes) {
            base.Channel.OpenShutter(yes);
        }
    }
}

#pragma warning restore 1591
