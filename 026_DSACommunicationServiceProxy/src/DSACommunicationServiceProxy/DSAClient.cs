/*
 * Wraps a WCF channel so callers can invoke the IDsa service operations through ordinary methods,
 * each in a synchronous and a Task-returning form. Every operation passes its arguments straight
 * to the channel held by ClientBase and returns its reply unchanged, so service faults and
 * timeouts reach the caller as exceptions. Disposing closes the connection when possible and
 * aborts it otherwise.
 */
namespace DSACommunicationServiceProxy {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DsaClient : System.ServiceModel.ClientBase<DSACommunicationServiceProxy.IDsa>, DSACommunicationServiceProxy.IDsa, System.IDisposable {

        /// <summary>
        /// Reads the endpoint settings for the IDsa contract from application configuration.
        /// </summary>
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
        
        /// <summary>
        /// Builds the client from code alone, so no configuration entry is needed.
        /// </summary>
        public DsaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public InstallDetail GetInstallDetail(int updateId) {
            // ClientBase opens the connection on the first call through Channel if it is not open
            // yet.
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
        
        /// <summary>
        /// Explicit implementation, so a using block runs the Close-or-Abort sequence below.
        /// </summary>
        void System.IDisposable.Dispose() {
            this.Dispose(true);
        }
        
        /// <summary>
        /// Dispose the client object.
        /// </summary>
        /// <param name="disposing">Should pass true if called manually, false if by GC.</param>
        protected virtual void Dispose(bool disposing) {
            // When called from the finalizer, other managed objects may already be collected, so
            // nothing is closed.
            if (!disposing) return;
            try {
                // Close on a faulted client throws, so it is skipped here and the finally block
                // aborts instead.
                if ((this.State != System.ServiceModel.CommunicationState.Faulted)) {
                    this.Close();
                }
            }
            finally {
                // Runs whether Close succeeded, threw or was skipped, and aborts in any state
                // other than Closed. For example, a Faulted client skips Close and is aborted
                // here.
                if ((this.State != System.ServiceModel.CommunicationState.Closed)) {
                    this.Abort();
                }
            }
        }
        
        /// <summary>
        /// Passes false, so Dispose returns at once and the finalizer does no cleanup.
        /// </summary>
        ~DsaClient() {
            this.Dispose(false);
        }
    }
}
