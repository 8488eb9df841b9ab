namespace DSACommunicationServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstallDetail", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.WcfModels")]
    public partial class InstallDetail : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string FileHashField;
        
        private string FileHashSha1Field;
        
        private string FileNameField;
        
        private long FileSizeField;
        
        private string FileUrlField;
        
        private string FirstHardwareIdField;
        
        private bool FromIntegrationBridgeField;
        
        private string InstallOptionsField;
        
        private string DownloadDirectoryField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadDirectory {
            get {
                return this.DownloadDirectoryField;
            }
            set {
                this.DownloadDirectoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHash {
            get {
                return this.FileHashField;
            }
            set {
                this.FileHashField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHashSha1 {
            get {
                return this.FileHashSha1Field;
            }
            set {
                this.FileHashSha1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize {
            get {
                return this.FileSizeField;
            }
            set {
                this.FileSizeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileUrl {
            get {
                return this.FileUrlField;
            }
            set {
                this.FileUrlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstHardwareId {
            get {
                return this.FirstHardwareIdField;
            }
            set {
                this.FirstHardwareIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool FromIntegrationBridge {
            get {
                return this.FromIntegrationBridgeField;
            }
            set {
                this.FromIntegrationBridgeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallOptions {
            get {
                return this.InstallOptionsField;
            }
            set {
                this.InstallOptionsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoDetectDetails", Namespace="http://schemas.datacontract.org/2004/07/BelleZo.WcfModels")]
    public partial class AutoDetectDetails : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string AllUpdateIdsField;
        
        private int AvailableUpdatesField;
        
        private bool IsWin11Field;
        
        private string NotHiddenUpdateIdsField;
        
        private DSACommunicationServiceProxy.Notification[] NotificationsField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AllUpdateIds {
            get {
                return this.AllUpdateIdsField;
            }
            set {
                this.AllUpdateIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AvailableUpdates {
            get {
                return this.AvailableUpdatesField;
            }
            set {
                this.AvailableUpdatesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsWin11 {
            get {
                return this.IsWin11Field;
            }
            set {
                this.IsWin11Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NotHiddenUpdateIds {
            get {
                return this.NotHiddenUpdateIdsField;
            }
            set {
                this.NotHiddenUpdateIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DSACommunicationServiceProxy.Notification[] Notifications {
            get {
                return this.NotificationsField;
            }
            set {
                this.NotificationsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Notification", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.Rules.Models")]
    public partial class Notification : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string BodyField;
        
        private bool ForceShowField;
        
        private string PrimaryButtonLinkField;
        
        private string PrimaryButtonTextField;
        
        private string SecondaryButtonLinkField;
        
        private string SecondaryButtonTextField;
        
        private string TitleField;
        
        private bool TriggeredByEventField;
        
        private DSACommunicationServiceProxy.MessageIds TriggeredByMessageIdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Body {
            get {
                return this.BodyField;
            }
            set {
                this.BodyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ForceShow {
            get {
                return this.ForceShowField;
            }
            set {
                this.ForceShowField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PrimaryButtonLink {
            get {
                return this.PrimaryButtonLinkField;
            }
            set {
                this.PrimaryButtonLinkField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PrimaryButtonText {
            get {
                return this.PrimaryButtonTextField;
            }
            set {
                this.PrimaryButtonTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecondaryButtonLink {
            get {
                return this.SecondaryButtonLinkField;
            }
            set {
                this.SecondaryButtonLinkField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecondaryButtonText {
            get {
                return this.SecondaryButtonTextField;
            }
            set {
                this.SecondaryButtonTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title {
            get {
                return this.TitleField;
            }
            set {
                this.TitleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TriggeredByEvent {
            get {
                return this.TriggeredByEventField;
            }
            set {
                this.TriggeredByEventField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DSACommunicationServiceProxy.MessageIds TriggeredByMessageId {
            get {
                return this.TriggeredByMessageIdField;
            }
            set {
                this.TriggeredByMessageIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MessageIds", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.Rules.Enums")]
    public enum MessageIds {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcOsNotCompatible = 1000,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcResizableBarNotSupported = 1001,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcResizableBarNotEnabled = 1002,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcCheckResizableBarError = 1003,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcNotRunningInUefiMode = 1004,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ArcCompatibilityPass = 1005,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CheckPlatformError = 2000,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CheckAmdPlatform = 2001,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PlatformFwUpdateAvailable = 2002,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PlatformFwWithoutReBar = 2003,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PlatformFwOnOdm = 2004,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PlatformLegacy = 2005,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntelArcReady = 2006,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupNoConfigDataNoInternet = 4000,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupNoConfigDataNetworkError = 4001,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupNoConfigDataUnknown = 4002,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupInvalidConfigData = 4003,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupPopulateException = 4004,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionBadRulesEngine = 4005,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshNoConfigDataNoInternet = 4006,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshNoConfigDataNetworkError = 4007,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshInvalidConfigData = 4008,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshPopulateException = 4009,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionAfterInstallPopulateException = 4010,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupPersistentSessionNotStarted = 4011,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshNoInternetFallbackData = 4012,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionForceRefreshNetworkErrorFallbackData = 4013,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupStaleConfigDataNoInternet = 4014,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStartupStaleConfigDataNetworkError = 4015,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStaleDeviceData = 4016,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStaleUpdateData = 4017,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStaleStorageDeviceData = 4018,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionStaleSystemInventoryData = 4019,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionNoDsaOs = 4020,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionNoSafeDsaDirectory = 4021,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdatePopulateException = 4022,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateNoConfigDataNoInternet = 4023,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateStaleConfigDataNoInternet = 4024,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateNoConfigDataNetworkError = 4025,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateStaleConfigDataNetworkError = 4026,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateInvalidConfigData = 4027,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionUpdateStaleConfigData = 4028,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionNoSoftwareConfigurations = 4029,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionRefreshLimitNoConfigData = 4030,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EventNotificationTypes", Namespace="http://schemas.datacontract.org/2004/07/BelleZo.Models")]
    public enum EventNotificationTypes {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnableToCheckForUpdates = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutomaticUpdateFailed = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SelectFolderResult", Namespace="http://schemas.datacontract.org/2004/07/BelleZo.Models")]
    public enum SelectFolderResult {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FolderSelected = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorDialogOpen = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorServiceHelper = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidFolderSelected = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSACommunicationServiceProxy.IDsa")]
    public interface IDsa {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        InstallDetail GetInstallDetail(int updateId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        System.Threading.Tasks.Task<InstallDetail> GetInstallDetailAsync(int updateId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        AutoDetectDetails GetLastScanDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        System.Threading.Tasks.Task<AutoDetectDetails> GetLastScanDetailsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/AddEventNotification", ReplyAction="http://tempuri.org/INotification/AddEventNotificationResponse")]
        void AddEventNotification(EventNotificationTypes notificationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/AddEventNotification", ReplyAction="http://tempuri.org/INotification/AddEventNotificationResponse")]
        System.Threading.Tasks.Task AddEventNotificationAsync(EventNotificationTypes notificationType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/OpenFolderDialogResult", ReplyAction="http://tempuri.org/ISettings/OpenFolderDialogResultResponse")]
        void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/OpenFolderDialogResult", ReplyAction="http://tempuri.org/ISettings/OpenFolderDialogResultResponse")]
        System.Threading.Tasks.Task OpenFolderDialogResultAsync(SelectFolderResult selectFolderResult, string selectedFolder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSystemDefaultLanguage", ReplyAction="http://tempuri.org/ISettings/SetSystemDefaultLanguageResponse")]
        void SetSystemDefaultLanguage(string currentCultureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSystemDefaultLanguage", ReplyAction="http://tempuri.org/ISettings/SetSystemDefaultLanguageResponse")]
        System.Threading.Tasks.Task SetSystemDefaultLanguageAsync(string currentCultureName);
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DsaClient : System.ServiceModel.ClientBase<IDsa>, IDsa, IDisposable {
        
        public DsaClient() {
        }
        
        public DsaClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DsaClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DsaClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DsaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public InstallDetail GetInstallDetail(int updateId) {
            return base.Channel.GetInstallDetail(updateId);
        }
        
        public System.Threading.Tasks.Task<InstallDetail> GetInstallDetailAsync(int updateId) {
            return base.Channel.GetInstallDetailAsync(updateId);
        }
        
        public AutoDetectDetails GetLastScanDetails() {
            return base.Channel.GetLastScanDetails();
        }
        
        public System.Threading.Tasks.Task<AutoDetectDetails> GetLastScanDetailsAsync() {
            return base.Channel.GetLastScanDetailsAsync();
        }
        
        public void AddEventNotification(EventNotificationTypes notificationType) {
            base.Channel.AddEventNotification(notificationType);
        }
        
        public System.Threading.Tasks.Task AddEventNotificationAsync(EventNotificationTypes notificationType) {
            return base.Channel.AddEventNotificationAsync(notificationType);
        }
        
        public void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder) {
            base.Channel.OpenFolderDialogResult(selectFolderResult, selectedFolder);
        }
        
        public System.Threading.Tasks.Task OpenFolderDialogResultAsync(SelectFolderResult selectFolderResult, string selectedFolder) {
            return base.Channel.OpenFolderDialogResultAsync(selectFolderResult, selectedFolder);
        }
        
        public void SetSystemDefaultLanguage(string currentCultureName) {
            base.Channel.SetSystemDefaultLanguage(currentCultureName);
        }
        
        public System.Threading.Tasks.Task SetSystemDefaultLanguageAsync(string currentCultureName) {
            return base.Channel.SetSystemDefaultLanguageAsync(currentCultureName);
        }

        void IDisposable.Dispose() {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            try
            {
                if (this.State != System.ServiceModel.CommunicationState.Faulted)
                {
                    this.Close();
                }
            }
            finally
            {
                if (this.State != System.ServiceModel.CommunicationState.Closed)
                {
                    this.Abort();
                }
            }
        }

        ~DsaClient()
        {
            this.Dispose(false);
        }
    }
}
