namespace IOBoard {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IOBoardWrapper.EOutputPeriph", Namespace="http://schemas.datacontract.org/2004/07/IOBoard")]
    public enum IOBoardWrapperEOutputPeriph : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        S1 = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        S2 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        S3 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        S4 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        D5 = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        D6 = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        D7 = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        D8 = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXT_LED1 = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXT_LED2 = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IOBoardWrapper.EPowerMotor", Namespace="http://schemas.datacontract.org/2004/07/IOBoard")]
    public enum IOBoardWrapperEPowerMotor : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PWR1 = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PWR2 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        M12VCAM = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IOBoardWrapper.ESwitchState", Namespace="http://schemas.datacontract.org/2004/07/IOBoard")]
    public enum IOBoardWrapperESwitchState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Front = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpFront = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DownFront = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LogicalLevel1 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LogicalLevel0 = 4,
    }
}
