namespace BelleZo.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SystemReport {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SystemReport() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelleZo.Resources.SystemReport", typeof(SystemReport).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Audio {
            get {
                return ResourceManager.GetString("Audio", resourceCulture);
            }
        }
        
        internal static string Availability {
            get {
                return ResourceManager.GetString("Availability", resourceCulture);
            }
        }
        
        internal static string BiosReleaseDate {
            get {
                return ResourceManager.GetString("BiosReleaseDate", resourceCulture);
            }
        }
        
        internal static string Chipset {
            get {
                return ResourceManager.GetString("Chipset", resourceCulture);
            }
        }
        
        internal static string Computer {
            get {
                return ResourceManager.GetString("Computer", resourceCulture);
            }
        }
        
        internal static string ComputerBaseBoardManufacturer {
            get {
                return ResourceManager.GetString("ComputerBaseBoardManufacturer", resourceCulture);
            }
        }
        
        internal static string ComputerBaseBoardProduct {
            get {
                return ResourceManager.GetString("ComputerBaseBoardProduct", resourceCulture);
            }
        }
        
        internal static string ComputerBaseBoardVersion {
            get {
                return ResourceManager.GetString("ComputerBaseBoardVersion", resourceCulture);
            }
        }
        
        internal static string ComputerBiosReleaseDate {
            get {
                return ResourceManager.GetString("ComputerBiosReleaseDate", resourceCulture);
            }
        }
        
        internal static string ComputerBiosVersion {
            get {
                return ResourceManager.GetString("ComputerBiosVersion", resourceCulture);
            }
        }
        
        internal static string ComputerGeneric {
            get {
                return ResourceManager.GetString("ComputerGeneric", resourceCulture);
            }
        }
        
        internal static string ComputerIntelBiosVersion {
            get {
                return ResourceManager.GetString("ComputerIntelBiosVersion", resourceCulture);
            }
        }
        
        internal static string ComputerSecureBoot {
            get {
                return ResourceManager.GetString("ComputerSecureBoot", resourceCulture);
            }
        }
        
        internal static string ComputerSmBiosVersion {
            get {
                return ResourceManager.GetString("ComputerSmBiosVersion", resourceCulture);
            }
        }
        
        internal static string ComputerSystemManufacturer {
            get {
                return ResourceManager.GetString("ComputerSystemManufacturer", resourceCulture);
            }
        }
        
        internal static string ComputerSystemModel {
            get {
                return ResourceManager.GetString("ComputerSystemModel", resourceCulture);
            }
        }
        
        internal static string ComputerSystemType {
            get {
                return ResourceManager.GetString("ComputerSystemType", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode0 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode0", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode1 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode1", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode10 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode10", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode11 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode11", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode12 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode12", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode13 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode13", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode14 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode14", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode15 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode15", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode16 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode16", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode17 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode17", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode18 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode18", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode19 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode19", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode2 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode2", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode20 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode20", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode21 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode21", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode22 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode22", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode23 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode23", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode24 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode24", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode25 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode25", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode26 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode26", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode27 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode27", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode28 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode28", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode29 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode29", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode3 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode3", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode30 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode30", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode31 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode31", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode4 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode4", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode5 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode5", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode6 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode6", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode7 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode7", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode8 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode8", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCode9 {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCode9", resourceCulture);
            }
        }
        
        internal static string ConfigManagerErrorCodeUnknown {
            get {
                return ResourceManager.GetString("ConfigManagerErrorCodeUnknown", resourceCulture);
            }
        }
        
        internal static string ControllerDriverVersion {
            get {
                return ResourceManager.GetString("ControllerDriverVersion", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability10 {
            get {
                return ResourceManager.GetString("DeviceAvailability10", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability13 {
            get {
                return ResourceManager.GetString("DeviceAvailability13", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability14 {
            get {
                return ResourceManager.GetString("DeviceAvailability14", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability15 {
            get {
                return ResourceManager.GetString("DeviceAvailability15", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability17 {
            get {
                return ResourceManager.GetString("DeviceAvailability17", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability3 {
            get {
                return ResourceManager.GetString("DeviceAvailability3", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability4 {
            get {
                return ResourceManager.GetString("DeviceAvailability4", resourceCulture);
            }
        }
        
        internal static string DeviceAvailability5 {
            get {
                return ResourceManager.GetString("DeviceAvailability5", resourceCulture);
            }
        }
        
        internal static string DeviceAvailabilityOffline {
            get {
                return ResourceManager.GetString("DeviceAvailabilityOffline", resourceCulture);
            }
        }
        
        internal static string DeviceDetails {
            get {
                return ResourceManager.GetString("DeviceDetails", resourceCulture);
            }
        }
        
        internal static string DeviceLocation {
            get {
                return ResourceManager.GetString("DeviceLocation", resourceCulture);
            }
        }
        
        internal static string DevicePath {
            get {
                return ResourceManager.GetString("DevicePath", resourceCulture);
            }
        }
        
        internal static string DriverDate {
            get {
                return ResourceManager.GetString("DriverDate", resourceCulture);
            }
        }
        
        internal static string DriverDetails {
            get {
                return ResourceManager.GetString("DriverDetails", resourceCulture);
            }
        }
        
        internal static string DriverName {
            get {
                return ResourceManager.GetString("DriverName", resourceCulture);
            }
        }
        
        internal static string DriverProviderName {
            get {
                return ResourceManager.GetString("DriverProviderName", resourceCulture);
            }
        }
        
        internal static string DriverVersion {
            get {
                return ResourceManager.GetString("DriverVersion", resourceCulture);
            }
        }
        
        internal static string FirmwareDetails {
            get {
                return ResourceManager.GetString("FirmwareDetails", resourceCulture);
            }
        }
        
        internal static string Graphics {
            get {
                return ResourceManager.GetString("Graphics", resourceCulture);
            }
        }
        
        internal static string GraphicsAdapterCompatibility {
            get {
                return ResourceManager.GetString("GraphicsAdapterCompatibility", resourceCulture);
            }
        }
        
        internal static string GraphicsAdapterDACType {
            get {
                return ResourceManager.GetString("GraphicsAdapterDACType", resourceCulture);
            }
        }
        
        internal static string GraphicsAdapterRAM {
            get {
                return ResourceManager.GetString("GraphicsAdapterRAM", resourceCulture);
            }
        }
        
        internal static string GraphicsBitsPerPixel {
            get {
                return ResourceManager.GetString("GraphicsBitsPerPixel", resourceCulture);
            }
        }
        
        internal static string GraphicsDirectXVersion {
            get {
                return ResourceManager.GetString("GraphicsDirectXVersion", resourceCulture);
            }
        }
        
        internal static string GraphicsMaxRefreshRate {
            get {
                return ResourceManager.GetString("GraphicsMaxRefreshRate", resourceCulture);
            }
        }
        
        internal static string GraphicsMinRefreshRate {
            get {
                return ResourceManager.GetString("GraphicsMinRefreshRate", resourceCulture);
            }
        }
        
        internal static string GraphicsNumberOfColors {
            get {
                return ResourceManager.GetString("GraphicsNumberOfColors", resourceCulture);
            }
        }
        
        internal static string GraphicsRefreshRate {
            get {
                return ResourceManager.GetString("GraphicsRefreshRate", resourceCulture);
            }
        }
        
        internal static string GraphicsResolution {
            get {
                return ResourceManager.GetString("GraphicsResolution", resourceCulture);
            }
        }
        
        internal static string GraphicsVideoProcessor {
            get {
                return ResourceManager.GetString("GraphicsVideoProcessor", resourceCulture);
            }
        }
        
        internal static string Imas {
            get {
                return ResourceManager.GetString("Imas", resourceCulture);
            }
        }
        
        internal static string Installed {
            get {
                return ResourceManager.GetString("Installed", resourceCulture);
            }
        }
        
        internal static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        internal static string Memory {
            get {
                return ResourceManager.GetString("Memory", resourceCulture);
            }
        }
        
        internal static string MemoryFreePhysicalMemory {
            get {
                return ResourceManager.GetString("MemoryFreePhysicalMemory", resourceCulture);
            }
        }
        
        internal static string MemoryFreeVirtualMemory {
            get {
                return ResourceManager.GetString("MemoryFreeVirtualMemory", resourceCulture);
            }
        }
        
        internal static string MemoryPageFile {
            get {
                return ResourceManager.GetString("MemoryPageFile", resourceCulture);
            }
        }
        
        internal static string MemoryPageFileSpace {
            get {
                return ResourceManager.GetString("MemoryPageFileSpace", resourceCulture);
            }
        }
        
        internal static string MemoryTotalPhysicalMemory {
            get {
                return ResourceManager.GetString("MemoryTotalPhysicalMemory", resourceCulture);
            }
        }
        
        internal static string MemoryTotalVirtualMemory {
            get {
                return ResourceManager.GetString("MemoryTotalVirtualMemory", resourceCulture);
            }
        }
        
        internal static string NetworkingAdapterType {
            get {
                return ResourceManager.GetString("NetworkingAdapterType", resourceCulture);
            }
        }
        
        internal static string NetworkingAndIo {
            get {
                return ResourceManager.GetString("NetworkingAndIo", resourceCulture);
            }
        }
        
        internal static string NetworkingMACAddress {
            get {
                return ResourceManager.GetString("NetworkingMACAddress", resourceCulture);
            }
        }
        
        internal static string NumberOfPorts {
            get {
                return ResourceManager.GetString("NumberOfPorts", resourceCulture);
            }
        }
        
        internal static string NvmFirmwareVersion {
            get {
                return ResourceManager.GetString("NvmFirmwareVersion", resourceCulture);
            }
        }
        
        internal static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        internal static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        internal static string OperatingSystem {
            get {
                return ResourceManager.GetString("OperatingSystem", resourceCulture);
            }
        }
        
        internal static string OperatingSystemBuildBranch {
            get {
                return ResourceManager.GetString("OperatingSystemBuildBranch", resourceCulture);
            }
        }
        
        internal static string OperatingSystemBuildNumber {
            get {
                return ResourceManager.GetString("OperatingSystemBuildNumber", resourceCulture);
            }
        }
        
        internal static string OperatingSystemCaption {
            get {
                return ResourceManager.GetString("OperatingSystemCaption", resourceCulture);
            }
        }
        
        internal static string OperatingSystemDisplayVersion {
            get {
                return ResourceManager.GetString("OperatingSystemDisplayVersion", resourceCulture);
            }
        }
        
        internal static string OperatingSystemDotNetFrameworkVersions {
            get {
                return ResourceManager.GetString("OperatingSystemDotNetFrameworkVersions", resourceCulture);
            }
        }
        
        internal static string OperatingSystemInstalledInternetBrowsers {
            get {
                return ResourceManager.GetString("OperatingSystemInstalledInternetBrowsers", resourceCulture);
            }
        }
        
        internal static string OperatingSystemLanguage {
            get {
                return ResourceManager.GetString("OperatingSystemLanguage", resourceCulture);
            }
        }
        
        internal static string OperatingSystemLocale {
            get {
                return ResourceManager.GetString("OperatingSystemLocale", resourceCulture);
            }
        }
        
        internal static string OperatingSystemManufacturer {
            get {
                return ResourceManager.GetString("OperatingSystemManufacturer", resourceCulture);
            }
        }
        
        internal static string OperatingSystemReleaseId {
            get {
                return ResourceManager.GetString("OperatingSystemReleaseId", resourceCulture);
            }
        }
        
        internal static string OperatingSystemSystemDirectory {
            get {
                return ResourceManager.GetString("OperatingSystemSystemDirectory", resourceCulture);
            }
        }
        
        internal static string OperatingSystemWindowsDirectory {
            get {
                return ResourceManager.GetString("OperatingSystemWindowsDirectory", resourceCulture);
            }
        }
        
        internal static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        internal static string PcieTunneling {
            get {
                return ResourceManager.GetString("PcieTunneling", resourceCulture);
            }
        }
        
        internal static string PNPDeviceID {
            get {
                return ResourceManager.GetString("PNPDeviceID", resourceCulture);
            }
        }
        
        internal static string Processor {
            get {
                return ResourceManager.GetString("Processor", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture {
            get {
                return ResourceManager.GetString("ProcessorArchitecture", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture0 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture0", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture1 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture1", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture2 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture2", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture3 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture3", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture6 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture6", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitecture9 {
            get {
                return ResourceManager.GetString("ProcessorArchitecture9", resourceCulture);
            }
        }
        
        internal static string ProcessorArchitectureUnknown {
            get {
                return ResourceManager.GetString("ProcessorArchitectureUnknown", resourceCulture);
            }
        }
        
        internal static string ProcessorBaseFrequency {
            get {
                return ResourceManager.GetString("ProcessorBaseFrequency", resourceCulture);
            }
        }
        
        internal static string ProcessorCurrentVoltage {
            get {
                return ResourceManager.GetString("ProcessorCurrentVoltage", resourceCulture);
            }
        }
        
        internal static string ProcessorId {
            get {
                return ResourceManager.GetString("ProcessorId", resourceCulture);
            }
        }
        
        internal static string ProcessorL2Cache {
            get {
                return ResourceManager.GetString("ProcessorL2Cache", resourceCulture);
            }
        }
        
        internal static string ProcessorL3Cache {
            get {
                return ResourceManager.GetString("ProcessorL3Cache", resourceCulture);
            }
        }
        
        internal static string ProcessorNumberOfCores {
            get {
                return ResourceManager.GetString("ProcessorNumberOfCores", resourceCulture);
            }
        }
        
        internal static string ProcessorNumberOfThreads {
            get {
                return ResourceManager.GetString("ProcessorNumberOfThreads", resourceCulture);
            }
        }
        
        internal static string Revision {
            get {
                return ResourceManager.GetString("Revision", resourceCulture);
            }
        }
        
        internal static string SecurityLevel {
            get {
                return ResourceManager.GetString("SecurityLevel", resourceCulture);
            }
        }
        
        internal static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }
        
        internal static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }
        
        internal static string SsdToolbox {
            get {
                return ResourceManager.GetString("SsdToolbox", resourceCulture);
            }
        }
        
        internal static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        internal static string Storage {
            get {
                return ResourceManager.GetString("Storage", resourceCulture);
            }
        }
        
        internal static string StorageCompressed {
            get {
                return ResourceManager.GetString("StorageCompressed", resourceCulture);
            }
        }
        
        internal static string StorageFileSystem {
            get {
                return ResourceManager.GetString("StorageFileSystem", resourceCulture);
            }
        }
        
        internal static string StorageFirmwareRevision {
            get {
                return ResourceManager.GetString("StorageFirmwareRevision", resourceCulture);
            }
        }
        
        internal static string StorageFreeSpace {
            get {
                return ResourceManager.GetString("StorageFreeSpace", resourceCulture);
            }
        }
        
        internal static string StoragePartitions {
            get {
                return ResourceManager.GetString("StoragePartitions", resourceCulture);
            }
        }
        
        internal static string StorageSize {
            get {
                return ResourceManager.GetString("StorageSize", resourceCulture);
            }
        }
        
        internal static string SystemType1 {
            get {
                return ResourceManager.GetString("SystemType1", resourceCulture);
            }
        }
        
        internal static string SystemType2 {
            get {
                return ResourceManager.GetString("SystemType2", resourceCulture);
            }
        }
        
        internal static string SystemType3 {
            get {
                return ResourceManager.GetString("SystemType3", resourceCulture);
            }
        }
        
        internal static string SystemType4 {
            get {
                return ResourceManager.GetString("SystemType4", resourceCulture);
            }
        }
        
        internal static string SystemType5 {
            get {
                return ResourceManager.GetString("SystemType5", resourceCulture);
            }
        }
        
        internal static string SystemType6 {
            get {
                return ResourceManager.GetString("SystemType6", resourceCulture);
            }
        }
        
        internal static string SystemType7 {
            get {
                return ResourceManager.GetString("SystemType7", resourceCulture);
            }
        }
        
        internal static string SystemType8 {
            get {
                return ResourceManager.GetString("SystemType8", resourceCulture);
            }
        }
        
        internal static string SystemTypeUnspecified {
            get {
                return ResourceManager.GetString("SystemTypeUnspecified", resourceCulture);
            }
        }
        
        internal static string ThunderboltControllerName {
            get {
                return ResourceManager.GetString("ThunderboltControllerName", resourceCulture);
            }
        }
        
        internal static string ThunderboltDetails {
            get {
                return ResourceManager.GetString("ThunderboltDetails", resourceCulture);
            }
        }
        
        internal static string ThunderboltDeviceName {
            get {
                return ResourceManager.GetString("ThunderboltDeviceName", resourceCulture);
            }
        }
        
        internal static string ThunderboltGeneration {
            get {
                return ResourceManager.GetString("ThunderboltGeneration", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelDma0 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelDma0", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelDma1 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelDma1", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelDma2 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelDma2", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelDma3 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelDma3", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelDma4 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelDma4", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelNonDma0 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelNonDma0", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelNonDma1 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelNonDma1", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelNonDma2 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelNonDma2", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelNonDma3 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelNonDma3", resourceCulture);
            }
        }
        
        internal static string ThunderboltSecurityLevelNonDma4 {
            get {
                return ResourceManager.GetString("ThunderboltSecurityLevelNonDma4", resourceCulture);
            }
        }
        
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
    }
}
