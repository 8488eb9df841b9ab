namespace DSACommunicationServiceProxy {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// The binding and addresses of the DSA service's IDsa, IDownload and IExternal endpoints and the tray's ITray endpoint, for servers and
    /// clients alike: named pipes where they run (Windows), else net.tcp on the loopback address.
    /// </summary>
    public static class ServiceEndpoints {
        
        private static bool UseNamedPipes {
            get {
                return Environment.OSVersion.Platform == PlatformID.Win32NT;
            }
        }
        
        public static EndpointAddress DsaAddress {
            get {
                return new EndpointAddress(UseNamedPipes ? "net.pipe://localhost/dsa/service" : "net.tcp://127.0.0.1:28390/dsa/service");
            }
        }
        
        public static EndpointAddress DownloadAddress {
            get {
                return new EndpointAddress(UseNamedPipes ? "net.pipe://localhost/dsa/download" : "net.tcp://127.0.0.1:28393/dsa/download");
            }
        }
        
        public static EndpointAddress ExternalAddress {
            get {
                return new EndpointAddress(UseNamedPipes ? "net.pipe://localhost/dsa/external" : "net.tcp://127.0.0.1:28392/dsa/external");
            }
        }
        
        public static EndpointAddress TrayAddress {
            get {
                return new EndpointAddress(UseNamedPipes ? "net.pipe://localhost/dsatray/tray" : "net.tcp://127.0.0.1:28391/dsatray/tray");
            }
        }
        
        public static Binding CreateBinding() {
            return UseNamedPipes ? (Binding)new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) : new NetTcpBinding(SecurityMode.None);
        }
    }
}
