namespace ValnoRa.DiLand.WebReferences.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://dilandweb.example/WebServices/UpdateService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_UpdateServiceProxy_UpdateService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_UpdateServiceProxy_UpdateService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:55000/ValnoRa.DiLand.Web/WebServices/StorageService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_StorageServiceProxy_StorageService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_StorageServiceProxy_StorageService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:55000/ValnoRa.DiLand.Web/WebServices/ActivationService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_ActivationServiceProxy_ActivationService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_ActivationServiceProxy_ActivationService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.partner-services.example/LifeWebService3DiLife/DiLifeService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_DiLifeServiceProxy_DiLifeService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_DiLifeServiceProxy_DiLifeService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:55000/ValnoRa.DiLand.Web/WebServices/DiLandService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_DiLandServiceProxy_ActivationService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_DiLandServiceProxy_ActivationService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:53571/WebServices/PMIService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_PMIServiceProxy_PMIService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_PMIServiceProxy_PMIService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:50067/WebServices/RemoteService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_RemoteServiceProxy_RemoteService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_RemoteServiceProxy_RemoteService"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:55012/WebServices/QualanexWholesaleLabService.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValnoRa_DiLand_WebReferences_QualanexWholesaleLabProxy_QualanexWholesaleLabService {
            get {
                return ((string)(this["ValnoRa_DiLand_WebReferences_QualanexWholesaleLabProxy_QualanexWholesaleLabService"]));
            }
        }
    }
}
