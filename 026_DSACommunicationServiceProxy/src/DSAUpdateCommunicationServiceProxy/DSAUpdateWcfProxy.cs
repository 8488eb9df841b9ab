namespace DSAUpdateCommunicationServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSAUpdateCommunicationServiceProxy.IUpdate")]
    public interface IUpdate {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsSupport/RestartLogging", ReplyAction="http://tempuri.org/ISettingsSupport/RestartLoggingResponse")]
        void RestartLogging();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsSupport/RestartLogging", ReplyAction="http://tempuri.org/ISettingsSupport/RestartLoggingResponse")]
        System.Threading.Tasks.Task RestartLoggingAsync();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SelfUpdateResult", Namespace="http://schemas.datacontract.org/2004/07/DSAUpdateCommunicationService")]
    public enum SelfUpdateResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoUpdateNeeded = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToGetServerVersion = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToDownloadFile = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToStartInstaller = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongInstallerVersion = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WcfFailure = 6,
    }
}
