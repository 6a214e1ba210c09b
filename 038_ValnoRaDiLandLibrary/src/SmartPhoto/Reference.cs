namespace ValnoRa.DiLand.Library.SmartPhoto {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PromotionCodeStatus", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.Orders")]
    public enum PromotionCodeStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LimitOnOrdersReached = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LimitOnCodeReached = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LimitOnCodeForAccountReached = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LimitForAccountReached = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AdvantageConditionsNotMet = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PromotionCodeNotFound = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidTargetProspect = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidTargetRegular = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Expired = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmartbonusConditionsNotMet = 10,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="QuoteType", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum QuoteType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Explication = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fixed = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Changeable = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ShipmentMethod", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public enum ShipmentMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Default = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Express = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DropOffPoint = 3,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="TextBlockHorizontalAlign", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum TextBlockHorizontalAlign : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Left = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Center = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Right = 2,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="TextBlockVerticalAlign", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.ProductXml")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum TextBlockVerticalAlign : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Top = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Middle = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Bottom = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateShoppingCartAction", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public enum UpdateShoppingCartAction : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Add = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Update = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Remove = 3,
    }
}
